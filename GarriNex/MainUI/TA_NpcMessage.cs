/*
 * Shows an NPC dialogue of message_cnt consecutive string ids starting at message_id, advancing
 * one message per tap. It waits briefly for the camera before the first message. With a count of 0
 * it ends at once and leaves the HUD and NPC untouched.
 */
using TelteLor.Audio;

namespace GarriNex.MainUI
{
    public class TA_NpcMessage : UI_Tutorial_Actor
    {
        protected int message_id;
        protected int message_cnt;

        protected int cur_msg;

        // for effect sound system.
        protected bool down;

        protected string npc_name;

        protected int step;

        /// <summary>
        /// Absolute game time when the camera wait gives up, set to one second after Start.
        /// </summary>
        protected float check_condition_end_time;

        /// 효과음만.
        public TA_NpcMessage() { }

        /// Tutorial_Npc 메세지.
        public TA_NpcMessage(int msg_id, int cnt) 
        {
            this.message_id = msg_id;
            this.message_cnt = cnt;
        }

        public TA_NpcMessage(int msg_id, string npcname, int cnt)
        {
            this.message_id = msg_id;
            this.message_cnt = cnt;
            this.npc_name = npcname;
        }

        public override void Start()
        {
            base.Start();

            // 효과음만.
            if (this.message_cnt == 0)
            {
                // End checks message_cnt too, so this early exit skips the hide calls there.
                this.EndActor();
                return;
            }

            this.step = 0;
            this.cur_msg = this.message_id;

            this.check_condition_end_time = UnityEngine.Time.time + 1.0f;


            BgManager.HideMainHud_Bottom();
        }

        /// <summary>
        /// True once the one-second timeout passes, while the background is in its Quest step, or
        /// once the main camera has finished moving, whichever comes first.
        /// </summary>
        public bool CheckCondition()
        {
            if (UnityEngine.Time.time >= this.check_condition_end_time)
                return true;

            if( BgManager.instance.GetStep() == BgManager.Step.Quest)
                return true;

            return BgManager.instance.main_camera.IsUpdateTransformEnded();
        }

        /// 여러 메세지 가능.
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

                    ShowNpcMessage(this.cur_msg);
                    ShowNpc(this.npc_name);
                }
            } break;
            case 1: // 터치 기다리기.
            {
                // The sound plays on press, but the message only changes on the matching release.
                TelteLor.TouchData st = TelteLor.InputModule.SingleTouchDown();
                if (st != null)
                {
                    this.down = true;
                    SoundEffectModule.Play(UI_Tutorial.instance.a_touch, 0.0f);
                }

                st = TelteLor.InputModule.SingleTouchUp();
                if( st != null && this.down )
                {
                    this.down = false;
                    if (!this.NextMessage())
                    {
                        this.EndActor();
                    }
                }
            } break;
            }
        }

        private bool NextMessage()
        {
            this.cur_msg++;
            // For example, message_id 100 with count 3 shows 100, 101 and 102. The third tap makes
            // cur_msg 103, which returns false and ends the actor.
            if (this.cur_msg >= this.message_id + this.message_cnt)
                return false;
            ShowNpcMessage(this.cur_msg);

            return true;
        }

        public override void End(bool last_actor)
        {
            base.End(last_actor);

            // 효과음만.
            if (this.message_cnt == 0)
                return ;

            HideNpcMessage();
            HideNpc();

            BgManager.ShowMainHud_Bottom();
        }
    }

}
