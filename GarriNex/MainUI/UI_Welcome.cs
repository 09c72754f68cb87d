/*
 * Holds two stage-scene panels. UI_ScreenFader fades a full-screen overlay in and out; it locks
 * the back button from Show until its fade-out ends and reports each fade end to BgManager.
 * UI_Welcome is the welcome popup. A tap that starts on empty screen space moves on to character
 * creation when the user has no characters, or to the main flow otherwise. Its buttons open the
 * cinema scene or a full-screen movie.
 */
using UnityEngine;
using GarriNex.SandBox;
using TelteLor;
using TelteLor.UI;

/*======================================================================================*/
namespace GarriNex.MainUI
{
    //---------------------------------------------------------------------
    ///**
    /// 전투 화면에 덫 씌워지는 반투명 컨트롤러
    // */
    public class UI_ScreenFader : AlphaFader
	{
        public static UI_ScreenFader instance;

        void InitSingleton () 
        {
            instance = this;
            gameObject.SetActive(false);
        }

        public void Show ()
        {
            // Set before the fade-in and cleared only in OnFadeEnd after a fade-out, so the lock
            // lasts the whole time the fader is shown.
            AlphaFader.SceneChangeBackButtonLock = true;

            gameObject.SetActive(true);
            FadeIn();
        }

        public void Hide ()
        {
            FadeOut();
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if(is_fade_out)
            {
                this.gameObject.SetActive(false);

                AlphaFader.SceneChangeBackButtonLock = false;
            }

            // BgManager is told about both fade-in and fade-out ends, when it exists.
            if (BgManager.instance != null)
                BgManager.instance.OnScreenFaderEnd(is_fade_out);
        }
    }

    //---------------------------------------------------------------------
    /*!
     * \brief UI_Stage Scene에서의 Welcome Panel 제어
     */
    public class UI_Welcome : PopupPanel
    {
        public static UI_Welcome instance;

        public ButtonControl btn_cinema_intro;
        public ButtonControl btn_credit_movie;
        public Transform for_kakao = null;

        public void InitSingleton ()
        {
            instance = this;

            gameObject.SetActive(false);

            btn_cinema_intro.SetCallback(gameObject, "OnBtnCinema");
            btn_credit_movie.SetCallback(gameObject, "OnBtnIntro");       
            // btn_credit_movie starts hidden; for_kakao is shown only when AppControl reports a
            // non-global version.
            btn_cinema_intro.gameObject.SetActive(true);
            btn_credit_movie.gameObject.SetActive(false);
            for_kakao.gameObject.SetActive(!AppControl.instance.IsGlobalVersion());
        }

        /// <summary>
        /// down records a touch-down on empty space; open is true between Show and Hide, so a panel
        /// that is fading out ignores taps.
        /// </summary>
        bool down = false;
        bool open = false;
        public void Show ()
        {
            open = true;
            down = false;
            gameObject.SetActive(true);
            FadeIn();
        }
        public void Hide ()
        {
            open = false;
            FadeOut();
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if(is_fade_out)
            {
                gameObject.SetActive(false);
            }
        }

        
        public override void Update()
        {
            base.Update();

            // Taps count only on input layer 0, so any raised popup layer blocks them.
            if (InputModule.layer != 0)
                return;

            TouchData data = InputModule.SingleTouchDown();
            if (data != null)
            {
                // A touch that hits any collider, such as a button, doesn't arm the tap.
                Collider c = InputModule.HitCollider(data.pos);
                if (c == null) 
                    down = true;
            }

            data = InputModule.SingleTouchUp();
            // The touch-up position isn't checked; the tap also needs the panel open and UI_Popup
            // inactive.
            if (data != null && down == true && open == true && GarriNex.Popup.UI_Popup.instance.gameObject.activeSelf == false)
            {
                TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/battle@skill_button_touch", 0.0f);

                down = false;

                GameUser user_info = GarriNexSandBox.instance.GetGameUserInfo();
                if (user_info.pc_list.Count == 0)
                {
                    Hide();
                    MainControl.instance.Start_CreateChar();
                }
                else
                {
                    Hide();
                    // The login coroutine runs on AppControl rather than this panel, so it keeps
                    // going after Hide deactivates this object.
                    AppControl.instance.StartCoroutine(MainControl.instance.Start_Main_From_Login(this));
                }
            }
        }

        void OnBtnCinema(ButtonControl b)
        {
            // The cinema scene starts only while the panel is open; Hide runs either way.
            if (open == true)
            {
                EnterToCinema.Spawn(SceneChangeHint.None);
            }
            Hide();
        }

        void OnBtnIntro(ButtonControl b)
        {
            Handheld.PlayFullScreenMovie("movie/intro_credits.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);
        }
    }
}
