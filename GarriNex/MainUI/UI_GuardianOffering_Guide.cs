/*
 * A guide popup dismissed by a tap. Show raises the input layer and fades in. Any touch down plays
 * the default button sound, and the first touch release while not hiding calls Hide, which lowers
 * the layer and fades out. When OnFadeEnd reports a fade-out, the game object is destroyed.
 */
using UnityEngine;

using TelteLor.UI;

namespace GarriNex.MainUI
{
    [RequireComponent(typeof(TelteLor.Scene.ChildAttachData))]
    public class UI_GuardianOffering_Guide : PopupPanel
    {
        private bool is_hiding = false;

        public UI_GuardianOffering_Guide()
        {
        }

        public void Show()
        {
            is_hiding = false;
            TelteLor.InputModule.LayerUp();
            FadeIn();
        }

        public void Hide()
        {
            is_hiding = true;
            TelteLor.InputModule.LayerDown();
            FadeOut();
        }

        private void OnFadeEnd( bool is_fade_out )
        {
            if( is_fade_out )
                Destroy( gameObject );
        }

        public override void Update()
        {
            base.Update();

            if( TelteLor.InputModule.SingleTouchDown() != null )
                TelteLor.Audio.SoundEffectModule.PlayDefaultButtonTouch();

            // is_hiding stops later touch releases during the fade-out from calling Hide again and
            // lowering the input layer a second time.
            if( !is_hiding && TelteLor.InputModule.SingleTouchUp() != null )
                Hide();
        }

        static public void Spawn()
        {
        }
    }
}
