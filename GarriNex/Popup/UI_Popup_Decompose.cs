/*
 * Equipment decomposition popup with two stages: a confirmation view showing the item, then a
 * result view showing the items received. Spawn_PopupDecompose prepares the confirmation view and
 * stores the item uid. Confirm sends the handler name through SendMessage, and
 * OnResult_PopupDecompose sends the disassemble request, plays an effect and a sound, then fills
 * the result slots and their counts. receive_result records whether closing may simply fade the
 * popup; while it is false, closing goes through the same handler with false. Every close path
 * also re-shows the forge screen's smith menu.
 */
namespace GarriNex.Popup
{
    using TelteLor;
    using TelteLor.Audio;
    using TelteLor.MiniJSON;
    using TelteLor.UI;
    using GarriNex.Effect;
    using GarriNex.MainUI;
    using GarriNex.SandBox;
    using System.Collections;
    using UnityEngine;

    public class UI_Popup_Decompose : PopupPanel
    {
        [HideInInspector]
        public TextLabel title;
        [HideInInspector]
        public TextLabel desc;
        [HideInInspector]
        public TextLabel btn_msg;
        [HideInInspector]
        public ButtonControl btn_close;
        [HideInInspector]
        public ButtonControl btn_confirm;
        [HideInInspector]
        public ButtonControl btn_ok;
        [HideInInspector]
        public ButtonControl btn_help;
        [HideInInspector]
        public UI_ItemSlot equip_slot;
        /// <summary>
        /// Result slots are filled in reply order. Items beyond this array's length are not shown.
        /// </summary>
        [HideInInspector]
        public UI_ItemSlot[] result_slot;
        [HideInInspector]
        public TextLabel[] result_item_desc;
        [HideInInspector]
        public AudioClip sound_decompose;
        [HideInInspector]
        public Transform effect_pivot;
        [HideInInspector]
        public Transform root_result_slot;
        /// <summary>
        /// Positions for the result row, indexed by the number of items shown minus one.
        /// </summary>
        [HideInInspector]
        public Vector3[] ref_slot_pos;
        private string callback_method;
        public static UI_Popup_Decompose instance;
        private long decompose_item_uid;
        /// <summary>
        /// False while the confirmation view waits for a choice or a request is running. True once
        /// the result is shown or the player declines.
        /// </summary>
        private bool receive_result;

        private void InitSingleton()
        {
            instance = this;
            base.gameObject.SetActive(false);
        }

        private void OnBtnClose(ButtonControl b)
        {
            // Restores the smith menu on every close, including the decline path where the handler
            // restores it too.
            UI_ForgeItemBox.instance.GetDesc().ShowSmithMenu(true);
            // After a result or a decline the popup just fades. Before that, closing is routed
            // through the handler with false so it follows the decline path.
            if (instance.receive_result)
            {
                this.FadeOut();
            }
            else
            {
                BaseControl.EnableControl(base.transform, false);
                base.SendMessage(this.callback_method, false);
            }
        }

        private void OnBtnConfirm(ButtonControl b)
        {
            // decompose_item_uid is 0 only if Show ran without Spawn_PopupDecompose setting it,
            // and controls are disabled in that case. A normal press relies on the handler hiding
            // the buttons instead.
            if (this.decompose_item_uid == 0L)
            {
                BaseControl.EnableControl(base.transform, false);
            }
            base.SendMessage(this.callback_method, true);
        }

        private void OnBtnHelp(ButtonControl b)
        {
            // The patch flag selects which guide entry opens, 12 or 11, with the same remaining
            // arguments.
            if (VersionConfig.IsPatchApplied("guardian_evolve"))
            {
                UI_ContentsGuide.instance.ShowDirectGuide(12, 3, 0, 0);
            }
            else
            {
                UI_ContentsGuide.instance.ShowDirectGuide(11, 3, 0, 0);
            }
        }

        private void OnBtnOK(ButtonControl b)
        {
            // Reached only from the result view, where receive_result is true, so this call fades
            // the popup out.
            this.OnBtnClose(null);
        }

        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                base.gameObject.SetActive(false);
            }
        }

        private IEnumerator OnResult_PopupDecompose(bool confirm)
        {
            if (confirm)
            {
                // Hiding confirm and close prevents a second request. The OK button appears only
                // once the result view is ready.
                this.btn_confirm.gameObject.SetActive(false);
                this.btn_close.gameObject.SetActive(false);
                instance.receive_result = false;
                JsonDic result = new JsonDic();
                yield return GarriNexSandBox.instance.DisassebleEquipItemReq(instance.decompose_item_uid, result);
                if (result.GetString("result") == "ok")
                {
                    // Set on success so that OK in the result view fades the popup out instead of
                    // calling the handler again.
                    instance.receive_result = true;
                    GarriNex.Effect.Effect_BasicParam.AsyncSpawnResult ar = new GarriNex.Effect.Effect_BasicParam.AsyncSpawnResult();
                    yield return Effect_BasicParam.Spawn("ui_item_decomposition", TelteLor.Scene.AssetType.etc, this.effect_pivot, this.effect_pivot, ar);
                    SoundEffectModule.Play(this.sound_decompose, 0f);
                    Effect_BasicParam ebp = ar.effect_result;
                    // Lets the decomposition effect play for 1.5 seconds before the result view
                    // replaces the item view.
                    yield return new WaitForSeconds(1.5f);
                    this.title.SetText(MultiLangTable.GetString("POPUP_TITLE_DECOMPOSE_RESULT"));
                    this.root_result_slot.gameObject.SetActive(true);
                    this.equip_slot.gameObject.SetActive(false);
                    this.btn_ok.gameObject.SetActive(true);
                    // Every result slot is cleared and hidden first, so items from an earlier
                    // decomposition do not remain.
                    foreach (UI_ItemSlot slot in this.result_slot)
                    {
                        slot.MakeEmpty();
                        slot.gameObject.SetActive(false);
                    }
                    byte slot_index = 0;
                    foreach (JsonDic item_result in result.GetArray("_items"))
                    {
                        GameItem result_item = new GameItem();
                        result_item.Parse(item_result);
                        result_item.ConfirmedItem = true;
                        // Items past the last slot are parsed and counted but not displayed.
                        if (this.result_slot.Length > slot_index)
                        {
                            this.result_slot[slot_index].gameObject.SetActive(true);
                            this.result_slot[slot_index].Setup(result_item);
                            this.result_item_desc[slot_index].SetText(result_item.GetDesc());
                        }
                        slot_index++;
                    }
                    // The row position depends on how many items came back, clamped to the
                    // positions available. Two items use ref_slot_pos[1]; five items with three
                    // positions clamp to 3 and use ref_slot_pos[2].
                    if (slot_index > this.ref_slot_pos.Length)
                    {
                        slot_index = (byte)this.ref_slot_pos.Length;
                    }
                    this.root_result_slot.transform.localPosition = this.ref_slot_pos[slot_index - 1];
                    // Each count entry updates the first slot whose item reference id matches. The
                    // stock number is shown only when the count is above 1.
                    foreach (JsonDic item_count in result.GetArray("items_count"))
                    {
                        int item_ref_id = item_count.GetInt("item_ref_id");
                        int count = item_count.GetInt("item_count");
                        foreach (UI_ItemSlot slot in this.result_slot)
                        {
                            if (slot.game_item.RefId == item_ref_id)
                            {
                                if (count > 1)
                                {
                                    slot.stock_count.gameObject.SetActive(true);
                                }
                                else
                                {
                                    slot.stock_count.gameObject.SetActive(false);
                                }
                                slot.stock_count.SetText(count.ToString());
                                break;
                            }
                        }
                    }
                    yield return new WaitForSeconds(0.3f);
                    // Spawns a shine effect on each result slot's board in turn, hidden slots
                    // included. Because ar is reused, ebp ends up holding the last effect spawned.
                    foreach (UI_ItemSlot slot in this.result_slot)
                    {
                        yield return GarriNex.Effect.Effect_BasicParam.Spawn("ui_icon_shining_us", TelteLor.Scene.AssetType.etc, slot.board.transform, slot.board.transform, ar);
                    }
                    ebp = ar.effect_result;
                    // Waits out the last shine effect plus one second before the handler finishes.
                    yield return new WaitForSeconds(ebp.animation_length + 1f);
                }
                else
                {
                    // A failed request fades the popup out and shows the server's error, leaving
                    // receive_result false.
                    this.FadeOut();
                    UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                }
                // The smith menu is restored after either outcome of the request.
                UI_ForgeItemBox.instance.GetDesc().ShowSmithMenu(true);
            }
            else
            {
                instance.receive_result = true;
                this.FadeOut();
                UI_ForgeItemBox.instance.GetDesc().ShowSmithMenu(true);
            }
            yield return 0;
        }

        public static void Spawn_PopupDecompose(GameItem game_item)
        {
            if (game_item != null)
            {
                instance.receive_result = false;
                instance.root_result_slot.gameObject.SetActive(false);
                instance.equip_slot.gameObject.SetActive(true);
                instance.btn_confirm.gameObject.SetActive(true);
                instance.btn_ok.gameObject.SetActive(false);
                instance.equip_slot.Setup(game_item);
                instance.Show("OnResult_PopupDecompose", MultiLangTable.GetString("INVENTORY_ITEM_INFO_DECOMPOSE"), MultiLangTable.GetString("POPUP_DESC_DECOMPOSE"), MultiLangTable.GetString("INVENTORY_ITEM_INFO_DECOMPOSE"));
                // Assigned after Show, because Show resets decompose_item_uid to 0.
                instance.decompose_item_uid = game_item.ItemUid;
            }
        }

        public override void Start()
        {
            base.Start();
            this.btn_close.SetCallback(base.gameObject, "OnBtnClose");
            this.btn_confirm.SetCallback(base.gameObject, "OnBtnConfirm");
            this.btn_ok.SetCallback(base.gameObject, "OnBtnOK");
            this.btn_help.SetCallback(base.gameObject, "OnBtnHelp");
        }

        private void Show(string cm, string t, string m, string bm)
        {
            base.gameObject.SetActive(true);
            instance.btn_close.gameObject.SetActive(true);
            // Cleared here; Spawn_PopupDecompose sets the real uid after this call returns.
            instance.decompose_item_uid = 0L;
            BaseControl.EnableControl(base.transform, true);
            this.title.SetText(t);
            this.desc.SetText(m);
            this.btn_msg.SetText(bm);
            this.callback_method = cm;
            this.FadeIn();
        }

        public override void FadeIn()
        {
            base.FadeIn();
            InputModule.LayerUp();
            BaseControl.SetInputLayer(base.transform, InputModule.layer);
        }

        public override void FadeOut()
        {
            InputModule.LayerDown();
            base.FadeOut();
        }
    }
}
