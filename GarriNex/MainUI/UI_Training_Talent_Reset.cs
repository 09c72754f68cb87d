/*
 * Scroll board item with a reset button that opens the passive skill reset purchase popup, the
 * same popup the board's own reset button opens.
 */
using UnityEngine;

using GarriNex.Popup;
using TelteLor;
using TelteLor.UI;

namespace GarriNex.MainUI
{
    public class UI_Training_Talent_Reset : ScrollBoardItem
    {
        public TextLabel cash_value;
        public ButtonControl btn_reset;

        public override void Start()
        {
            base.Start();
            btn_reset.SetCallback(gameObject, "OnBtnReset");
        }

        void OnBtnReset(ButtonControl b)
        {
            UI_Popup_Buy.Spawn_ResetPassiveSkills();
        }
    }
}
