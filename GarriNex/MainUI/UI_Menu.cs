/*
 * A slide-out menu whose open button toggles scroll_in. While move is set, Update slides
 * scroll_in_target along x between outside_scroll_pos_x and inside_scroll_pos_x, snapping to the
 * end value once reached. Opening pushes a back-button depth for the open button and hides the
 * speech, quest, raid and event panels. Closing pops that depth and brings those panels back. Show
 * and Hide first reset the slide to the outside position without animation, then fade the popup
 * panel. The option, daily login, forum and coupon buttons each open their own screen.
 */
using UnityEngine;

using TelteLor.UI;

namespace GarriNex.MainUI
{
    public class UI_Menu : MonoBehaviour
    {
        public PopupPanel popup_pannel;
        public Transform scroll_in_target;
        public float outside_scroll_pos_x;
        public float inside_scroll_pos_x;
        /// <summary>
        /// speed is the time the full slide takes: each frame moves the whole distance times
        /// deltaTime / speed.
        /// </summary>
        public float speed;

        public Transform scroll_root;

        public ButtonControl btn_open;

        public ButtonControl btn_Option;
        public ButtonControl btn_DailyLogin;
        public ButtonControl btn_Forum;
        public ButtonControl btn_Coupon;

        /// <summary>
        /// Set by the scroll_in setter and cleared by RerangeNow once the target reaches or passes
        /// the end position for the current direction.
        /// </summary>
        bool move;

        bool _scroll_in;

        static public UI_Menu instance = null;

        public bool scroll_in
        {
            get
            {
                return _scroll_in;
            }

            set
            {
                // Assigning the value it already holds returns early, so movement is started only
                // by a real change of direction.
                if( scroll_in == value )
                    return;

                _scroll_in = value;
                move = true;
            }
        }

        void InitSingleton()
        {
            instance = this;

            btn_open.SetCallback( gameObject, "OnBtnOpen" );
            btn_Option.SetCallback( gameObject, "OnBtnOption" );
            btn_DailyLogin.SetCallback( gameObject, "OnBtnDailyLogin" );
            btn_Forum.SetCallback( gameObject, "OnBtnForum" );
            btn_Coupon.SetCallback( gameObject, "OnBtnCoupon" );

            // The menu starts closed, with the target placed at the outside x and the object
            // inactive until Show.
            scroll_in_target.localPosition = new Vector3( outside_scroll_pos_x, scroll_in_target.localPosition.y, scroll_in_target.localPosition.z );
            gameObject.SetActive( false );
        }

        void RerangeNow()
        {
            // The end checks assume inside_scroll_pos_x is less than outside_scroll_pos_x.
            // Example: outside 10, inside 0, speed 0.5, deltaTime 0.02 gives a step of -10 * 0.04
            // = -0.4 per frame, so the slide in takes about 0.5 s. The check runs before the step,
            // so the last step can pass the end slightly; the next call then snaps to it.
            float pos_x = scroll_in_target.localPosition.x;

            float all_distance = 0.0f;
            float distance     = 0.0f;

            if( scroll_in == true )
            {
                if( pos_x <= inside_scroll_pos_x )
                {
                    move = false;
                    distance = inside_scroll_pos_x;
                }
                else
                {
                    all_distance = inside_scroll_pos_x - outside_scroll_pos_x;
                    distance = all_distance * ( Time.deltaTime / speed );
                }
            }
            else
            {
                if( pos_x >= outside_scroll_pos_x )
                {
                    move = false;
                    distance = outside_scroll_pos_x;
                }
                else
                {
                    all_distance = outside_scroll_pos_x - inside_scroll_pos_x;
                    distance = all_distance * ( Time.deltaTime / speed );
                }
            }

            // While still moving, distance is a step added to x. Once move has been cleared,
            // distance holds the end x, which is assigned directly.
            if( move )
            {
                scroll_in_target.localPosition += new Vector3( distance, 0.0f, 0.0f );
            }
            else
            {
                scroll_in_target.localPosition = new Vector3( distance, scroll_in_target.localPosition.y, scroll_in_target.localPosition.z );
            }
        }

        void Update()
        {
            if( move )
                RerangeNow();
        }

        void OnBtnOpen( ButtonControl b )
        {
            // Goes through the setter, so the change also starts the slide.
            scroll_in = !scroll_in;

            if( scroll_in == true )
            {
                // Every push made on opening is matched by a pop on closing or in ResetHScroll,
                // keeping the back-button depth stack balanced.
                AlphaFader.PushLocalBackButtonDepth( btn_open );
                UI_SpeechList.instance.Hide();
                UI_QuestList.instance.Hide();
                UI_MoveToRaid.instance.Hide();
                UI_EventNotifier.instance.Hide();
            }
            else
            {
                AlphaFader.PopLocalBackButtonDepth( btn_open );

                UI_SpeechList.instance.Show();
                UI_QuestList.instance.Show();
                // On closing, the raid and event panels go through their checks rather than a
                // plain Show, so they may stay hidden.
                UI_MoveToRaid.instance.CheckRaidInfo();
                UI_EventNotifier.CheckAndShow();
            }
        }

		void OnBtnOption( ButtonControl b )
		{
			UI_Option.instance.Show();
		}

        void OnBtnDailyLogin( ButtonControl b )
        {
            // The stored daily login count is passed in, or 0 when the key has never been saved.
            UI_LoginEvent.instance.Show( PlayerPrefs.GetInt( "login_event_daily_count", 0 ), true );
        }

        void OnBtnForum( ButtonControl b )
        {
            HSPControl.instance.SpawnCommunityUI();
        }

        void OnBtnCoupon( ButtonControl b )
        {
            GarriNex.Popup.UI_Popup_InputCoupon.instance.Show();
        }

        void OnFadeEnd( bool is_fade_out )
        {
            if( is_fade_out )
            {
                gameObject.SetActive( false );
            }
        }

        /// <summary>
        /// The depth is popped only if the menu was open, so a pop always follows a push.
        /// _scroll_in is written directly, bypassing the setter, so no slide starts and the target
        /// jumps to the outside position.
        /// </summary>
        void ResetHScroll()
        {
            if( scroll_in )
            {
                AlphaFader.PopLocalBackButtonDepth( btn_open );
            }

            _scroll_in = false;
            scroll_in_target.localPosition = new Vector3( outside_scroll_pos_x, scroll_in_target.localPosition.y, scroll_in_target.localPosition.z );
        }

        public void Show()
        {
            // Show does nothing if the menu is already active, so a repeated call does not reset
            // an open menu.
            if( gameObject.activeSelf == true )
                return;

            gameObject.SetActive( true );

            ResetHScroll();
            popup_pannel.FadeIn();
        }

        public void Hide()
        {
            // Hide does nothing if the menu is already inactive, which avoids popping the depth or
            // fading twice.
            if( gameObject.activeSelf == false )
                return;
            
            ResetHScroll();
            popup_pannel.FadeOut();
        }

        /// <summary>
        /// In the editor, draws a white line at the inside x and a red line at the outside x. Both
        /// run from y -1 to 1 in this object's local space and are converted with TransformPoint.
        /// </summary>
        public void OnDrawGizmosSelected()
        {
            Vector3 p1 = new Vector3( inside_scroll_pos_x, 1.0f, 0.0f );
            Vector3 p2 = new Vector3( inside_scroll_pos_x, -1.0f, 0.0f );

            Vector3 p3 = new Vector3( outside_scroll_pos_x, 1.0f, 0.0f );
            Vector3 p4 = new Vector3( outside_scroll_pos_x, -1.0f, 0.0f );

            Gizmos.color = Color.white;
            Gizmos.DrawLine( transform.TransformPoint( p1 ), transform.TransformPoint( p2 ) );

            Gizmos.color = Color.red;
            Gizmos.DrawLine( transform.TransformPoint( p3 ), transform.TransformPoint( p4 ) );
        }
    }
}
