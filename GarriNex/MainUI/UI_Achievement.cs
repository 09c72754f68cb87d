/*
 * Scrollable achievement list built on ScrollBoardControl and opened as a popup. Each Update calls
 * Refresh, which rebuilds the pooled items only when the UserAchievement revision changes. Touch
 * handlers highlight the item under the finger. Selecting or re-clicking a completed achievement
 * starts Result_ClaimPrize, which requests the reward and logs it; for one reward type it also
 * hands the new guardian to the guardian box and moves to the summon screen. SendReq and
 * selected_claim_prize_achievement_data are set together when a claim starts and cleared on both
 * exits of that coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;

using GarriNex.SandBox;
using TelteLor.MiniJSON;

namespace GarriNex.MainUI
{
    /// <summary>
    /// 업적 UI. ScrollBoardControl을 상속해 만들었다
    /// Achievement의 Instance인 UserAchievement를 참조해 업적을 가져온다.
    /// </summary>
    [RequireComponent( typeof( PopupPanel ) )]
    public class UI_Achievement : ScrollBoardControl
    {
        // ========================================
        public static UI_Achievement        instance;

        public ButtonControl                btn_close;
        public UI_Achievement_Item          item_source;

        // ========================================
        PopupPanel                          popup_panel;
        /// <summary>
        /// Item currently shown as pressed; it is released by the next touch down or touch up.
        /// </summary>
        UI_Achievement_Item                 down_item;

        /// <summary>
        /// Last revision the list was built from; -1 makes the first Refresh rebuild unless the
        /// revision is also -1.
        /// </summary>
        int                                 revision_id = -1;
        
        /// <summary>
        /// Achievement whose reward is being claimed; it is read by Result_ClaimPrize and cleared
        /// on every exit from it.
        /// </summary>
        UserAchievementData                 selected_claim_prize_achievement_data;
        /// <summary>
        /// True from the start of a claim until Result_ClaimPrize finishes. While it is set, every
        /// touch and selection handler returns early, so only one request runs at a time.
        /// </summary>
        bool                                SendReq = false;

        // ========================================
        /// <summary>
        /// instance 정보, 종료 버튼 연결
        /// </summary>
        void InitSingleton()
        {
            instance = this;

            gameObject.SetActive( false );
            popup_panel = GetComponent<PopupPanel>();

            // The handler is named by a string, so renaming OnBtnClose breaks the close button.
            btn_close.SetCallback( gameObject, "OnBtnClose" );
        }

        /// <summary>
        /// 갱신
        /// </summary>
        public override void Update()
        {
            base.Update();

            // Runs every frame but returns at once while the revision is unchanged.
            Refresh();
        }

        /// <summary>
        /// 업적 UI 오픈.
        /// 갱신 후 활성 및 페이드인
        /// 입력 설정.
        /// </summary>
        public void Show()
        {
            // Rebuilds before the panel appears so the list is current on the first frame.
            Refresh();

            InputModule.LayerUp();
            // Binds this panel's controls to the newly raised input layer; the LayerDown in Hide
            // undoes the raise.
            BaseControl.SetInputLayer( transform, InputModule.layer );

            gameObject.SetActive( true );
            popup_panel.FadeIn();
        }

        /// <summary>
        /// 업적 UI 종료.
        /// 페이드아웃 후 비활성
        /// 입력 설정.
        /// </summary>
        public void Hide()
        {
            // Input is released at once, while deactivation waits for the fade-out to end in
            // OnFadeEnd.
            InputModule.LayerDown();

            popup_panel.FadeOut();
        }

        /// <summary>
        /// 페이드 끝.
        /// </summary>
        /// <param name="is_fade_out"></param>
        void OnFadeEnd( bool is_fade_out )
        {
            if( is_fade_out )
            {
                gameObject.SetActive( false );
            }
        }
        
        /// <summary>
        /// 아이템 제거
        /// </summary>
        /// <param name="item">제거하고자 하는 아이템</param>
        public override void DeleteItem( ScrollBoardItem item )
        {
            // Items go back to the pool that MakeItem spawns them from rather than being
            // destroyed.
            Pool.Despawn( item.transform );
        }

        /// <summary>
        /// 터치 체크
        /// </summary>
        protected override void OnTouchDown()
        {
            // Early exits: a claim in flight, no list yet, a touch outside the clipper, or no
            // col_start.
            if( SendReq )
            {
                return;
            }

            if( items == null )
            {
                return;
            }

            if( !clipper.IsTouchInside( first_touch ) )
            {
                return;
            }

            if( col_start == null )
            {
                return;
            }

            // 제거
            if( down_item != null )
            {
                // Any earlier press is released before a new one is looked up, so at most one item
                // is pressed.
                down_item.OnUp();
                down_item = null;
            }

            // Raycast.
            Collider col = InputModule.HitCollider( first_touch.pos );
            if( col == null )
            {
                return;
            }

            // 레이캐스팅된 콜라이더와 같은 업적 객체 탐색
            foreach( UI_Achievement_Item item in items )
            {
                // Compares the hit collider with each item's collider; the first match becomes the
                // pressed item.
                if( item.col == col )
                {
                    down_item = item;
                    down_item.OnDown();
                    break;
                }
            }
        }

        /// <summary>
        /// 터치 종료 처리
        /// </summary>
        protected override void OnTouchUp()
        {
            if( SendReq )
            {
                return;
            }

            if( down_item != null )
            {
                down_item.OnUp();
                down_item = null;
            }
        }

        protected override void OnSelChanged( ScrollBoardItem new_item )
        {
            if( SendReq )
            {
                return;
            }

            // The base class updates the selection first; a claim is only tried for completed
            // achievements.
            base.OnSelChanged( new_item );
            
            UI_Achievement_Item item = new_item as UI_Achievement_Item;         // 새로 선택된 목표 업적 아이템

            // 업적 달성 여부로 선택
            if( item.GetData().IsCompleted() )
            {
                SendReq = true;
                selected_claim_prize_achievement_data = item.GetData();

                StartCoroutine( "Result_ClaimPrize" );
                // Releases the press highlight here, because OnTouchUp returns early while SendReq
                // is set.
                item.OnUp();
            }
        }

        /// <summary>
        /// Makes the same claim as OnSelChanged, for a click on the item that is already selected.
        /// </summary>
        protected override void OnSameSelClicked()
        {
            if( SendReq )
            {
                return;
            }

            UI_Achievement_Item item = selected_item as UI_Achievement_Item;    // 선택된 업적 아이템 의미

            // 업적 달성 여부로 선택
            if( item.GetData().IsCompleted() )
            {
                SendReq = true;
                selected_claim_prize_achievement_data = item.GetData();

                StartCoroutine( "Result_ClaimPrize" );
            }
        }

        /// <summary>
        /// 업적에 설정된 보상 가져오기.
        /// </summary>
        /// <returns></returns>
        IEnumerator Result_ClaimPrize()
        {
            // 보상 받는동안 잠깜.
            InputModule.LayerUp();

            // The input layer was just raised so the list ignores touches during the request; the
            // reference record is read before the request is sent.
            RefAchievement.RefAchievement_Record ra_r = selected_claim_prize_achievement_data.GetRefData();       // 업적 레퍼런스 레코드

            // RewardUserAchievementReq fills this dictionary with the response while the coroutine
            // waits on it.
            JsonDic result = new JsonDic();         // 타입 안정성 때문에 사전에 담기

            // 보상 요청
            yield return GarriNexSandBox.instance.RewardUserAchievementReq(
                (int)selected_claim_prize_achievement_data.achievement_ref_id, result );

            // ok가 뜬 경우 (col1 = "ok", col2 = "없음")
            if( result.GetString( "result" ) == "ok" )
            {
                // 보상 종류 체크. 카운센트 로그용
                if( ra_r != null && ra_r.reward_type == PurchaseType.Coin )
                {
                    // Coin and ruby rewards are logged with the achievement's English name and
                    // reward_param1.
                    GA_GarriNexEvent.WriteEvent_Economy_GetGold_InContents(
                        ContentsType.Achievement, RefGameText.GetName_en( ra_r.achievement_ref_id ),
                        ra_r.reward_param1 );
                }
                else if( ra_r != null && ra_r.reward_type == PurchaseType.Ruby )
                {
                    GA_GarriNexEvent.WriteEvent_Economy_GetRuby_InContents(
                        ContentsType.Achievement, RefGameText.GetName_en( ra_r.achievement_ref_id ),
                        ra_r.reward_param1 );
                }

                // 가디언 보상인 경우 (col1 = 가디언 오브젝트, col2 = "없음")
                if( ra_r != null && ra_r.reward_type == 90 )
                {
                    // Only the first entry of each array is used: the slot gives the new
                    // guardian's uid and the guardian record gives its ref id.
                    List<object> user_guardian_slot = result.GetArray( "_user_guardian_slot" );     // 가디언 슬롯
                    List<object> guardians = result.GetArray( "_guardians" );       // 가디언 정보

                    // 보상으로 받은 가디언의 UID
                    JsonDic rewared_guardian = (JsonDic)user_guardian_slot[0];
                    long guardian_slot_guardian_uid = rewared_guardian.GetLong( "guardian_uid" );    // 보상 받은 가디언의 uid

                    // 보상으로 받은 가디언의 Refid
                    JsonDic guardiandata = (JsonDic)guardians[0];

                    int guardian_slot_guardian_refid = guardiandata.GetInt( "ref_id" );

                    // 이벤트 가디언 중첩 카운트
                    if( !UserGameFunction.instance.IsContain( UserGameFunction.EventID.Guardian_CanEnchant, 0 ) )   // 이벤트 중첩 카운트가 비활성화 되어 있는 경우 탐색하지 않는다
                    {
                        // When that event flag is absent, an attack guardian whose evolution group
                        // already shows more than one guardian raises the event counter by 5.
                        RefGuardian.RefGuardian_Record ref_gdata = RefGuardian.GetGuardian( guardian_slot_guardian_refid );

                        // 공격용 가디언
                        if( ref_gdata.usage_type == RefGuardian.Guardian_UsageType.Attack )
                        {
                            List<Guardian> temp_guardian = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().
                                                            GetDisplayListByGroupId( (int)ref_gdata.evolution_group_id );
                            if( temp_guardian.Count > 1 )
                            {
                                UserGameFunction.instance.RizeEventGuardian( 5 );
                            }

                        }
                    }

                    // 카운센트 로그
                    GA_GarriNexEvent.WriteEvent_ObtainedGuardian(
                        RefGameText.GetName_en( guardian_slot_guardian_refid ),
                        (int)RefGuardian.GetGuardian( guardian_slot_guardian_refid ).type,
                        ObtainedWhere.Achi );


                    // This path ends the claim here. It clears the claim state and lowers the
                    // claim's input layer, then the Hide inside OnBtnClose lowers the panel's own
                    // layer, so both raises are undone.
                    selected_claim_prize_achievement_data = null;

                    InputModule.LayerDown();

                    SendReq = false;

                    // 메인에 띄워지는 스테이지 UI가 뜬 경우 닫아준다.
                    if(UI_Stage_Normal.instance.gameObject.activeSelf)
                    {
                        UI_Stage_Normal.instance.Hide();
                    }

                    // 상위 UI를 닫는다.
                    OnBtnClose( null );

                    // Which guardian box receives the uid depends on whether the
                    // renewal_guardian_ui patch is applied; the transition then moves to the
                    // summon screen.
                    if( VersionConfig.IsPatchApplied( "renewal_guardian_ui" ) )
                    {
                        UI_GuardianBoxV2.instance.SetMixGuardianUid( guardian_slot_guardian_uid );
                    }
                    else
                    {
                        UI_GuardianBox.instance.SetMixGuardianUid( guardian_slot_guardian_uid );
                    }
                    BgManager.instance.Start_Transition( BgManager.Step.SummonGuardian );

                    yield break;
                }
            }

            // Any other result, or a reward that is not a guardian, ends here with the panel still
            // open.
            selected_claim_prize_achievement_data = null;

            InputModule.LayerDown();
            // Waiting for the end of the frame keeps the handlers blocked for the rest of this
            // frame.
            yield return new WaitForEndOfFrame();

            SendReq = false;

            yield break;
        }

        // ========================================
        UI_Achievement_Item MakeItem()
        {
            // Spawns a copy of item_source from the pool, activates it and parents it under
            // scroll_root; owner links it back to this list.
            Transform item = Pool.Spawn( item_source.transform );           // 업적 아이템

            item.gameObject.SetActive( true );
            ChildAttachData.AttachToParent( scroll_root, item );

            UI_Achievement_Item ret = item.GetComponent<UI_Achievement_Item>();
            ret.owner = this;

            return ret;
        }

        /// <summary>
        /// 리비전 리프레시
        /// </summary>
        void Refresh()
        {
            if( revision_id == UserAchievement.GetInstance().revision )
            {
                return;
            }

            revision_id = UserAchievement.GetInstance().revision;

            // 아이템 숨기고 제거
            HideItem( item_source.transform );
            // The template is hidden and every previous item is removed before the rebuild.
            RemoveAllItems();

            // 아이템 생성
            List<UI_Achievement_Item> items = new List<UI_Achievement_Item>();
            UserAchievementData[] displayed_items = UserAchievement.GetInstance().GetDisplayList();

            foreach( UserAchievementData uad in displayed_items )
            {
                RefAchievement.RefAchievement_Record ref_data = uad.GetRefData();
                // Achievements without a reference record get no item.
                if( ref_data == null )
                {
                    continue;
                }

                UI_Achievement_Item item = MakeItem();

                item.Setup( uad );
                items.Add( item );
            }

            // Replaces the inherited item array, then lets the base class finish the rebuild.
            this.items = items.ToArray();
            PostBuildItemList();
        }

        /// <summary>
        /// 닫기 버튼. 체크 X
        /// Achievement UI Fade Out.
        /// </summary>
        /// <param name="b"></param>
        void OnBtnClose( ButtonControl b )
        {
            Hide();
        }

        /// <summary>
        /// id에 해당하는 업적으로 초점 고정
        /// </summary>
        /// <param name="achievement_id"></param>
        public void SetFocusAchievemtnt( int achievement_id )
        {
            // The first item with the id becomes the scroll target, pinned to the top, and the
            // layout is redone at once; no match leaves the scroll unchanged.
            foreach( UI_Achievement_Item item in items )
            {
                if( item == null )
                {
                    continue;
                }

                if( item.GetData().achievement_ref_id == achievement_id )
                {
                    force_scroll_to_item = item;
                    force_scroll_to_top = true;

                    RearrangeNow();
                    break;
                }
            }
        }

        /// <summary>
        /// id에 해당하는 업적 아이템 탐색 후 반환
        /// </summary>
        /// <param name="achieve_id"></param>
        /// <returns></returns>
        public UI_Achievement_Item FindItem( long achieve_id )
        {
            // Null slots are skipped; returns the first item whose achievement id matches, or
            // null.
            foreach( UI_Achievement_Item item in items )
            {
                if( item == null )
                {
                    continue;
                }

                if( item.GetData().achievement_ref_id == achieve_id )
                {
                    return item;
                }
            }

            return null;
        }
    }
}
