/*
 * Confirmation popup for summoning a guardian with cash, gold or friendship points.
 * Spawn_SummonGuardian stores the cost type and price on the static instance, fills in icons and
 * texts, and calls Show with the name of the result handler. A confirm or extra press records
 * which button was used and sends that name through SendMessage. OnResult_SummonGuardian then
 * checks the player's balance before forwarding a ProcessResult message to the cash summon screen.
 * Every press disables the controls and only Show re-enables them, so each spawn allows one
 * decision.
 */
namespace GarriNex.Popup
{
    using TelteLor;
    using TelteLor.MiniJSON;
    using TelteLor.UI;
    using GarriNex.MainUI;
    using GarriNex.SandBox;
    using UnityEngine;

    public class UI_Popup_ConfirmBuy : PopupPanel
    {
        [HideInInspector]
        public TextLabel title;
        [HideInInspector]
        public TextLabel desc;
        [HideInInspector]
        public TextLabel btn_msg;
        [HideInInspector]
        public TextLabel btn_extra_msg;
        [HideInInspector]
        public TextLabel txt_cost;
        [HideInInspector]
        public TextLabel txt_cost_10;
        [HideInInspector]
        public MeshSprite title_icon;
        [HideInInspector]
        public MeshSprite btn_icon;
        [HideInInspector]
        public ButtonControl btn_close;
        [HideInInspector]
        public ButtonControl btn_confirm;
        [HideInInspector]
        public ButtonControl btn_extra;
        /// <summary>
        /// Confirm button positions: index 0 when the confirm button stands alone, index 1 when the
        /// ten-summon button is shown beside it.
        /// </summary>
        [HideInInspector]
        public Vector3[] pos_btn;
        /// <summary>
        /// Name of the method that SendMessage calls on this object when confirm or extra is
        /// pressed. Set by Show.
        /// </summary>
        private string callback_method;
        private SummonType current_cost_type;
        public static UI_Popup_ConfirmBuy instance;
        /// <summary>
        /// Remembers which of the two buttons triggered the callback, so OnResult_SummonGuardian
        /// can tell a single summon from a ten-summon.
        /// </summary>
        private ButtonControl selected_btn;
        [HideInInspector]
        public Texture[] type_icon;
        /// <summary>
        /// Price of a single summon in the currency of current_cost_type. It stays 0 for gold,
        /// because no case sets a price for gold.
        /// </summary>
        private int summon_cost;

        private void InitSingleton()
        {
            instance = this;
            base.gameObject.SetActive(false);
            this.current_cost_type = SummonType.None;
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

        /// <summary>
        /// Closing disables the controls and fades out without calling the result handler, so no
        /// summon message is sent.
        /// </summary>
        private void OnBtnClose(ButtonControl b)
        {
            BaseControl.EnableControl(base.transform, false);
            this.FadeOut();
        }

        private void OnBtnConfirm(ButtonControl b)
        {
            // Controls are disabled first so a second tap cannot send the callback twice before
            // the popup fades.
            BaseControl.EnableControl(base.transform, false);
            this.selected_btn = b;
            base.SendMessage(this.callback_method, true);
        }

        private void OnBtnExtra(ButtonControl b)
        {
            BaseControl.EnableControl(base.transform, false);
            this.selected_btn = b;
            base.SendMessage(this.callback_method, true);
        }

        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                base.gameObject.SetActive(false);
            }
        }

        public void OnResult_SummonGuardian(bool confirm)
        {
            if (confirm)
            {
                // Single summon: cash and friendship points are checked against summon_cost. Gold
                // has no balance check here and goes straight to ProcessResult.
                if (this.selected_btn == this.btn_confirm)
                {
                    if (instance.current_cost_type == SummonType.Cash)
                    {
                        // A shortfall fades the popup out and opens the ruby shop shortage popup.
                        // The return skips the ProcessResult message.
                        if (GarriNexSandBox.instance.GetGameUserInfo().Cash < instance.summon_cost)
                        {
                            this.FadeOut();
                            UI_Popup.Spawn_NotEnoughMoney(MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), UI_CashShop.Category_Type.Ruby, 0);
                            return;
                        }
                    }
                    else if ((instance.current_cost_type == SummonType.FriendPoint) && (GarriNexSandBox.instance.GetGameUserInfo().FriendshipPoint < instance.summon_cost))
                    {
                        this.FadeOut();
                        UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_NOT_ENOUGH_FRIEND_POINT"), null, null);
                        return;
                    }
                    UI_CashSummon.instance.gameObject.SendMessage("ProcessResult", instance.current_cost_type);
                }
                else if (this.selected_btn == this.btn_extra)
                {
                    if (instance.current_cost_type == SummonType.Cash)
                    {
                        // The ten-summon price is read from config when the button is pressed and
                        // truncated to int, so 2999.9 becomes 2999.
                        int cost_10 = (int) RefConfig.GetInstance().GetDouble("summon_multiple_guardian_by_cash");
                        if (GarriNexSandBox.instance.GetGameUserInfo().Cash < cost_10)
                        {
                            this.FadeOut();
                            UI_Popup.Spawn_NotEnoughMoney(MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), UI_CashShop.Category_Type.Ruby, 0);
                            return;
                        }
                    }
                    // Always forwards Cash_x10, whatever current_cost_type holds. Show only makes
                    // the extra button visible for cash summons.
                    UI_CashSummon.instance.gameObject.SendMessage("ProcessResult", SummonType.Cash_x10);
                }
            }
            // Reached after a successful forward or when confirm is false. It clears the button
            // choice and fades out.
            this.selected_btn = null;
            this.FadeOut();
        }

        public override void Start()
        {
            base.Start();
            this.btn_close.SetCallback(base.gameObject, "OnBtnClose");
            this.btn_confirm.SetCallback(base.gameObject, "OnBtnConfirm");
            this.btn_extra.SetCallback(base.gameObject, "OnBtnExtra");
        }

        public static void Spawn_SummonGuardian(SummonType summon_type)
        {
            instance.current_cost_type = summon_type;
            // Reset so that a gold summon, which sets no price, shows 0 in txt_cost.
            instance.summon_cost = 0;
            // These placeholder texts remain for gold and for any type without a case, since those
            // cases set only icons or nothing.
            string title = "-";
            string desc = "-";
            switch (summon_type)
            {
                case SummonType.Cash:
                    instance.title_icon.SetTexture(instance.type_icon[0]);
                    instance.btn_icon.SetTexture(instance.type_icon[0]);
                    instance.summon_cost = (int) RefConfig.GetInstance().GetDouble("summon_guardian_by_cash_1");
                    title = MultiLangTable.GetString("POPUP_GUARDIAN_SUMMON_TITLE_CASH");
                    desc = string.Format(MultiLangTable.GetString("POPUP_GUARDIAN_SUMMON_DESC_CASH"), instance.summon_cost);
                    break;

                case SummonType.Gold:
                    instance.title_icon.SetTexture(instance.type_icon[1]);
                    instance.btn_icon.SetTexture(instance.type_icon[1]);
                    break;

                case SummonType.FriendPoint:
                    instance.title_icon.SetTexture(instance.type_icon[2]);
                    instance.btn_icon.SetTexture(instance.type_icon[2]);
                    instance.summon_cost = (int) RefConfig.GetInstance().GetDouble("summon_guardian_by_friendship_point_1");
                    title = MultiLangTable.GetString("POPUP_GUARDIAN_SUMMON_TITLE_FRIEND_POINT");
                    desc = string.Format(MultiLangTable.GetString("POPUP_GUARDIAN_SUMMON_DESC_FRIEND_POINT"), instance.summon_cost);
                    break;
            }
            instance.txt_cost.SetText(instance.summon_cost.ToString());
            // The ten-summon price is filled in only for cash with the ten-summon patch applied.
            // Show uses the same test to reveal the extra button.
            if ((instance.current_cost_type == SummonType.Cash) && VersionConfig.IsPatchApplied("summon_10_and_1_guardian"))
            {
                int cost_10 = (int) RefConfig.GetInstance().GetDouble("summon_multiple_guardian_by_cash");
                instance.txt_cost_10.SetText(cost_10.ToString());
            }
            // Passes the handler name that confirm and extra presses will later call through
            // SendMessage.
            instance.Show("OnResult_SummonGuardian", title, desc, MultiLangTable.GetString("GUARDIAN_SUMMON_BTN"));
        }

        private void Show(string cm, string t, string m, string bm)
        {
            base.gameObject.SetActive(true);
            // Re-enables the controls that the previous press disabled.
            BaseControl.EnableControl(base.transform, true);
            this.title.SetText(t);
            this.desc.SetTextBlocks(TextLabel.MakeTextBlocks(m));
            this.btn_msg.SetText(bm);
            this.callback_method = cm;
            // Reads the cost type through the static instance, which is this object once
            // InitSingleton has run.
            if ((instance.current_cost_type == SummonType.Cash) && VersionConfig.IsPatchApplied("summon_10_and_1_guardian"))
            {
                this.btn_extra.gameObject.SetActive(true);
                this.btn_confirm.transform.localPosition = this.pos_btn[1];
                this.btn_extra_msg.SetText(MultiLangTable.GetString("GUARDIAN_SUMMON_10_BTN"));
            }
            else
            {
                this.btn_extra.gameObject.SetActive(false);
                this.btn_confirm.transform.localPosition = this.pos_btn[0];
            }
            this.FadeIn();
        }

        public enum SummonType
        {
            None,
            Cash,
            Gold,
            FriendPoint,
            Cash_x10
        }
    }
}
