/*
 * Shows a popup that recharges stage entries for one map. Show reads the player's entry count and
 * recharge history to work out the cash price. OnBtnCharge checks the player's cash, sends the
 * recharge request and refreshes the stage condition board. The class keeps itself in the static
 * instance and stays inactive until Show runs. map_type and need_cash carry state from Show to
 * OnBtnCharge, so Show must run before the charge button is used.
 */
namespace GarriNex.Popup
{
    using TelteLor;
    using TelteLor.MiniJSON;
    using TelteLor.UI;
    using GarriNex.MainUI;
    using GarriNex.SandBox;
    using System.Collections;
    using UnityEngine;

    public class UI_Popup_ChargeStageTryCount : PopupPanel
    {
        [HideInInspector]
        public TextLabel txt_charge_value;
        [HideInInspector]
        public ButtonControl btn_charge;
        [HideInInspector]
        public FrameBoard board_btn_charge;
        [HideInInspector]
        public TextLabel txt_need_cash;
        [HideInInspector]
        public ButtonControl btn_cancel;
        [HideInInspector]
        public ButtonControl btn_close;
        private byte map_type;
        public static UI_Popup_ChargeStageTryCount instance = null;
        /// <summary>
        /// Price computed by Show. OnBtnCharge compares it with the player's cash before sending
        /// any request.
        /// </summary>
        private int need_cash;

        private void InitSingleton()
        {
            instance = this;
            base.gameObject.SetActive(false);
        }

        public IEnumerator OnBtnCharge(ButtonControl b)
        {
            // With too little cash, the popup closes and opens the shortage popup on the ruby shop
            // category, without contacting the server.
            if (this.need_cash > GarriNexSandBox.instance.GetGameUserInfo().Cash)
            {
                this.OnBtnClose(b);
                UI_Popup.Spawn_NotEnoughMoney(MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), UI_CashShop.Category_Type.Ruby, 0);
            }
            else
            {
                // Raises the input layer while the request runs so other controls can't be
                // pressed. Both the failure path and the success path lower it again before
                // closing.
                InputModule.LayerUp();
                JsonDic result = new JsonDic();
                yield return GarriNexSandBox.instance.RechargeUserStageEntranceCountReq(this.map_type, result);
                if (result.GetString("result") == "ok")
                {
                    UI_Stage_Normal.instance.RefrshConditionBoard();
                }
                else
                {
                    InputModule.LayerDown();
                    this.OnBtnClose(b);
                    UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                    yield break;
                }
                InputModule.LayerDown();
                this.OnBtnClose(b);
            }
        }

        public void OnBtnClose(ButtonControl b)
        {
            this.FadeOut();
        }

        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                base.gameObject.SetActive(false);
            }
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

        public override void Start()
        {
            base.Start();
            this.btn_close.SetCallback(base.gameObject, "OnBtnClose");
            this.btn_cancel.SetCallback(base.gameObject, "OnBtnClose");
            this.btn_charge.SetCallback(base.gameObject, "OnBtnCharge");
        }

        public void Show(GarriNex.SandBox.RefMap.RefMap_Record map_data)
        {
            // Calls made while the popup is already visible are ignored, so an open popup keeps
            // its map and price.
            if (!base.gameObject.activeSelf)
            {
                this.map_type = map_data.map_type;
                GarriNex.SandBox.UserStageConstraints stage_constraints = GarriNexSandBox.instance.GetGameUserInfo().GetUserStageConstraints();
                GarriNex.SandBox.UserStageConstraints.StageConstraints constraints = stage_constraints.Get(this.map_type);
                // Shows the current and maximum entry counts: count 0 and max 5 give "0 > 5".
                this.txt_charge_value.SetText($"{constraints.count} > {constraints.max_count}");
                int need_ruby = 0;
                GarriNex.SandBox.RefStageEntranceRechargeCost.RefStageEntranceRechargeCost_Record record = null;
                // Walks cost tiers 1 through recharged_count + 1 and keeps the last tier found.
                // For example, recharged_count 2 with only tiers 1 and 2 defined looks up 1, 2 and
                // 3, stops at the missing tier 3 and charges tier 2's cost. If tier 1 is missing,
                // the price stays 0.
                for (int i = 0; i < (constraints.recharged_count + 1); i++)
                {
                    record = GarriNex.SandBox.RefStageEntranceRechargeCost.GetInstance().Get(this.map_type, i + 1);
                    if (record == null)
                    {
                        break;
                    }
                    need_ruby = record.cost;
                }
                this.need_cash = need_ruby;
                // "N0" formats with group separators and no decimals, so 1500 shows as "1,500" in
                // cultures that use commas.
                this.txt_need_cash.SetText(need_ruby.ToString("N0"));
                base.gameObject.SetActive(true);
                this.FadeIn();
            }
        }
    }
}
