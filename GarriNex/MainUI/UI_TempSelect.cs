/*
 * A two-button popup that opens either the guardian book or the guardian mix screen and then hides
 * itself; InitSingleton sets the static instance and wires the buttons by method name.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;

namespace GarriNex.MainUI
{
	public class UI_TempSelect : PopupPanel
	{
		public static UI_TempSelect instance;
		public ButtonControl btn_select1, btn_select2;

		void InitSingleton()
		{
			instance = this;

			gameObject.SetActive(false);

			btn_select1.SetCallback(gameObject, "OnBtnSelect1");
			btn_select2.SetCallback(gameObject, "OnBtnSelect2");
		}

		public void Show()
		{
			gameObject.SetActive(true);
			FadeIn();
		}

		/// <summary>
		/// Hides at once, without a fade-out.
		/// </summary>
		public void Hide()
		{
			gameObject.SetActive(false);
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out == true)
			{
				gameObject.SetActive(false);
			}
		}

		void OnBtnSelect1()
		{
			UI_GuardianBook.instance.Show();
			Hide();
		}

		void OnBtnSelect2()
		{
			UI_GuardianMix.instance.Show();
			Hide();
		}
	}
}
