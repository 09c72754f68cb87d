/*
 * Shows a popup for resetting skill points and carries out the reset the player picks.
 * Spawn_ResetSkillPoint reads the price from config and calls Show. Show scans the inventory for
 * reset items, sets up the use-item button and stores the name of the result method. The reset and
 * use-item buttons record use_item, lock the controls and send that name with true, while close
 * sends false. OnResult_ResetSkillPoint then either spends the stored item uid or requests a paid
 * reset, after which it clears and saves the selected skills. FadeIn raises one input layer and
 * FadeOut lowers it, and the result coroutine raises a second layer around its requests.
 */
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.MainUI;
using GarriNex.SandBox;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.Popup
{
    /// <summary>
    /// Resets skill points either for premium currency or by spending a reset item from the
    /// inventory.
    /// </summary>
    public class UI_Popup_ResetSkill : PopupPanel
    {
        public TextLabel title;
        public TextLabel desc;
        public TextLabel btn_msg;
        public TextLabel txt_restore_point;
        public TextLabel txt_use_item;
        public MeshSprite item_icon;
        public MeshSprite money_icon;
        public TextLabel money_value;
        public ButtonControl btn_close;
        public ButtonControl btn_reset;
        public ButtonControl btn_use_item;
        /// <summary>
        /// Show uses index 1 when is_cash is true and index 0 otherwise.
        /// </summary>
        public Texture[] icon_texs;
        /// <summary>
        /// Show uses index 0 when at least one reset item is held and index 1 when none is held.
        /// </summary>
        public Texture[] frame_texs;
        public FrameBoard frame_use_item;
        private MsgBoxType msgbox_type;
        private Dictionary<string, long> msgbox_data;
        private string callback_method;
        /// <summary>
        /// Set by the two action buttons just before SendMessage and read by the result coroutine
        /// to choose its request.
        /// </summary>
        private bool use_item;
        /// <summary>
        /// Holds zero when Show found no reset item in the inventory.
        /// </summary>
        private long reset_skill_item_uid;
        public static UI_Popup_ResetSkill instance;

        public UI_Popup_ResetSkill() : 
                base()
        {
        }

        public override void Start()
        {
            base.Start();
            this.btn_close.SetCallback(base.gameObject, "OnBtnClose");
            this.btn_reset.SetCallback(base.gameObject, "OnBtnReset");
            this.btn_use_item.SetCallback(base.gameObject, "OnBtnUseItem");
            return;
        }

        /// <summary>
        /// The layer raised here is the one this popup's controls are put on, so they keep taking
        /// touches while lower layers do not.
        /// </summary>
        public override void FadeIn()
        {
            base.FadeIn();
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

        /// <summary>
        /// The object is hidden only when a fade-out ends, so the fade animation plays before the
        /// popup disappears.
        /// </summary>
        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                base.gameObject.SetActive(false);
            }
            return;
        }

        /// <summary>
        /// use_item tells the shared result coroutine which of the two paths to take.
        /// </summary>
        private void OnBtnUseItem(ButtonControl b)
        {
            BaseControl.EnableControl(base.transform, false);
            this.use_item = true;
            base.SendMessage(this.callback_method, true);
            return;
        }

        /// <summary>
        /// The controls stay locked after this call until Show enables them again on the next open.
        /// </summary>
        private void OnBtnReset(ButtonControl b)
        {
            BaseControl.EnableControl(base.transform, false);
            this.use_item = false;
            base.SendMessage(this.callback_method, true);
            return;
        }

        /// <summary>
        /// With false, the result coroutine skips every request and only fades out.
        /// </summary>
        private void OnBtnClose(ButtonControl b)
        {
            BaseControl.EnableControl(base.transform, false);
            base.SendMessage(this.callback_method, false);
            return;
        }

        /// <summary>
        /// The Spawn method goes through the static instance, so this must have run before it; the
        /// object stays hidden until Show activates it.
        /// </summary>
        private void InitSingleton()
        {
            instance = this;
            base.gameObject.SetActive(false);
            return;
        }

        /// <summary>
        /// The inventory is read on every open, so the item count and button state match what the
        /// player holds now.
        /// </summary>
        private void Show(string cm, string t, string m, string bm, bool is_cash, int price)
        {
            base.gameObject.SetActive(true);
            BaseControl.EnableControl(base.transform, true);
            // Cleared first so a stale uid is never used when the player holds no reset item.
            this.reset_skill_item_uid = 0L;
            int item_count = 0;
            GameItem[] items = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory().GetDisplayList();
            int index;
            // Adds the counts of every type-36 stack; the uid kept is from the last matching
            // stack.
            for (index = 0; index < items.Length; index += 1)
            {
                if (items[index].GetItemType() != (int)ItemType.RESET_SKILL_POINT)
                {
                    continue;
                }
                this.reset_skill_item_uid = items[index].ItemUid;
                item_count += items[index].Count;
            }
            GameItem icon_item = new GameItem();
            // Only builds an item to take its icon path for display.
            icon_item.Parse(223, 1);
            this.item_icon.SetTexture(icon_item.GetIconTexturePath(), AssetType.etc);
            // Shows the held amount against the one needed, for example "2/1".
            this.txt_use_item.SetText(string.Format("{0}/1", item_count));
            // For example, holding none gives the text "0/1" in red, the second frame and a
            // disabled use-item button.
            if (0 != item_count)
            {
                this.frame_use_item.SetTexture(this.frame_texs[0]);
                this.btn_use_item.btn_enable = true;
                this.txt_use_item.SetColor(Color.white);
            }
            else
            {
                this.frame_use_item.SetTexture(this.frame_texs[1]);
                this.btn_use_item.btn_enable = false;
                this.txt_use_item.SetColor(Color.red);
            }
            this.title.SetText(t);
            // The description is passed as text blocks built from the message, not as plain text.
            this.desc.SetTextBlocks(TextLabel.MakeTextBlocks(m));
            this.btn_msg.SetText(bm);
            this.callback_method = cm;
            if (!is_cash)
            {
                this.money_icon.SetTexture(this.icon_texs[0]);
            }
            else
            {
                this.money_icon.SetTexture(this.icon_texs[1]);
            }
            this.money_value.SetText(price.ToString("N0"));
            this.FadeIn();
            return;
        }

        public static void Spawn_ResetSkillPoint(int restore_point)
        {
            // The same price is formatted into the description and passed to Show as the price
            // shown on the button.
            int reset_cash = RefConfig.GetInstance().GetInt("cash_for_reset_skill");
            // Show sets the icon and value again from is_cash, which is true here, and from price,
            // so the values shown come from Show's arguments.
            instance.money_icon.SetTexture(instance.icon_texs[1]);
            instance.money_value.SetText(reset_cash.ToString("N0"));
            instance.txt_restore_point.SetText(restore_point.ToString());
            instance.Show("OnResult_ResetSkillPoint", MultiLangTable.GetString("POPUP_SKILL_TRAINING_RESET_POINT_TITLE", null), MultiLangTable.GetString("POPUP_SKILL_TRAINING_RESET_POINT_DESC", new object[] { reset_cash.ToString() }), MultiLangTable.GetString("SKILL_TRAINING_RESET_POINT", null), true, reset_cash);
            return;
        }

        private IEnumerator OnResult_ResetSkillPoint(bool confirm)
        {
            // Raises the input layer for the whole request so nothing else can take touches
            // meanwhile.
            if (confirm)
            {
                InputModule.LayerUp();
                JsonDic result = new JsonDic();
                if (this.use_item)
                {
                    // With a zero uid no request is sent and the popup just closes.
                    if (this.reset_skill_item_uid != 0)
                    {
                        // The request spends the item whose uid Show kept from the last matching
                        // stack.
                        yield return GarriNexSandBox.instance.UseResettingSkillItemReq(this.reset_skill_item_uid, result);
                        if (result.GetString("result") != "ok")
                        {
                            // Lowers the layer raised above before leaving early, keeping the
                            // layer count balanced.
                            InputModule.LayerDown();
                            this.FadeOut();
                            UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                            yield break;
                        }
                        // The skill list is updated without a revision bump, so the skill board
                        // is told to redraw.
                        if (UI_Inventory.instance != null)
                        {
                            UI_Inventory.instance.skill_board.ResetRevision();
                        }
                    }
                }
                else
                {
                    // The paid reset path sends its request without a uid, so it does not depend
                    // on what Show found in the inventory.
                    yield return GarriNexSandBox.instance.PcSkillActiveResetReq(result);
                    if (result.GetString("result") == "ok")
                    {
                        Debug.Log("Success SkillPoint Reset !!");
                        UI_Inventory.instance.skill_board.ResetRevision();
                        PlayerCharacter pc_data = MainControl.instance.GetCharModel().char_data;
                        // Clears skill selection slots 1 to 3 on the client, then saves the
                        // emptied deck to the server.
                        pc_data.GetSkillSelected().SetSelectedId(1, 0L);
                        pc_data.GetSkillSelected().SetSelectedId(2, 0L);
                        pc_data.GetSkillSelected().SetSelectedId(3, 0L);
                        // The same result dictionary is reused, so it is cleared first and the
                        // next check reads only the save response.
                        result.Clear();
                        // The deck with its three cleared slots is what gets saved.
                        yield return GarriNexSandBox.instance.SavePcSkillSelectedReq(1, pc_data.GetSkillSelected().GetDeck(), result);
                        if (result.GetString("result") == "ok")
                        {
                            // The skill box refreshes only after the save is accepted.
                            UI_SkillBox.instance.SetRegistedSkill();
                        }
                    }
                }
                // Lowers the second layer raised for the request; the zero-uid path also reaches
                // this line, which keeps the count balanced.
                InputModule.LayerDown();
            }
            // Every path except the early error exit fades out here, which lowers the layer raised
            // in FadeIn.
            this.FadeOut();
        }

        public enum MsgBoxType
        {
            None = 0,
            Skill_Training = 1,
            Craft = 2,
            Reforge = 3,
            Decompose = 4,
            Cash_Shop = 5,
        }
    }
}
