/*
 * Points the player at the challenge entry button, then shows two tips on the challenge screen,
 * one on the challenge button and one on a reward button, before ending. Start opens the
 * move-to-challenge panel and picks the step function for the new or old challenge screen by patch
 * flag. Update runs that step function every frame after the base update. The second tip uses the
 * message id right after desc_msg.
 */
using TelteLor.UI;
using TelteLor;
using GarriNex.SandBox;
namespace GarriNex.MainUI
{
    public class TA_Challenge : UI_Tutorial_Actor
    {
        delegate void update_delegate();

        update_delegate updator;
        int desc_msg;

        int step;

        public TA_Challenge() { }

        public TA_Challenge(int msg)
        {
            desc_msg = msg;
        }

        /// <summary>
        /// Replaces any message id set by the constructor with the record's UI string id.
        /// </summary>
        public override void RefreshByTutorialData(GarriNex.SandBox.RefTutorial.RefTutorial_Record tutorial_Data)
        {
            desc_msg = tutorial_Data.string_ui_id;
        }

        public override void Start()
        {
            base.Start();

            UI_MoveToChallenge.instance.Show();

            ButtonControl btn = UI_MoveToChallenge.instance.gameObject.GetComponent<ButtonControl>();

            // With no button the guide sets step -1 so the first update ends it.
            if (btn == null)
            {
                step = -1;
                updator = new_challenge_update;
                return;
            }

            if (VersionConfig.IsPatchApplied("new_challenge_mode"))
            {
                 updator = new_challenge_update;
            }
            else
            {
                updator = challenge_update;
            }

            // This first tip has no message id; it only marks the entry button.
            ShowTipGuide(btn.col);
        }

        public override void Update()
        {
            base.Update();
            updator();
        }

        void new_challenge_update()
        {
            switch (step)
            {
                case 0:
                    if (IsPopupPanel_Opened(UI_NewChallenge.instance))
                    {
                        ShowTipGuide(desc_msg, UI_NewChallenge.instance.boss_info.btn_challenge.transform);
                        ++step;
                    }
                    break;
                case 1:
                    if (InputModule.SingleTouchUp() != null)
                    {
                        // Message ids are consecutive: with desc_msg at 300 the first tip shows
                        // 300 and this one 301.
                        ShowTipGuide(desc_msg+1, UI_NewChallenge.instance.btn_rank_reward.transform);
                        // Step 2 keeps the reward hint until the next touch release.
                        ++step;
                    }
                    break;
                case 2:
                    if (InputModule.SingleTouchUp() != null)
                    {
                        HideTipGuide();
                        // A negative step falls to the default case, so the guide ends on the next
                        // frame rather than this one.
                        step = -1;
                    }
                    break;
                case 3:
                    if(EnterToField.instance != null)
                    {
                        HideTipGuide();
                        step = -1;
                    }
                    break;
                default:
                    EndActor();
                    break;
            }
        }

        void challenge_update()
        {
            switch (step)
            {
                case 0:
                    if (IsPopupPanel_Opened(UI_Challenge.instance))
                    {
                        ShowTipGuide(desc_msg, UI_Challenge.instance.boss_info.btn_challenge.transform);
                        ++step;
                    }
                    break;
                case 1:
                    if (InputModule.SingleTouchUp() != null)
                    {
                        ShowTipGuide(desc_msg+1, UI_Challenge.instance.btn_reward_info.transform);
                        ++step;
                    }
                    break;
                case 2:
                    if (InputModule.SingleTouchUp() != null)
                    {
                        HideTipGuide();
                        ++step;
                        // Unlike the new-mode path, this one ends in the same frame as the hide,
                        // and step then matches no case.
                        EndActor();
                    }
                    break;
            }
        }
    }
}
