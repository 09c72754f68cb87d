/*
 * A busy popup for network calls. Unless the tutorial is showing, Show turns off collisions and
 * background swipes, and Hide restores them. tutorial_on is read in Show and reused in Hide, so
 * the pair stays matched even if the tutorial toggles in between.
 */
using UnityEngine;

using TelteLor;
using TelteLor.UI;

namespace GarriNex.Popup
{
	public class UI_Popup_Networking : PopupPanel
	{
		public static UI_Popup_Networking instance;
		bool is_visible;
		bool tutorial_on;

		/// <summary>
		/// Saved in Show so that Hide restores the earlier collision state instead of forcing it
		/// on.
		/// </summary>
		public bool input_last_enable = true;

		void InitSingleton()
		{
			instance = this;
			this.gameObject.SetActive(false);
			is_visible = false;
		}

		public void Show()
		{
			this.gameObject.SetActive(true);
			is_visible = true;
			FadeIn();

			tutorial_on = GarriNex.MainUI.UI_Tutorial.instance.gameObject.activeSelf;
			if(!tutorial_on) {
				input_last_enable = InputModule.enable_collision;
				InputModule.enable_collision = false;
				if(GarriNex.MainUI.BgManager.instance != null)
				{
					GarriNex.MainUI.BgManager.instance.EnableSwipe(false);
				}
			}
		}

		public void Hide()
		{
			is_visible = false;
			FadeOut();

			if(!tutorial_on) {
				InputModule.enable_collision = input_last_enable;
				if(GarriNex.MainUI.BgManager.instance != null)
				{
					GarriNex.MainUI.BgManager.instance.EnableSwipe(true);
				}
			}
		}

		public bool IsVisible()
		{
			return is_visible;
		}
		
		void OnFadeEnd(bool is_fade_out)
		{
			if ( is_fade_out )
				this.gameObject.SetActive(false);
		}
	}
}
