/*
 * Shows one side message at side_index after a short camera wait, with the bottom HUD hidden. It
 * ends on a tap release that follows a press, then restores the HUD.
 */
using TelteLor.Audio;

namespace GarriNex.MainUI
{
    public class TA_SideMessage : UI_Tutorial_Actor
    {
        protected int message_id;
        protected bool down;
        /// <summary>
        /// Passed to ShowSideMessage along with the message id.
        /// </summary>
        protected int side_index;

        protected int step;

        protected float check_condition_end_time;

        public TA_SideMessage(int msg_id, int side)
        {
            this.message_id = msg_id;
            this.side_index = side;
        }

        public override void Start()
        {
            base.Start();

            this.step = 0;

            this.check_condition_end_time = UnityEngine.Time.time + 1.0f;

            BgManager.HideMainHud_Bottom();
        }

        /// <summary>
        /// True after the one-second timeout, during the Quest step, or once the main camera has
        /// finished moving.
        /// </summary>
        public bool CheckCondition()
        {
            if (UnityEngine.Time.time >= this.check_condition_end_time)
                return true;

            if (BgManager.instance.GetStep() == BgManager.Step.Quest)
                return true;

            return BgManager.instance.main_camera.IsUpdateTransformEnded();
        }

        public override void Update()
        {
            base.Update();

            switch (this.step)
            {
            case 0: // 조건 확인.
            {
                if (this.CheckCondition())
                {
                    this.step = 1;
                    ShowSideMessage(this.message_id, this.side_index);
                }
            } break;
            case 1: // 터치 기다리기.
            {
                TelteLor.TouchData st = TelteLor.InputModule.SingleTouchDown();
                if (st != null)
                {
                    this.down = true;
                    SoundEffectModule.Play(UI_Tutorial.instance.a_touch, 0.0f);
                }

                // A release ends the actor only if a press was recorded during step 1.
                st = TelteLor.InputModule.SingleTouchUp();
                if (st != null && this.down)
                {
                    this.down = false;
                    this.EndActor();
                }
            } break;
            }
        }

        public override void End(bool last_actor)
        {
            base.End(last_actor);

            // Undoes the side message and the HUD hiding done in Start.
            HideSideMessage();
            BgManager.ShowMainHud_Bottom();
        }
    }
}
