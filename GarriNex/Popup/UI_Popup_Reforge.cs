/*
 * Shows one shared popup for two smithing actions: reforging an item for a ruby cost, and
 * decomposing an item into another item. Spawn_PopupReforge and Spawn_PopupDecompose fill the
 * static instance, choose which labels and buttons are visible, and call Show with the name of a
 * result handler. The confirm and close buttons later send that name a bool through SendMessage.
 * Each handler sends the server request, plays the completion effects on success, and returns the
 * forge box to its smith menu. decompose_item_uid and receive_result carry state between the
 * buttons and the decompose handler.
 */
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.Effect;
using GarriNex.MainUI;
using GarriNex.SandBox;
using System.Collections;
using UnityEngine;

namespace GarriNex.Popup
{
    public class UI_Popup_Reforge : PopupPanel
    {
        public TextLabel title;
        public TextLabel desc;
        public TextLabel btn_msg;
        public TextLabel btn_msg2;
        public ButtonControl btn_close;
        public ButtonControl btn_confirm;
        public ButtonControl btn_ok;
        public UI_ItemSlot equip_slot;
        public TextLabel txt_cash;
        public Transform effect_pivot;
        /// <summary>
        /// Holds the name of the result handler chosen by the spawning method; OnBtnConfirm and
        /// OnBtnClose dispatch true or false to it.
        /// </summary>
        private string callback_method;
        public static UI_Popup_Reforge instance;
        /// <summary>
        /// Holds the ruby cost read from the reforging table, or -1 when no table row matched; in
        /// that case the popup is not shown and the handler stops early.
        /// </summary>
        public int reforge_cash;
        /// <summary>
        /// Zero in the reforge flow and the item uid in the decompose flow; OnBtnConfirm uses it to
        /// tell the two flows apart.
        /// </summary>
        private long decompose_item_uid;
        /// <summary>
        /// Becomes true once the decompose flow has an outcome (declined, succeeded or failed), so
        /// the close path then only fades out instead of calling the handler again.
        /// </summary>
        private bool receive_result;

        public UI_Popup_Reforge()
            : base()
        {
            return;
        }

        public override void Start()
        {
            base.Start();
            this.btn_close.SetCallback(base.gameObject, "OnBtnClose");
            this.btn_confirm.SetCallback(base.gameObject, "OnBtnConfirm");
            this.btn_ok.SetCallback(base.gameObject, "OnBtnOK");
            return;
        }

        public override void FadeIn()
        {
            base.FadeIn();
            // Raises the input layer and puts this popup on it; FadeOut lowers the layer again, so
            // the two calls must stay paired.
            InputModule.LayerUp();
            BaseControl.SetInputLayer(base.transform, InputModule.layer);
            return;
        }

        public override void FadeOut()
        {
            InputModule.LayerDown();
            base.FadeOut();
            return;
        }

        private void OnFadeEnd(bool is_fade_out)
        {
            // The object is deactivated only after a fade-out finishes, so the fade plays while it
            // is still active.
            if (is_fade_out)
            {
                base.gameObject.SetActive(false);
            }
            return;
        }

        private void OnBtnConfirm(ButtonControl b)
        {
            // The reforge flow locks the controls for the request. The decompose flow leaves them
            // enabled, and its handler hides the confirm and close buttons instead.
            if (0 == this.decompose_item_uid)
            {
                BaseControl.EnableControl(base.transform, false);
            }
            base.SendMessage(this.callback_method, true);
            return;
        }

        private void OnBtnOK(ButtonControl b)
        {
            this.OnBtnClose(null);
            return;
        }

        private void OnBtnClose(ButtonControl b)
        {
            // Restores the smith menu first. It then either hands a cancel to the handler while no
            // result exists, or just fades out once a decompose result is shown.
            UI_ForgeItemBox.instance.GetDesc().ShowSmithMenu(true);
            if (!instance.receive_result)
            {
                BaseControl.EnableControl(base.transform, false);
                base.SendMessage(this.callback_method, false);
            }
            else
            {
                this.FadeOut();
            }
            return;
        }

        private void InitSingleton()
        {
            instance = this;
            base.gameObject.SetActive(false);
            return;
        }

        private void Show(string cm, string t, string m, string bm)
        {
            base.gameObject.SetActive(true);
            instance.btn_close.gameObject.SetActive(true);
            // Reset on every Show, so a reforge popup opened after a decompose one sees uid zero.
            instance.decompose_item_uid = 0L;
            BaseControl.EnableControl(base.transform, true);
            this.title.SetText(t);
            this.desc.SetText(m);
            this.btn_msg.SetText(bm);
            this.btn_msg2.SetText(bm);
            this.callback_method = cm;
            this.FadeIn();
            return;
        }

        public static void Spawn_PopupReforge(GameItem reward_item)
        {
            if (reward_item != null)
            {
                instance.btn_confirm.gameObject.SetActive(true);
                instance.btn_ok.gameObject.SetActive(false);
                instance.equip_slot.Setup(reward_item);
                instance.reforge_cash = -1;
                // The table key is the season and grade joined by a colon; for example, season 3
                // and grade 5 give "3:5".
                string table_key = string.Concat(instance.equip_slot.game_item.GetSeasonId(), ":", instance.equip_slot.game_item.GetGrade());
                instance.btn_msg.gameObject.SetActive(true);
                instance.btn_msg2.gameObject.SetActive(false);
                RefReforging.RefReforging_Record record = null;
                // With no matching row, Show is never called, the popup stays hidden and
                // reforge_cash stays -1.
                if (RefReforging.GetInstance()._table_data.TryGetValue(table_key, out record) && record != null)
                {
                    instance.reforge_cash = record.cost_cash;
                    instance.txt_cash.gameObject.SetActive(true);
                    // N0 formats with group separators and no decimals; for example, 12000 becomes
                    // "12,000" in an English culture.
                    instance.txt_cash.SetText(instance.reforge_cash.ToString("N0"));
                    instance.Show("OnResult_PopupReforge", MultiLangTable.GetString("SMITH_REFORGE_BUTTON", null), MultiLangTable.GetString("SMITH_REFORGE_DESCRIPTION", null), MultiLangTable.GetString("SMITH_REFORGE_BUTTON", null));
                }
            }
            return;
        }

        private IEnumerator OnResult_PopupReforge(bool confirm)
        {
            if (!confirm)
            {
                this.FadeOut();
                UI_ForgeItemBox.instance.GetDesc().ShowSmithMenu(true);
            }
            else
            {
                // With no known cost, nothing is requested and the popup is left as it is.
                if (-1 == this.reforge_cash)
                {
                    yield break;
                }
                // A cost above the user's Cash closes this popup and opens the not-enough-money
                // popup at the Ruby category of the cash shop.
                if (instance.reforge_cash > GarriNexSandBox.instance.GetGameUserInfo().Cash)
                {
                    this.FadeOut();
                    UI_Popup.Spawn_NotEnoughMoney(MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION", null), UI_CashShop.Category_Type.Ruby, 0);
                    UI_ForgeItemBox.instance.GetDesc().ShowSmithMenu(true);
                    yield break;
                }
                // Hidden before the request so confirm cannot be pressed again while the request
                // is pending.
                instance.btn_confirm.gameObject.SetActive(false);
                JsonDic result = new JsonDic();
                // The request fills result. Only a "result" of "ok" counts as success; any other
                // value skips the effects and just closes the popup.
                yield return GarriNexSandBox.instance.ReforgingItemReq(instance.equip_slot.game_item.ItemUid, result);
                if (result.GetString("result") == "ok")
                {
                    GA_GarriNexEvent.WriteEvent_Economy_UseRuby(ContentsType.Reforge, string.Empty, instance.reforge_cash);
                    Effect_BasicParam.AsyncSpawnResult spawn_result = new Effect_BasicParam.AsyncSpawnResult();
                    yield return Effect_BasicParam.Spawn("ui_itemenhance_target_complete", AssetType.etc, instance.effect_pivot, instance.effect_pivot, spawn_result);
                    Effect_BasicParam effect = spawn_result.effect_result;
                    yield return new WaitForSeconds(0.4f);
                    // The forge box slot with the same uid supplies the reforged item, which
                    // replaces the one shown here 0.4 seconds after the completion effect is
                    // spawned.
                    UI_ForgeItemSlot item_slot = UI_ForgeItemBox.instance.FindItemSlot(instance.equip_slot.game_item.ItemUid);
                    instance.equip_slot.Setup(item_slot.game_item);
                    yield return new WaitForSeconds(0.3f);
                    yield return Effect_BasicParam.Spawn("ui_icon_shining_us", AssetType.etc, instance.equip_slot.board.transform, instance.equip_slot.board.transform, spawn_result);
                    effect = spawn_result.effect_result;
                    // Waits for the shining effect's animation length plus one second, then
                    // reselects the slot in the forge box.
                    yield return new WaitForSeconds(effect.animation_length + 1f);
                    if (item_slot != null)
                    {
                        UI_ForgeItemBox.instance.OnSlotSelChanged(item_slot);
                    }
                }
                this.FadeOut();
                UI_ForgeItemBox.instance.GetDesc().ShowSmithMenu(true);
            }
            yield return 0;
        }

        public static void Spawn_PopupDecompose(GameItem game_item)
        {
            if (game_item != null)
            {
                // Cleared so the close button routes to the handler until a result arrives.
                instance.receive_result = false;
                instance.btn_confirm.gameObject.SetActive(true);
                instance.btn_ok.gameObject.SetActive(false);
                instance.equip_slot.Setup(game_item);
                instance.txt_cash.gameObject.SetActive(false);
                instance.btn_msg.gameObject.SetActive(false);
                instance.btn_msg2.gameObject.SetActive(true);
                instance.Show("OnResult_PopupDecompose", MultiLangTable.GetString("INVENTORY_ITEM_INFO_DECOMPOSE", null), MultiLangTable.GetString("POPUP_DESC_DECOMPOSE", null), MultiLangTable.GetString("INVENTORY_ITEM_INFO_DECOMPOSE", null));
                // Set after Show, because Show resets decompose_item_uid to zero.
                instance.decompose_item_uid = game_item.ItemUid;
            }
            return;
        }

        /// <summary>
        /// On success the OK button shows and receive_result turns true, so closing only fades out;
        /// a failed request fades the popup out.
        /// </summary>
        private IEnumerator OnResult_PopupDecompose(bool confirm)
        {
            if (!confirm)
            {
                // Marking the result as received before fading out stops a later close from
                // sending false again.
                instance.receive_result = true;
                this.FadeOut();
                UI_ForgeItemBox.instance.GetDesc().ShowSmithMenu(true);
            }
            else
            {
                instance.btn_confirm.gameObject.SetActive(false);
                // Close is hidden too, so after confirm the popup ends only through the OK button
                // on success or the fade-out on failure.
                instance.btn_close.gameObject.SetActive(false);
                instance.receive_result = false;
                JsonDic result = new JsonDic();
                yield return GarriNexSandBox.instance.DisassebleEquipItemReq(instance.decompose_item_uid, result);
                if (result.GetString("result") == "ok")
                {
                    instance.btn_ok.gameObject.SetActive(true);
                    instance.receive_result = true;
                    int add_count = result.GetInt("add_count");
                    GameItem result_item = new GameItem();
                    // The first entry of "_items" is parsed as the resulting item, and its Count
                    // is replaced with add_count; for example, add_count 4 shows a stack of 4.
                    result_item.Parse((JsonDic)result.GetArray("_items")[0]);
                    result_item.Count = add_count;
                    Effect_BasicParam.AsyncSpawnResult spawn_result = new Effect_BasicParam.AsyncSpawnResult();
                    yield return Effect_BasicParam.Spawn("ui_itemenhance_target_complete", AssetType.etc, instance.effect_pivot, instance.effect_pivot, spawn_result);
                    Effect_BasicParam effect = spawn_result.effect_result;
                    yield return new WaitForSeconds(0.4f);
                    instance.equip_slot.Setup(result_item);
                    // The description label switches from the decompose prompt to the resulting
                    // item's description.
                    instance.desc.SetText(result_item.GetDesc());
                    yield return new WaitForSeconds(0.3f);
                    yield return Effect_BasicParam.Spawn("ui_icon_shining_us", AssetType.etc, instance.equip_slot.board.transform, instance.equip_slot.board.transform, spawn_result);
                    effect = spawn_result.effect_result;
                    yield return new WaitForSeconds(effect.animation_length + 1f);
                    Debug.Log("Decompose Item Uid : " + result_item.ItemUid);
                }
                else
                {
                    instance.receive_result = true;
                    this.FadeOut();
                }
                UI_ForgeItemBox.instance.GetDesc().ShowSmithMenu(true);
            }
            yield return 0;
        }
    }
}
