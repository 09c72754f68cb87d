/*
 * Tutorial actor for the friend window. It points at the friend shortcut, then at the window's
 * second tab, and waits for the character list response through OnMakeCharList. After that it
 * shows a swipe message and ends on the next touch. Start registers the callbacks on the friend
 * window and its slot detail, and End removes them.
 */
using TelteLor.Audio;

#pragma warning disable 219
#pragma warning disable 618

namespace GarriNex.MainUI
{
    public class TA_InviteFriend : UI_Tutorial_Actor
    {
        private int msg_1;
        private int msg_2;
        private int msg_3;

        private int step;

        private UI_FriendInfo_Item target_item;

        /// <summary>
        /// The first three ids become the shortcut message, the tab message and the closing swipe
        /// message.
        /// </summary>
        public TA_InviteFriend(int id1, int id2, int id3, int id4, int id5, int id6)
        {
            this.msg_1 = id1;
            this.msg_2 = id2;
            this.msg_3 = id3;
        }

        public override void Start()
        {
            base.Start();
            this.step = 0;

            this.ShowTipGuide(this.msg_1, UI_MenuShortCut.instance.btn_friend.col);

            // Both registrations are cleared again in End.
            UI_FriendInfo.instance.SetTutorialCallback(this);
            UI_FriendInfo.instance.slot_desc.SetTutorialCallback(this);
        }

        public override void Update()
        {
            base.Update();
            switch (this.step)
            {
            case 0: // 친구창 열림 대기.
            {
                // Once the friend window opens, the guide points at tab index 1 and the actor
                // waits in step 1.
                if (IsPopupPanel_Opened(UI_FriendInfo.instance))
                {
                    this.step = 1;
                    this.ShowTipGuide(this.msg_2, UI_FriendInfo.instance.tabs[1].col);
                }
            } break;
            // Stays here until OnMakeCharList moves step to 2.
            case 1: // 목록 요청후 대기. OnMakeCharList
            {
            } break;
            case 2: // 텍스트 클릭.
            {
                // Runs for one frame. It replaces the tip guide with the swipe message.
                this.HideTipGuide();
                this.ShowSwipeMessage(this.msg_3);
                this.step = 3;
            } break;
            case 3: // 입력 대기.
            {
                // Any touch press plays the touch sound and ends the actor.
                TelteLor.TouchData st = TelteLor.InputModule.SingleTouchDown();
                if (st != null)
                {
                    SoundEffectModule.Play(UI_Tutorial.instance.a_touch, 0.0f);
                    this.EndActor();
                }
            } break;
            }
        }

        /// 친구창 선택시 응답.
        public void OnMakeCharList(int tab_index, int s)
        {
            // Acts only while waiting in step 1 and only for tab 1. A status of 0 hides the guide
            // and keeps waiting. Any other status moves to the swipe message.
            if (this.step == 1)
            {
                if (tab_index == 1)
                {
                    if(s == 0)
                    {
                        this.HideTipGuide();
                    }
                    else
                    {
                        this.step = 2;
                    }
                }
            }
        }

        /// 친구 요청시 응답.
        public void OnRequestComplete(int s)
        {
        }

        public override void End(bool last_actor)
        {
            base.End(last_actor);

            UI_FriendInfo.instance.SetTutorialCallback(null);
            UI_FriendInfo.instance.slot_desc.SetTutorialCallback(null);
            // Called after both callbacks are cleared.
            UI_FriendInfo.instance.SetTutorialEnd();
        }
    }
}
