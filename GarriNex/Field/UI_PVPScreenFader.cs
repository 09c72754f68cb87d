/*
 * Full-screen fader kept as a static singleton: InitSingleton registers and hides it, Show
 * activates it and fades in, Hide fades out, and a finished fade-out deactivates the object again.
 */
using UnityEngine;

using GarriNex.SandBox;

using TelteLor.UI;

namespace GarriNex.Field
{
    public class UI_PVPScreenFader : AlphaFader
    {
        public static UI_PVPScreenFader instance;

        // ========================================
        void InitSingleton()
        {
            instance = this;

            gameObject.SetActive( false );
        }

        public void Show()
        {
            gameObject.SetActive( true );

            FadeIn();
        }

        public void Hide()
        {
            FadeOut();
        }

        public void OnDestroy()
        {
            // Clears the static reference so callers stop reaching a destroyed fader.
            instance = null;
        }
        
        void OnFadeEnd( bool is_fade_out )
        {
            if( is_fade_out )
            {
                gameObject.SetActive( false );
            }

        }
    }
}
