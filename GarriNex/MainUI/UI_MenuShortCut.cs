/*
 * A foldable shortcut menu built on SpreadControl. InitSingleton registers button callbacks by
 * method name and disables the colliders of the buttons that appear only when spread. OnBtnClick
 * toggles spread: spreading enables those colliders and hides the extra items, folding does the
 * reverse. Show fades in and refreshes the new-item badge, the character picture, the achievement
 * badge and which buttons are visible; visibility depends on login type, review user, global
 * version and unlocked game functions. Each Update makes sure the postbox reference is cached and
 * starts a server postbox load once next_refresh_time has passed. It also refreshes the friend and
 * achievement badges at most once per second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

using TelteLor.UI;

namespace GarriNex.MainUI
{
    public class UI_MenuShortCut : SpreadControl
    {
        static public UI_MenuShortCut instance;

        public PopupPanel popup_panel;

        public ButtonControl btn_menu;
        public ButtonControl btn_training;
        public ButtonControl btn_house;
        public ButtonControl btn_shop;
        public ButtonControl btn_smithy;
        public ButtonControl btn_square;
        public ButtonControl btn_option;
        public ButtonControl btn_message;
        public ButtonControl btn_community;
        public ButtonControl btn_coupon;
        public ButtonControl btn_daily_login;
        public ButtonControl btn_inventory;
        public ButtonControl btn_friend;
        public ButtonControl btn_event;
        public ButtonControl btn_facebook_invite;
        public ButtonControl btn_achievement;

        public TextLabel item_new_count_noty;
        public TextLabel message_count;

        public MeshSprite ms_char;
        /// <summary>
        /// Show indexes this array with the character Class minus one, so Class 1 uses entry 0. The
        /// array needs an entry for every class value.
        /// </summary>
        public Texture[] tex_char;

        public TextLabel friend_notify;
        public TextLabel achievement_notify;

        public Transform coupon_pivot;
        public Transform message_pivot;
        public Transform community_pivot;
        public Transform daily_login_pivot;

        int count = 0;

        public TextLabel alram_count;
        public Transform    extra_root;
        /// <summary>
        /// SetFold starts the move of each of these that is active.
        /// </summary>
        public ObjMovePos[] extra_items;

        /// <summary>
        /// Holds the last achievement revision shown. Starting at -1 makes the first
        /// Refresh_Achievement update the badge for any revision other than -1.
        /// </summary>
        int achievement_revision_id = -1;

        /// <summary>
        /// Update starts a postbox load once Time.time passes this value. Each load moves it 75 to
        /// 90 seconds ahead.
        /// </summary>
        float next_refresh_time;

        /// <summary>
        /// UpdateNotify refreshes the badges only after Time.time passes this value, then sets it
        /// one second ahead.
        /// </summary>
        float next_notify_time;

        GarriNex.SandBox.UserPostbox     user_post_box;

        /// <summary>
        /// Read when folding to decide whether alram_count is shown. Refresh_Achievement declares a
        /// local with the same name, which shadows this field and does not write it.
        /// </summary>
        int new_count;
        private WebViewObject webViewObject;
        public static DateTime next_restart_time;

        void InitSingleton()
        {
            instance = this;

            // The menu stays inactive until Show. The callbacks below are bound by method name
            // strings, so renaming a handler breaks its button.
            gameObject.SetActive( false );
            btn_menu.SetCallback( gameObject, "OnBtnClick" );
            btn_training.SetCallback( gameObject, "OnBtnTraining" );
            btn_house.SetCallback( gameObject, "OnBtnHouse" );
            btn_shop.SetCallback( gameObject, "OnBtnShop" );
            btn_smithy.SetCallback( gameObject, "OnBtnSmithy" );
            btn_square.SetCallback( gameObject, "OnBtnSquare" );
            btn_option.SetCallback( gameObject, "OnBtnOption" );
            btn_message.SetCallback( gameObject, "OnBtnMessage" );
            btn_community.SetCallback( gameObject, "OnBtnCommunity" );
            btn_coupon.SetCallback( gameObject, "OnBtnCoupon" );
            btn_daily_login.SetCallback( gameObject, "OnBtnDailyLogin" );
            btn_inventory.SetCallback( gameObject, "OnBtnInventory" );
            btn_friend.SetCallback( gameObject, "OnBtnFriends" );
            btn_event.SetCallback( gameObject, "OnBtnEvent" );
            btn_facebook_invite.SetCallback( gameObject, "OnBtnFacebookInvite" );
            btn_achievement.SetCallback( gameObject, "OnBtnAchievement" );

            item_new_count_noty.gameObject.SetActive( false );

            // The expandable buttons start with colliders off because the menu starts folded, so
            // they cannot be tapped while tucked away.
            btn_training.col.enabled = false;
            btn_house.col.enabled = false;
            btn_smithy.col.enabled = false;
            btn_square.col.enabled = false;
            btn_option.col.enabled = false;
            btn_message.col.enabled = false;
            btn_community.col.enabled = false;
            btn_coupon.col.enabled = false;
            btn_daily_login.col.enabled = false;
            alram_count.gameObject.SetActive( false );

            // The first postbox load comes one minute after initialisation.
            next_refresh_time = Time.time + 60.0f;
        }

        public void Show()
        {
            gameObject.SetActive( true );
            popup_panel.FadeIn();

            GarriNex.SandBox.PlayerCharacter data = MainControl.instance.GetCharModel().char_data;
            GarriNex.SandBox.PcInventory inventory = data.GetInventory();
            inventory.RepresentNewAlivalCount();

            // The badge is hidden when the new-item count is zero; otherwise it shows the count as
            // text.
            if( inventory.NewItemCount == 0 )
            {
                item_new_count_noty.gameObject.SetActive( false );
            }
            else
            {
                item_new_count_noty.gameObject.SetActive( true );
                item_new_count_noty.SetText( inventory.NewItemCount.ToString() );
            }

            ms_char.SetTexture( tex_char[MainControl.instance.GetCharModel().char_data.Class - 1] );

            friend_notify.gameObject.SetActive( false );
            // Setting this to the current time lets UpdateNotify refresh the badges on the first
            // Update where Time.time has moved past it.
            next_notify_time = Time.time;

            {
                Refresh_Achievement();
            }

            // Outside the editor, a guest login hides the event and Facebook invite buttons.
            if( Application.isEditor == false && HSPControl.instance.IsGuestLogin() )
            {
                btn_event.gameObject.SetActive( false );
                btn_facebook_invite.gameObject.SetActive( false );
            }

            // This block runs after the guest check, so the btn_event value set here is the one
            // that stays. A review user also loses the daily login and community pivots. In all
            // three branches the Facebook invite button ends up hidden.
            if( SandBox.GarriNexSandBox.instance.GetGameUserInfo().ReviewUser == true )
            {
                btn_event.gameObject.SetActive( false );
                btn_facebook_invite.gameObject.SetActive( false );

                daily_login_pivot.gameObject.SetActive( false );
                community_pivot.gameObject.SetActive( false );
            }
            else if( AppControl.instance.IsGlobalVersion() )
            {
                btn_event.gameObject.SetActive( false );
                if( HSPCore.GetInstance().GetLoginType() == HSPCore.HSPLoginType.iOSGameCenter )
                {
                    btn_facebook_invite.gameObject.SetActive( false );
                }
                else
                {
                    btn_facebook_invite.gameObject.SetActive( false );
                }
            }
            else
            {
                btn_event.gameObject.SetActive( true );
                btn_facebook_invite.gameObject.SetActive( false );
            }

            // Each button's visibility follows whether its game function is unlocked. The
            // achievement and friend buttons both use the same function id.
            btn_achievement.gameObject.SetActive( GarriNex.SandBox.UserGameFunction.instance.IsFuncOpend( SandBox.UserGameFunction.GameFunc.GaneFunc_GuardianCashSummon ) );
            btn_shop.gameObject.SetActive( GarriNex.SandBox.UserGameFunction.instance.IsFuncOpend( SandBox.UserGameFunction.GameFunc.GameFunc_GoblineShop ) );
            btn_friend.gameObject.SetActive( GarriNex.SandBox.UserGameFunction.instance.IsFuncOpend( SandBox.UserGameFunction.GameFunc.GaneFunc_GuardianCashSummon ) );
            btn_inventory.gameObject.SetActive( GarriNex.SandBox.UserGameFunction.instance.IsFuncOpend( SandBox.UserGameFunction.GameFunc.GameFunc_BagEquip ) );
        }

        public void Hide()
        {
            // Returns if the menu is inactive or already fading out, so a second Hide does not
            // restart the fade-out.
            if( gameObject.activeSelf == false || popup_panel.IsFadingOut() == true )
                return;

            popup_panel.FadeOut();
        }

        void OnFadeEnd( bool is_fade_out )
        {
            if( is_fade_out == true )
                gameObject.SetActive( false );
        }

        void CheckRevision()
        {
            // The postbox reference is fetched once and cached; later calls leave it alone.
            if( user_post_box == null )
            {
                user_post_box = GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetUserPostbox();
            }
        }

        public override void Update()
        {
            base.Update();

            CheckRevision();

            // The coroutine moves next_refresh_time forward right away, so a single load starts
            // each time the deadline passes.
            if( next_refresh_time < Time.time )
            {
                LoadMessageFromServer( false );
            }

            UpdateNotify();
        }

        public void InitRestartTime()
        {
        }

        public void SetNextRestartTime( string str_time )
        {
        }

        void OnBtnClick( ButtonControl b )
        {// 테스트비로 숨긴다.
            // Runs on every toggle, so these pivots stay hidden for a review user whichever way
            // the menu goes.
            if( GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().ReviewUser == true )
            {
                coupon_pivot.gameObject.SetActive( false );
                message_pivot.gameObject.SetActive( false );
                community_pivot.gameObject.SetActive( false );
                daily_login_pivot.gameObject.SetActive( false );
            }

            if( AppControl.instance.IsGlobalVersion() == true )
            {
                message_pivot.gameObject.SetActive( false );
            }// ~테스트비로 숨긴다.

            // Flips the current spread state inherited from SpreadControl.
            bool spread = !( base.spread );

            SetSpread( spread );

            // Folding turns off the expandable buttons' colliders and shows the extra items. It
            // also lets the cash and recall event panels run their checks, and shows alram_count
            // only when new_count is above zero.
            if( spread == false )
            {
                btn_training.col.enabled = false;
                btn_house.col.enabled = false;
                btn_shop.col.enabled = false;
                btn_smithy.col.enabled = false;
                btn_square.col.enabled = false;
                btn_option.col.enabled = false;
                btn_message.col.enabled = false;
                btn_community.col.enabled = false;
                btn_coupon.col.enabled = false;
                btn_daily_login.col.enabled = false;
            
                extra_root.gameObject.SetActive( true );

                UI_MoveToCashEvent.instance.CheckEventShopInfo();
                UI_MovetoRecallEvent.instance.CheckAndShow();

                if( new_count > 0 )
                {
                    alram_count.gameObject.SetActive( true );
                }
                else
                {
                    alram_count.gameObject.SetActive( false );
                }
            }
            else
            {
                // Spreading enables the colliders and hides the alarm badge, the extra items and
                // both event panels, so they do not overlap the open menu.
                btn_training.col.enabled = true;
                btn_house.col.enabled = true;
                btn_shop.col.enabled = true;
                btn_smithy.col.enabled = true;
                btn_square.col.enabled = true;
                btn_option.col.enabled = true;
                btn_message.col.enabled = true;
                btn_community.col.enabled = true;
                btn_coupon.col.enabled = true;
                btn_daily_login.col.enabled = true;

                alram_count.gameObject.SetActive( false );
                extra_root.gameObject.SetActive( false );
                
                UI_MoveToCashEvent.instance.Hide();
                UI_MovetoRecallEvent.instance.Hide();
            }

            // MarkRearrange is called after every toggle, whichever direction it went.
            MarkRearrange();
        }

        void OnBtnTraining( ButtonControl b )
        {
            // First swipes to the dock section. Only if this button's SpreadCtrlItemH reports an
            // alarm count above zero does it move on into training. The button must carry a
            // SpreadCtrlItemH component.
            BgManager.instance.ForceSwipe( SectionPos.Dock );

            SpreadCtrlItemH h = b.gameObject.GetComponent< SpreadCtrlItemH >();

            if( h.GetAlramCount() > 0 )
            {
                BgManager.instance.MoveToTraining();
            }
        }

        void OnBtnHouse( ButtonControl b )
        {
            BgManager.instance.ForceSwipe( SectionPos.House );

            SpreadCtrlItemH h = b.gameObject.GetComponent< SpreadCtrlItemH >();

            if( h.GetAlramCount() > 0 )
            {
                BgManager.instance.MoveToCraft();
            }
        }

        void OnBtnShop( ButtonControl b )
        {
            // When the goblin_shop patch is applied, the premium shop opens; otherwise the cash
            // shop opens.
            if( SandBox.VersionConfig.IsPatchApplied( "goblin_shop" ) )
            {
                UI_PremiumShop.instance.Show();
            }
            else
            {
                UI_CashShop.instance.Show();
            }
        }

        void OnBtnSmithy( ButtonControl b )
        {
             BgManager.instance.ForceSwipe( SectionPos.Blacksmith );
            
            SpreadCtrlItemH h = b.gameObject.GetComponent< SpreadCtrlItemH >();

            if( h.GetAlramCount() > 0 )
            {
                BgManager.instance.MoveToEnchant();
            }
        }

        void OnBtnSquare(ButtonControl b)
        {
            BgManager.instance.ForceSwipe( SectionPos.Square );
        }

        void OnBtnOption(ButtonControl b)
        {
            UI_Option.instance.Show();
        }

        void OnBtnMessage( ButtonControl b )
        {
            Application.OpenURL( "http://group.community.example/g/gamegroup" );
        }

        void OnBtnCommunity( ButtonControl b )
        {
            // The menu is folded before the community screen opens.
            SetFold();
            HSPControl.instance.SpawnCommunityUI();
        }
        
        void OnBtnCoupon( ButtonControl b )
        {
            GarriNex.Popup.UI_Popup_InputCoupon.instance.Show();
        }

        void OnBtnDailyLogin( ButtonControl b )
        {
            UI_LoginEvent.instance.Show( PlayerPrefs.GetInt( "login_event_daily_count", 0 ), true );
        }

        public bool IsSpread()
        {
            return spread;
        }

        /// <summary>
        /// Folds the menu without toggling. Unlike the fold in OnBtnClick, it leaves the daily
        /// login collider and the event panels alone. It also starts the move of each active extra
        /// item.
        /// </summary>
        public void SetFold()
        {
            SetSpread( false );
            MarkRearrange();

            btn_training.col.enabled = false;
            btn_house.col.enabled = false;
            btn_shop.col.enabled = false;
            btn_smithy.col.enabled = false;
            btn_square.col.enabled = false;
            btn_option.col.enabled = false;
            btn_message.col.enabled = false;
            btn_community.col.enabled = false;
            btn_coupon.col.enabled = false;
       
            extra_root.gameObject.SetActive( true );

            foreach( ObjMovePos item in extra_items )
            {
                if( item.gameObject.activeSelf == true )
                    item.StartMoveObj();  
            }
        }

        void OnCharChange( ButtonControl b )
        {
            if( UI_CharSelect.instance != null )
                UI_CharSelect.instance.Show();
        }
        
        void OnBtnInventory( ButtonControl b ) 
        {
            UI_Inventory.instance.Show();
            UI_Equip.instance.Show();
        }

        void OnBtnFriends( ButtonControl b )
        {
            UI_FriendInfo.instance.Show();
        }

        void OnBtnFacebookInvite( ButtonControl b )
        {
            Debug.Log( "facebook invite" );
            AppControl.instance.SpawnFacebookInviteUI();
        }

        void OnBtnAchievement( ButtonControl b )
        {
            UI_Achievement.instance.Show();
        }

        void OnBtnEvent( ButtonControl b )
        {
            UI_InviteFriends.instance.Show( false );
        }

        public void Refresh_Achievement()
        {
            // The badge is recalculated only when the achievement revision has changed since the
            // last call.
            if( achievement_revision_id == GarriNex.SandBox.UserAchievement.GetInstance().revision )
                return;

            achievement_revision_id = GarriNex.SandBox.UserAchievement.GetInstance().revision;

            int new_count = GarriNex.SandBox.UserAchievement.GetInstance().GetCompletedCount();

            if( new_count > 0 )
            {
                achievement_notify.gameObject.SetActive( true );
                achievement_notify.SetText( new_count.ToString() );
            }
            else
            {
                achievement_notify.gameObject.SetActive( false );
            }
        }

        void UpdateNotify()
        {
            // Throttled to once per second. For example, at Time.time 10.2 with next_notify_time
            // 10.0 it refreshes and sets the next check to 11.2.
            if( next_notify_time < Time.time )
            {
                if( GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().Friend.NewInvitationCount > 0 )
                {
                    // The text is written only when the badge turns on. While the badge stays on,
                    // the number shown is left as it is.
                    if( friend_notify.gameObject.activeSelf == false )
                    {
                        friend_notify.gameObject.SetActive( true );
                        friend_notify.SetText( GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().Friend.NewInvitationCount.ToString() );
                    }
                }
                else
                {
                    friend_notify.gameObject.SetActive( false );
                }

                Refresh_Achievement();

                next_notify_time = Time.time + 1.0f;
            }
        }

        public void LoadMessageFromServer( bool force_load )
        {
            // The coroutine is started only while the menu is active.
            if( gameObject.activeSelf == true )
                StartCoroutine( _LoadMessageFromServer( force_load ) );
        }

        public IEnumerator _LoadMessageFromServer( bool force_load )
        {
            // The next refresh is scheduled before the request, 75 to 90 seconds ahead. For
            // example, at Time.time 100 with a random 20 it becomes 180.
            next_refresh_time = Time.time + 60.0f + UnityEngine.Random.Range( 15.0f, 30.0f );

            TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();

            // Waits for the postbox request, which writes its outcome into result.
            yield return GarriNex.SandBox.GarriNexSandBox.instance.LoadUserPostboxReq( force_load, result );

            // Both "ok" and "same revision" count as success; any other result string is logged as
            // an error.
            if( result.GetString( "result" ) != "ok" && result.GetString( "result" ) != "same revision" )
                Debug.LogError( result.GetString( "result" ) );
        }
    }
}
