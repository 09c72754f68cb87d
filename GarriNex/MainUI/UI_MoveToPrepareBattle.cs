/*
 * Battle-preparation shortcut that fades in and out like the other main-menu shortcuts and hides
 * the main HUD through BgManager when clicked.
 */
using TelteLor.Scene;
using TelteLor.UI;
using UnityEngine;

namespace GarriNex.MainUI
{
	[RequireComponent(typeof(ButtonControl))]
	public class UI_MoveToPrepareBattle : PopupPanel {
		public static UI_MoveToPrepareBattle instance;

		#region init and update
		private void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
			GetComponent<ButtonControl>().SetCallback(gameObject, "OnBtnClick");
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
		
		/// <summary>
		/// The GameObject is deactivated only after a fade-out, so the fade can play to the end.
		/// </summary>
		private void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}

		#endregion

		private void OnBtnClick(ButtonControl b)
		{
            BgManager.HideMainHud();
		}
	}
}
