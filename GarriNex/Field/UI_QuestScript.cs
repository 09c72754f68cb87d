/*
 * Plays a quest's dialogue as a series of messages, one sub-script line at a time.
 * ProcessQuestScript is a coroutine that raises the input layer and then loops: MoveNextMessage
 * advances the two indices, SetCamera aims the field camera at the speaker's rig, and SetMessage
 * fills in the name and text. The panel then fades in, waits for a touch that Update records, and
 * fades out. When the messages run out, it ends the quest script in FieldControl, releases the
 * camera and lowers the input layer.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;

using GarriNex.SandBox;

namespace GarriNex.Field
{
    /// <summary>
    /// Quest 스크립트 UI
    /// </summary>
    public class UI_QuestScript : PopupPanel
    {
        // ========================================
        public static UI_QuestScript instance;

        public TextLabel            txt_name;
        public TextLabel            txt_desc;

        // ========================================
        QuestMainData               qmd;
        /// <summary>
        /// Index into the quest's script records; it is -1 before the first MoveNextMessage call.
        /// </summary>
        int                         cur_script_index;
        int                         cur_sub_index;

        RefQuestScript.RefQuestScript_Record      cur_quest_script;
        /// <summary>
        /// Text lines of the current record for the player character's class, paged through by
        /// cur_sub_index.
        /// </summary>
        string[]                    sub_scripts;

        FieldMonster                speech_monster;

        /// <summary>
        /// Set by Update on a touch release; ProcessQuestScript clears it and then polls it to wait
        /// for the player.
        /// </summary>
        bool                        key_down;

        // ========================================
        //
        public virtual void InitSingleton()
        {
            instance = this;
            gameObject.SetActive( false );
        }

        public virtual void OnDestroy()
        {
            instance = null;
        }


        // ========================================
        public override void Update()
        {
            base.Update();

            var touch = InputModule.SingleTouchUp();
            // The !key_down guard plays the touch sound only for the first release after each
            // reset.
            if( touch != null && !key_down )
            {
                TelteLor.Audio.SoundEffectModule.PlayDefaultButtonTouch();
                key_down = true;
            }
        }

        void Show()
        {
            FadeIn();
        }

        void Hide()
        {
            FadeOut();
        }

        /// <summary>
        /// Advances to the next line and reports whether one exists. All sub-script lines are used
        /// up before it moves to the next record, whose lines are fetched for the PC's class.
        /// Example: records with 2 and 1 lines give (0,0), (0,1), (1,0), then false.
        /// </summary>
        bool MoveNextMessage()
        {
            // 시작
            if( cur_script_index == -1 )
            {
                cur_script_index = 0;
                cur_sub_index = 0;

                cur_quest_script = qmd._ref_quest_main._scripts[cur_script_index];
                sub_scripts = cur_quest_script._GetScript( FieldControl.instance.GetPC().char_data.Class );
            }
            // 다음 메시지로
            else
            {
                // 서브 스크립트 넘기기
                ++cur_sub_index;
                // 서브 스크립트 모두 넘겼음.
                if( cur_sub_index >= sub_scripts.Length )
                {
                    // 다음 메시지
                    ++cur_script_index;
                    // MinMax
                    if( cur_script_index >= qmd._ref_quest_main._scripts.Length )
                    {
                        return false;
                    }

                    // 다음 메시지 준비 다음 메시지의 서브 스크립트로.
                    cur_quest_script = qmd._ref_quest_main._scripts[cur_script_index];
                    cur_sub_index = 0;

                    sub_scripts = cur_quest_script._GetScript( FieldControl.instance.GetPC().char_data.Class );
                }
            }

            return true;
        }

        /// <summary>
        /// Type 1 records follow the player character's rig and any other type follows
        /// speech_monster's rig. Both need child transforms named Camera01 and Camera01.Target;
        /// otherwise an error is logged and no follow is started.
        /// </summary>
        void SetCamera()
        {
            // 플레이어면 PC 기준
            if( cur_quest_script.type == 1 )
            {
                RigManager          rm = FieldControl.instance.GetPC().GetComponent<RigManager>();
                Transform           camera01    = rm.FindChild( "Camera01" );
                Transform           target01    = rm.FindChild( "Camera01.Target" );
                if(camera01 != null && target01 != null)
                {
                    FieldCamera.instance.Start_FollowTarget( camera01, target01 );
                }
                else
                {
                    Debug.LogError( "1" );
                }
            }
            // 몬스터면 몬스터 기준.
            else
            {
                RigManager          rm = speech_monster.GetComponent<RigManager>();
                Transform           camera01    = rm.FindChild( "Camera01" );
                Transform           target01    = rm.FindChild( "Camera01.Target" );
                if(camera01 != null && target01 != null)
                {
                    FieldCamera.instance.Start_FollowTarget( camera01, target01 );
                }
                else
                {
                    Debug.LogError( "1" );
                }
            }
        }

        /// <summary>
        /// The speaker name uses the same type rule as SetCamera.
        /// </summary>
        void SetMessage()
        {
            // speaker
            if( cur_quest_script.type == 1 )
            {
                txt_name.SetText( FieldControl.instance.GetPC().char_data.Name );
            }
            else
            {
                txt_name.SetText( speech_monster.GetBattleMonsterInfo().GetName() );
            }

            // body
            txt_desc.SetText( sub_scripts[cur_sub_index] );
        }

        public IEnumerator ProcessQuestScript( QuestMainData qm, FieldMonster sm )
        {
            qmd = qm;
            speech_monster = sm;

            InputModule.LayerUp();
            BaseControl.SetInputLayer( transform, InputModule.layer );

            // Both indices start at -1 so that the first MoveNextMessage takes its start branch.
            cur_script_index = -1;
            cur_sub_index = -1;
            key_down = false;

            while( true )
            {
                // 초기화. 초기화 실패면 종료.
                if( !MoveNextMessage() )
                {
                    break;
                }

                // 카메라 위치 조정
                SetCamera();
                // Waits half a second after the camera change before the text appears.
                yield return new WaitForSeconds( 0.5f );

                // 메시지 표시
                SetMessage();
                gameObject.SetActive( true );

                FadeIn();

                // Polls every 0.1 s until the inherited fade finishes.
                while( fading )
                {
                    yield return new WaitForSeconds( 0.1f );
                }

                // 터치 대기
                key_down = false;
                // key_down is cleared only after the fade-in, so touches made while fading are
                // ignored and each message needs a new touch.
                while( !key_down )
                {
                    yield return new WaitForSeconds( 0.1f );
                }

                FadeOut();

                while( fading )
                {
                    yield return new WaitForSeconds( 0.1f );
                }

                gameObject.SetActive( false );
            }

            // 종료 처리
            FieldControl.instance.End_QuestScript();
            FieldCamera.instance.End_FollowTarget();

            // Balances the LayerUp at the start; this cleanup runs only after MoveNextMessage
            // returns false.
            InputModule.LayerDown();

            yield break;
        }
    }
}
