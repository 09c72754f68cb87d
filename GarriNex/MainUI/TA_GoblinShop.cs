/*
 * Points the player at the goblin shop in the background scene and at the shop's next-refresh
 * time. Start enables the shop collider and aims the guide at it. Update waits for the shop popup
 * and then shows desc_msg at the refresh time label. After any single touch release it hides the
 * guide and restores input. Once the popup is closed, it swipes the background to the Square
 * section and ends.
 */
using UnityEngine;


using GarriNex.SandBox;


using GarriNex.MainUI;
using GarriNex.Field;
using GarriNex.Popup;

using TelteLor;

namespace GarriNex.MainUI
{
    public class TA_GoblinShop : UI_Tutorial_Actor
    {
        int desc_msg;
        int step;

        /// <summary>
        /// This constructor leaves desc_msg at zero; RefreshByTutorialData can fill it from the
        /// tutorial record's string_ui_id.
        /// </summary>
        public TA_GoblinShop()
        {
        }
        public TA_GoblinShop(int msg)
        {
            desc_msg = msg;
        }

        public override void RefreshByTutorialData(RefTutorial.RefTutorial_Record tutorial_Data)
        {
            desc_msg = tutorial_Data.string_ui_id;
        }

        public override int GetStartOffset()
        {
            return -1;
        }

        public override void Start()
        {

            base.Start();

            BgManager.instance.col_shop.enabled = true;

            ShowTipGuide(BgManager.instance.col_shop);
            step = 0;

        }

        public override void Update()
        {
            base.Update();

            switch(step)
            {
                case 0:
                    {
                        if(IsPopupPanel_Opened(UI_Shop.instance))
                        {
                            ShowTipGuide(desc_msg, UI_Shop.instance.next_refresh_time.transform);
                            step = 1;
                        }
                    }
                    break;
                case 1:
                    {
                        if (InputModule.SingleTouchUp() != null)
                        {
                            // -1 is handled by the default case, which waits for the shop to
                            // close.
                            step = -1;

                            HideTipGuide();
                            // Re-enables collision and clears filters so the player can close the
                            // shop freely once the message has been read.
                            InputModule.enable_collision = true;
                            InputModule.col_filters = null;
                        }
                    }
                    break;
                default:
                    {
                        if(IsPopupPanel_Opened(UI_Shop.instance) == false )
                        {
                            HideTipGuide();
                            // Swipes the background to the Square section before ending, once the
                            // shop popup is no longer open.
                            BgManager.instance.ForceSwipe(SectionPos.Square);
                            EndActor();
                        }
                    }
                    break;
            }

        }

    }
}
