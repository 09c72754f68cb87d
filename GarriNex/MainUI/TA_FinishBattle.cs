/*
 * Guides the player out of a finished battle back to the main screen. Start turns input collision
 * on and clears its filters. Update then waits for the battle result popup, turns collision off,
 * points at the town button once it is active in the hierarchy, hides the guide when EnterToMain
 * appears, and ends once EnterToMain is gone and MainControl reports the Main step.
 */
using UnityEngine;

using GarriNex.Field;

using GarriNex.SandBox;

using GarriNex.MainUI;
using GarriNex.Popup;

using TelteLor;


namespace GarriNex.MainUI
{
    public class TA_FinishBattle : UI_Tutorial_Actor
    {
        int msg_id;
        int step;
        public TA_FinishBattle(int id)
        {
            msg_id = id;
        }

        public override void Start()
        {
            base.Start();

            InputModule.enable_collision = true;
            InputModule.col_filters = null;

            step = 0;        
        }
        
        public override void Update()
        {
            base.Update();

            if( step == 0 )
            {
                if (IsPopupPanel_Opened(GarriNex.Field.UI_BattleResult.instance))        // 결과 창이 켜쪀을때
                {
                    step = 1;

                    // 뒤로가기 감지 방지
                    InputModule.enable_collision = false;
                }
            }
            else if( step == 1 )
            {
                // activeInHierarchy is used, so the button counts only when it and all its parents
                // are active.
                if(UI_BattleResult.instance.result_normal.btn_town.gameObject.activeInHierarchy)
                {
                    step = 2;
                    ShowTipGuide(msg_id, UI_BattleResult.instance.result_normal.btn_town.col);
                }
            }
            else if( step == 2 )
            {
                if(EnterToMain.instance != null)
                {
                    step = 3;
                    HideTipGuide();
                }
            }
            else if (step == 3)
            {
                // All three conditions must hold at once: the transition object gone, the main
                // controller present, and its step at Main.
                if( EnterToMain.instance == null && 
                    MainControl.instance != null &&
                    MainControl.instance.GetStep() == MainControl.Step.Main )
                {
                    EndActor();
                }
            }

            

        }
    }
}
