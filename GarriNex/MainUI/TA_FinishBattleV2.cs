/*
 * Guides the player through the end of a battle in one of two ways chosen by StepType. return_town
 * leads from the result popup to the town button and on to the main screen. play_next either sends
 * the player from the world map into the given stage, or from the result popup through the
 * next-stage button. In both cases it ends when the skill selection popup opens. Start enables
 * input collision, clears its filters and binds the matching update method to updator, which
 * Update calls after the base update. Each path keeps its own numbering of step.
 */
using UnityEngine;
using System.Collections.Generic;

using GarriNex.Field;

using GarriNex.SandBox;

using GarriNex.MainUI;
using GarriNex.Popup;

using TelteLor;

namespace GarriNex.MainUI
{
    public class TA_FinishBattleV2 : UI_Tutorial_Actor
    {
        public enum StepType
        {
            return_town,
            play_next
        }

        StepType step_type;
        int msg_id;
        /// <summary>
        /// Season, floor and stage of the map just played; RefMap.GetMap turns them into a record
        /// whose ref_id finds the stage item and the matching tutorial record.
        /// </summary>
        int ply_season, ply_floor, ply_stage;                     // /play_next 에만 사용됨

        /// <summary>
        /// play_next uses 0 to 4 when no field is loaded and 10 to 15 after a battle; return_town
        /// uses 0 to 4.
        /// </summary>
        int step;
        delegate void update_delegate();
        update_delegate updator;

        // return_town 
        public TA_FinishBattleV2(StepType tp, int id)
        {
            step_type = tp;
            msg_id = id;
        }

        // play_next 전용
        public TA_FinishBattleV2(StepType tp, int id, int season, int floor, int stage)
        {
            step_type = tp;
            msg_id = id;
            ply_season = season;
            ply_floor = floor;
            ply_stage = stage;
        }

        public override void Start()
        {
            base.Start();

            InputModule.enable_collision = true;
            InputModule.col_filters = null;

            
            switch( step_type )
            {
                case StepType.return_town:
                    {

                        // 혹시 모를 전투를 하지 않고 return_town 하는 상황 체크
                        if(FieldControl.instance == null)
                        {                            
                            // Which challenge popup is closed depends on whether the
                            // new_challenge_mode patch is applied.
                            if (VersionConfig.IsPatchApplied("new_challenge_mode"))
                            {
                                if (IsPopupPanel_Opened(UI_NewChallenge.instance))
                                {
                                    UI_NewChallenge.instance.OnBtnClose(null);
                                }
                            }
                            else
                            {
                                if (IsPopupPanel_Opened(UI_Challenge.instance))
                                {
                                    UI_Challenge.instance.OnBtnClose(null);
                                }                                
                            }

                            if( IsPopupPanel_Opened(UI_Stage_Normal.instance))
                            {
                                UI_Stage_Normal.instance.OnBtnClose(null);
                            }

                            EndActor();
                            return;
                        }

                        // updator is bound only here and in the play_next case; the early return
                        // above ends the actor before it is set.
                        updator = new update_delegate(return_town_update);

                    }
                    break;

                case StepType.play_next:
                    {
                        updator = new update_delegate(play_next_update);

                    }
                    break;
            }
            
        }

        public override void Update()
        {

            base.Update();
            updator();

        }

        public void play_next_update()
        {
            switch(step)
            {
                case 0:
                    {
                        // Decides the branch once: without a FieldControl the player is on the
                        // world side, so the guide starts at the move-to-world button; otherwise
                        // it jumps to 10 and waits for the battle result.
                        if(FieldControl.instance == null)
                        {
                            // 월드로 이동
                            ShowTipGuide(UI_MoveToWorld.instance.btn.col);
                            step++;
                        }
                        else
                        {
                            step  = 10; // 전투 끝나고 관련 처리 
                        }
                    }
                    break;
                case 1:
                    {
                        if( IsPopupPanel_Opened(UI_Stage_Normal.instance))
                        {
                            // Points at the stage item whose ref_id matches the map just played.
                            RefMap.RefMap_Record map_data = RefMap.GetInstance().GetMap(ply_season, ply_floor, ply_stage);
                            // 방금 깨서 선택된 상태까지 예상
                            UI_Stage_Normal_ItemBase first_selected_stage = UI_Stage_Normal.instance.FindStageItem(map_data.ref_id);
                            ShowTipGuide(first_selected_stage.col);                            
                            step++;
                        }
                    }
                    break;
                case 2:
                    {
                        if( IsPopupPanel_Opened(UI_Stage_Deck_Select.instance))
                        {
                            ShowTipGuide(UI_Stage_Deck_Select.instance.btn_enter.btn.col);
                            step++;
                        }
                    }
                    break;
                case 3:
                    {
                        // EnterToField appearing means the deck was confirmed and the field is
                        // loading, so the guide is hidden while waiting for skill selection.
                        if( EnterToField.instance != null)
                        {
                            HideTipGuide();
                            step++;
                        }
                    }
                    break;
                case 4:
                    {
                        if( UI_SelectSkill.instance != null && 
                            IsPopupPanel_Opened(UI_SelectSkill.instance))
                        {
                            EndActor();
                        }
                    }
                    break;

                case 10:
                    {
                        if (IsPopupPanel_Opened(GarriNex.Field.UI_BattleResult.instance))        // 결과 창이 켜쪀을때
                        {
                            step++;

                            // 뒤로가기 감지 방지
                            InputModule.enable_collision = false;
                        }
                    }
                    break;
                case 11:
                    {
                        // A new-feature popup comes first; after its OK button is pointed at, step
                        // 12 points at the next-stage button.
                        if(IsPopupPanel_Opened(UI_Popup_NewSpecialFuncion.instance))
                        {
                            // Steps 11 and 12 both check btn_town's visibility but point the guide
                            // at btn_next_stage.
                            ShowTipGuide(UI_Popup_NewSpecialFuncion.instance.btn_ok.col);
                            step++;
                        }
                        else if(UI_BattleResult.instance.result_normal.btn_town.gameObject.activeInHierarchy)
                        {
                            // Set before the lookup so that both ways out of this block, with the
                            // tutorial's own message or with msg_id, wait at step 13 for the deck
                            // select popup.
                            step = 13;

                            RefMap.RefMap_Record cur_play_map_data = RefMap.GetInstance().GetMap(ply_season, ply_floor, ply_stage);

                            RefTutorial.RefTutorial_Record target_tutorial_data = null;

                            // Takes the first record in the table's iteration order with
                            // condition_type 2 for this map; the inner break leaves only the
                            // foreach.
                            foreach (KeyValuePair<string, RefTutorial.RefTutorial_Record> kv in RefTutorial.GetInstance()._table_data)
                            {
                                if (kv.Value.condition_type == 2 && kv.Value.map_ref_id == cur_play_map_data.ref_id)
                                {
                                    target_tutorial_data = kv.Value;
                                    break;
                                }
                            }

                            if(target_tutorial_data != null)
                            {
                                // When the record has no contents icon, meaning "none" or empty,
                                // its string_func_id replaces msg_id, and this break leaves the
                                // whole switch, so the msg_id guide below is skipped. A record
                                // with an icon falls through to msg_id.
                                if(target_tutorial_data.contents_icon == "none" || string.IsNullOrEmpty(target_tutorial_data.contents_icon))
                                {
                                    ShowTipGuide(target_tutorial_data.string_func_id, UI_BattleResult.instance.result_normal.btn_next_stage.col);
                                    break;
                                }
                            }

                            ShowTipGuide(msg_id, UI_BattleResult.instance.result_normal.btn_next_stage.col);
                        }
                    }
                    break;

                case 12:
                    if (UI_BattleResult.instance.result_normal.btn_town.gameObject.activeInHierarchy)
                    {
                        step++;
                        ShowTipGuide(msg_id, UI_BattleResult.instance.result_normal.btn_next_stage.col);
                    }
                    break;

                case 13:
                    if (IsPopupPanel_Opened(UI_Stage_Deck_Select.instance))
                    {
                        ShowTipGuide(UI_Stage_Deck_Select.instance.btn_enter.btn.col);
                        step++;
                    }
                    break;
                case 14:
                    if (EnterToField.instance != null)
                    {
                        step++;
                        HideTipGuide();
                    }
                    break;
                case 15:
                    {
                        if (UI_SelectSkill.instance != null &&
                            IsPopupPanel_Opened(UI_SelectSkill.instance))
                        {
                            EndActor();
                        }
                    }
                    break;

                // Any step outside the listed cases, for example 5 or 16, ends the actor.
                default:
                    EndActor();
                    break;
            }
        }
        public void return_town_update()
        {
            switch (step)
            {
                case 0:
                    {
                        if (FieldControl.instance == null)
                        {
                            EndActor();
                            return;
                        }

                        if (IsPopupPanel_Opened(GarriNex.Field.UI_BattleResult.instance))        // 결과 창이 켜쪀을때
                        {
                            step++;
                        }                        
                    }
                    break;
                case 1:
                    {
                        if(IsPopupPanel_Opened(UI_Popup_NewSpecialFuncion.instance))
                        {
                            // The new-feature popup re-enables collision and clears filters that
                            // step 10 had turned off, so the popup can be used; no guide is shown
                            // until step 2 sees the town button.
                            InputModule.col_filters = null;
                            InputModule.enable_collision = true;
                            step++;
                        }
                        else if (UI_BattleResult.instance.result_normal.btn_town.gameObject.activeInHierarchy)
                        {
                            step = 3;

                            // The record is found by the contents of the tutorial event now
                            // running, not by map as in play_next; the same icon rule picks
                            // string_func_id or msg_id.
                            RefTutorial.RefTutorial_Record target_tutorial_data = RefTutorial.GetInstance().GetTutorialDataByContents(UI_Tutorial.instance.Runing_Event);
                            if (target_tutorial_data != null)
                            {
                                if (target_tutorial_data.contents_icon == "none" || string.IsNullOrEmpty(target_tutorial_data.contents_icon))
                                {
                                    ShowTipGuide(target_tutorial_data.string_func_id, UI_BattleResult.instance.result_normal.btn_town.col);
                                    break;
                                }
                            }
                            
                            ShowTipGuide(msg_id, UI_BattleResult.instance.result_normal.btn_town.col);
                        }
                    }
                    break;

                case 2:
                    if (UI_BattleResult.instance.result_normal.btn_town.gameObject.activeInHierarchy)
                    {
                        step++;
                        ShowTipGuide(msg_id, UI_BattleResult.instance.result_normal.btn_town.col);
                    }
                    break;

                case 3:
                    if (EnterToMain.instance != null)
                    {
                        step = 4;
                        HideTipGuide();
                    }
                    break;
                // Has no default case, so a step value not listed here leaves this method doing
                // nothing on each frame.
                case 4:
                    {
                        if (EnterToMain.instance == null &&
                            MainControl.instance != null &&
                            MainControl.instance.GetStep() == MainControl.Step.Main)
                        {
                            EndActor();
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// The last_battle argument is ignored; the base End always receives true.
        /// </summary>
        public override void End(bool last_battle)
        {
            base.End(true);
        }        
    }
}
