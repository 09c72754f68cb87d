/*
 * Tutorial actor that leaves any active quest, waits briefly for the camera, then points the tip
 * guide at the character model. It ends as soon as the inventory popup is open.
 */
using TelteLor.Audio;

namespace GarriNex.MainUI
{
    public class TA_OpenInventory : UI_Tutorial_Actor
    {
        private int msg_id;

        private int step;

        protected float check_condition_end_time;

        public TA_OpenInventory(int id)
        {
            this.msg_id = id;
        }

        public override void Start()
        {
            base.Start();
            // Ends a running quest and puts the character into its stand state before the guide
            // appears.
            if( BgManager.instance.GetStep() == BgManager.Step.Quest)
            {
                BgManager.instance.End_Quest();
                MainControl.instance.GetCharModel().Start_Stand();
            }

            this.step = 0;

            this.check_condition_end_time = UnityEngine.Time.time + 1.0f;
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
            switch (this.step)
            {
            case 0: // 조건 대기.
            {
                if (this.CheckCondition())
                {
                    this.step = 1;
                    this.ShowTipGuide(this.msg_id, MainControl.instance.GetCharModel().col);
                }
            } break;
            case 1: // 인벤토리 터치시 종료.
            {
                // Ends as soon as the inventory popup is open, however it was opened.
                if (IsPopupPanel_Opened(UI_Inventory.instance))
                {
                    this.EndActor();
                }
            } break;
            }
        }
    }
}
