using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TelteLor.UI;

using GarriNex.SandBox;
using GarriNex.Effect;

namespace GarriNex.MainUI
{
    /// <summary>
    /// 퀘스트/업적 클리어시의 컴플리트 UI.
    /// </summary>
    public class UI_Achievement_Completed : PopupPanel
    {
        // ========================================
        public static UI_Achievement_Completed      instance;
                                                 
        public MeshSprite                           icon_achieve;           // 업적시 사용할 아이콘
        public MeshSprite                           icon_quest;             // 퀘스트시 사용할 아이콘

        public TextLabel                            txt_title;              // 업적/퀘스트 타이틀
        public TextLabel                            txt_name;               // 업적/퀘스트 명칭
        public TextLabel                            txt_level;              // (업적)레벨 표시

        public Transform                            root;                   // 업적/퀘스트 표시 루트.
        public Transform                            effect;                 // 업적 달성 이펙트
        public Transform                            effect_quest;           // 퀘스트 달성 이펙트

        public GarriNex.Effect.Effect_Sound          effect_sound;           // 업적 달성 사운드

        /// <summary>
        /// While true, Update neither advances the fade nor takes from the queue, and new banners
        /// show without their effect.
        /// </summary>
        bool                                        update_lock;            // 갱신 막기
        /// <summary>
        /// True from the time a banner is shown until its fade-out ends. Show calls made during
        /// that time are queued instead of displayed.
        /// </summary>
        bool                                        processing;             // 처리중.
        List<UserAchievementData>                   list_user_achive = new List<UserAchievementData>();    // 기다리고 있는 유저 달성 업적
        List<QuestMainData>                         list_user_quest = new List<QuestMainData>();           // 기다리고 있는 유저 달성 퀘스트

        // ========================================
        /// <summary>
        /// 글로벌 변수인 instance에 this, 비활성화
        /// </summary>
        void InitSingleton()
        {
            instance = this;
            gameObject.SetActive( false );
        }

        /// <summary>
        /// 퀘스트 크리어 UI Show
        /// </summary>
        /// <param name="q_data">보이고 싶은 퀘스트 메인데이터</param>
        public void Show( QuestMainData q_data )
        {
            gameObject.SetActive( true );

            // 처리중이면 보류시킨다. root, effect를 비활성화
            if( processing )
            {
                // A quest arriving while a banner is busy is queued. The root is hidden so the
                // banner currently showing looks empty until its fade-out.
                list_user_quest.Add( q_data );
                root.gameObject.SetActive( false );
                effect.gameObject.SetActive( false );

                return;
            }

            // 업적은 false, 퀘스트는 true
            icon_achieve.gameObject.SetActive( false );
            icon_quest.gameObject.SetActive( true );

            txt_title.SetText( MultiLangTable.GetString( "QUEST_NOTI_TITLE" ) );
            
            root.gameObject.SetActive( true );
            effect_quest.gameObject.SetActive( false );
            if( !update_lock )
            {
                effect_quest.gameObject.SetActive( true );
            }
            else
            {
                effect_quest.gameObject.SetActive( false );
            }

            effect_sound.FireNow();

            txt_level.SetText( string.Empty );
            txt_name.SetText( q_data.GetName() );

            processing = true;
            FadeIn();
        }

        /// <summary>
        /// 업적달성 UI Show
        /// </summary>
        /// <param name="a_data">보여줄 업적 데이터</param>
        public void Show( UserAchievementData a_data )
        {
            gameObject.SetActive( true );

            // 처리중인 UI_Achievement_Completed오브젝트가 있을 시 기다려준다.
            if( processing )
            {                
                list_user_achive.Add( a_data );

                root.gameObject.SetActive( false );
                effect.gameObject.SetActive( false );
                effect_quest.gameObject.SetActive( false );

                return;
            }

            // 업적은 true, 퀘스트는 false
            icon_achieve.gameObject.SetActive( true );
            icon_quest.gameObject.SetActive( false );

            txt_title.SetText( MultiLangTable.GetString( "ACHIEVEMENT_NOTI_TITLE" ) );

            root.gameObject.SetActive( true );
            effect_quest.gameObject.SetActive( false );

            if( !update_lock )
            {
                effect.gameObject.SetActive( true );
            }
            else
            {
                effect.gameObject.SetActive( false );
            }

            effect_sound.FireNow();

            txt_level.SetText( string.Format( "Lv.{0}", a_data.sequence ) );
            txt_name.SetText( a_data.GetName() );

            processing = true;
            FadeIn();
        }

        /// <summary>
        /// 페이드 끝 처리
        /// </summary>
        /// <param name="is_fade_out">페이드아웃 True, 인 False</param>
        /// <returns></returns>
        IEnumerator OnFadeEnd( bool is_fade_out )
        {
            // 페이드 아웃을 끝냈을 때.
            if( is_fade_out )
            {
                // effect, effect_quest 비활성화
                effect.gameObject.SetActive( false );
                effect_quest.gameObject.SetActive( false );
                update_lock = false;
                processing = false;


                // 대기중인 업적이나 퀘스트가 있으면 페이드인.
                if( list_user_achive.Count > 0 || list_user_quest.Count > 0 )
                {
                    // The root is hidden before fading back in; Update fills it and shows it again
                    // on the next unlocked frame.
                    root.gameObject.SetActive( false );

                    FadeIn();
                }
                // 대기중인 업적이나 퀘스트가 없으면 비활성화 시킨다.
                else
                {
                    gameObject.SetActive( false );
                    processing = false;
                }
            }
            // 페이드 인을 끝냈을 때.
            else
            {
                // 대기중인 업적이나 퀘스트가 있으면 1초대기.
                if( list_user_achive.Count > 0 || list_user_quest.Count > 0 )
                {
                    yield return new WaitForSeconds( 1.0f );
                }
                // 대기중인 업적이나 퀘스트가 없으면 2.5초대기.
                else
                {
                    yield return new WaitForSeconds( 2.5f );
                }

                // 페이드 아웃.
                FadeOut();
            }
        }

        public override void Update()
        {
            if( update_lock )
            {
                return;
            }

            base.Update();

            // update_lock이 아니며 processing이 아닌 경우에만 진행
            if( !update_lock && !processing )
            {
                // 대기중인 업적이 있으면 업적 아이콘 true, 퀘스트 false
                if( list_user_achive.Count > 0 )
                {
                    icon_achieve.gameObject.SetActive( true );
                    icon_quest.gameObject.SetActive( false );
                    txt_title.SetText( MultiLangTable.GetString( "ACHIEVEMENT_NOTI_TITLE" ) );
                    txt_level.SetText( string.Format( "Lv.{0}", list_user_achive[0].sequence ) );
                    txt_name.SetText( list_user_achive[0].GetName() );

                    GA_GarriNexEvent.WriteEvent_CompleteContent( 2, list_user_achive[0].GetName() );

                    root.gameObject.SetActive( true );
                    effect_quest.gameObject.SetActive( false );
                    effect.gameObject.SetActive( true );

                    effect_sound.FireNow();

                    list_user_achive.RemoveAt( 0 );
                    processing = true;
                }
                // 대기중인 업적이 없는 경우 퀘스트 검사. 업적 false, 퀘스트 true
                else if( list_user_quest.Count > 0 )
                {
                    icon_achieve.gameObject.SetActive( false );
                    icon_quest.gameObject.SetActive( true );
                    txt_title.SetText( MultiLangTable.GetString( "QUEST_NOTI_TITLE" ) );
                    txt_level.SetText( string.Empty );
                    txt_name.SetText( list_user_quest[0].GetName() );

                    root.gameObject.SetActive( true );
                    effect.gameObject.SetActive( false );
                    effect_quest.gameObject.SetActive( true );

                    effect_sound.FireNow();

                    list_user_quest.RemoveAt( 0 );
                    processing = true;
                }
            }
        }

        public void SetUpdateLock( bool b )
        {
            update_lock = b;

            // Unlocking while the banner is showing turns the achievement effect back on, even
            // when the current banner is a quest.
            if( !update_lock && is_fade_out == false )
            {
                effect.gameObject.SetActive( true );
            }
        }
    }
}
