/*
 * A promotion button that stays inactive until Setup loads its picture from the promotion info's
 * button URL and marks it installed. After that, Show activates the object and fades in the
 * required PopupPanel, Hide fades it out, and a finished fade-out deactivates the object. On each
 * level load it hides if a FieldControl instance exists, or shows again if only a MainControl
 * instance exists. A click launches the promotion and logs whether the launch succeeded.
 */
using UnityEngine;

using TelteLor;
using TelteLor.UI;

namespace GarriNex.MainUI
{
    [RequireComponent(typeof(PopupPanel))]
    public class UI_HSPCGP_Button : ButtonControl
    {
        static public UI_HSPCGP_Button instance;

        public PictureControl button_image;

        PopupPanel popup_panel;

        bool installed = false;

        MeshRenderer mr;

        public void InitSingleton()
        {
            instance = this;

            popup_panel = GetComponent<PopupPanel>();

            gameObject.SetActive( false );
        }

        public void Setup()
        {
            HSPCGP.HSPPromotionInfo info = HSPCGP.GetPromotionInfo();
            string url = info.GetButtonUrl();

            // The image name joins a fixed prefix with a hash of the URL, so each button URL gets
            // its own name.
            string name = "hspcgp_" + EncryptUtil.ComputeHash( url );
            button_image.Setup_ForImage( url, name );
            installed = true;

            Show();
        }

        public override void Update()
        {
            base.Update();
        }

        public void Show()
        {
            // installed stays false until Setup runs, so Show and Hide do nothing before then.
            // This includes the calls made on level loads.
            if( !installed )
                return;

            gameObject.SetActive( true );
            popup_panel.FadeIn();
        }

        public void Hide()
        {
            if( !installed )
                return;

            popup_panel.FadeOut();
        }

        void OnFadeEnd( bool is_fade_out )
        {
            if( is_fade_out )
            {
                gameObject.SetActive( false );
            }
        }

        void OnLevelWasLoaded( int level )
        {
            // The FieldControl check comes first, so the button hides in that case even when a
            // MainControl instance also exists.
            if( GarriNex.Field.FieldControl.instance != null )
			{
				Hide();
			}
			else
			if( MainControl.instance != null && installed )
			{
				Show();
			}
        }

        public override void OnClicked()
        {
            bool result = HSPCGP.LaunchPromotion();

            Debug.Log( "LaunchPromotion : " + result );
        }
    }
}
