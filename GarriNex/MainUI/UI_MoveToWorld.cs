/*
 * World shortcut whose click opens the normal stage screen with false, where the event shortcut
 * passes true. It uses an assigned child button rather than a ButtonControl required on itself.
 */
using TelteLor.UI;
using GarriNex.SandBox;
using GarriNex.Popup; using TelteLor;
using UnityEngine;

namespace GarriNex.MainUI
{
	public class UI_MoveToWorld : PopupPanel {
		public static UI_MoveToWorld instance;

		public ButtonControl btn;
		
        /// <summary>
        /// The callback is bound on the assigned btn field, so btn must be set before this runs.
        /// </summary>
        private void InitSingleton()
        {
            instance = this;
            gameObject.SetActive(false);
			btn.SetCallback(gameObject, "OnBtnClick");
        }

        public void Show()
        {
            gameObject.SetActive(true);
            FadeIn();
        }

        public void Hide()
        {
            FadeOut();
        }

        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
        }

		private void OnBtnClick(ButtonControl b)
        {
            GarriNex.MainUI.UI_Stage_Normal.instance.Show(false);
        }
	}
}
