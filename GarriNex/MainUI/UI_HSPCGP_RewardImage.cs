/*
 * A popup that shows an image fetched from a given URL and stored under a name built from a hash
 * of that URL. Show activates the panel, fades it in, raises the input layer and moves the panel's
 * transform onto that layer. Hide, also reached through the close button callback, lowers the
 * layer and fades out. A finished fade-out deactivates the object.
 */
using UnityEngine;

using TelteLor;
using TelteLor.UI;

namespace GarriNex.MainUI
{
    public class UI_HSPCGP_RewardImage : TelteLor.UI.PopupPanel
    {
        static public UI_HSPCGP_RewardImage instance;

        public PictureControl url_image;
        public ButtonControl btn_close;

        void InitSingleton()
        {
            instance = this;

            gameObject.SetActive( false );

            btn_close.SetCallback( gameObject, "OnBtnClose" );
        }

        public void Show( string img_url )
        {
            url_image.Setup_ForImage( img_url, "hsp_rewardimage_" + EncryptUtil.ComputeHash( img_url ) );

            gameObject.SetActive( true );
            FadeIn();

            // LayerUp runs before SetInputLayer, so the panel is assigned the raised layer value
            // rather than the one underneath.
            TelteLor.InputModule.LayerUp();
            BaseControl.SetInputLayer( transform, TelteLor.InputModule.layer );
        }

        public void Hide()
        {
            TelteLor.InputModule.LayerDown();
            FadeOut();
        }

        public void OnFadeEnd( bool is_fade_out )
        {
            if( is_fade_out )
            {
                gameObject.SetActive( false );
            }
        }

        public void OnBtnClose( ButtonControl b )
        {
            Hide();
        }
    }
}
