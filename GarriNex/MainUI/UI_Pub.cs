/*
 * Popup panel that, when shown, lets the player either touch through to the PvP panel when
 * ContentConfig.pvp is set, or only read a description otherwise; Hide just fades it out.
 */
using UnityEngine;
using GarriNex.SandBox;
using TelteLor.UI;
using TelteLor;

namespace GarriNex.MainUI
{
	public class UI_Pub : PopupPanel
	{
		public static UI_Pub instance;

		public TextLabel txt_desc;
		public ButtonControl btn_touch;
		
		void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);

			btn_touch.SetCallback(gameObject, "OnBtnTouch");
		}
		
		public void Show()
		{
			gameObject.SetActive(true);
			FadeIn();
			// Exactly one of the text and the button is shown, never both.
			if (ContentConfig.pvp)
			{
				txt_desc.gameObject.SetActive(false);
				btn_touch.gameObject.SetActive(true);
            }
            else
            {
				txt_desc.gameObject.SetActive(true);
				btn_touch.gameObject.SetActive(false);
			}
		}
		
		public void Hide()
		{
			FadeOut();
		}
		
		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}
		
		void OnBtnTouch(ButtonControl b)
		{
			UI_PvP.instance.Show();
		}
	}
}
