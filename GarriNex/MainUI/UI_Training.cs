/*
 * Training popup with a skill view and a talent view behind tabs. Show activates it, restores the
 * last tab, refreshes both views, saves the input layer and raises it by one, then fades in.
 * OnFadeEnd restores the saved layer after a fade-out, and closing also ends background training
 * and brings back the bottom HUD.
 */
using UnityEngine;

using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.SandBox;


namespace GarriNex.MainUI
{
	public class UI_Training : PopupPanel
	{
		public UI_Training_Skill skill;
		public UI_Training_Talent talent;

		public UI_Training_Result result;

		public TelteLor.UI.ButtonControl btn_close;
		public UI_TabButton[] btn_tabs;
		public GameObject alram_obj; // for Newbie Guide

		// 설정 변수
		private int prev_layer;
		private int cur_tab;

		// Instance
		public static UI_Training instance;

		/// <summary>
		/// Registers the singleton and starts hidden; the buttons call back into this object by
		/// method name.
		/// </summary>
		void InitSingleton()
		{
			instance = this;

			this.gameObject.SetActive(false);

			btn_close.SetCallback(gameObject, "OnBtnClose");
			foreach(UI_TabButton t in btn_tabs)
			{
				t.SetCallback(gameObject, "OnBtnTab");
			}
		}

		public void Show()
		{	
			this.gameObject.SetActive(true);
			SetTab(cur_tab);

			// skill 그리기 및 마무리 작업 ( 참조크기 오링이 날 수 있어서, garden쪽보다도 나중으로 )
			skill.OnShow();
			talent.OnShow();

			result.gameObject.SetActive(false); // 결과창을 나타내지 않는다.

			// The previous layer is saved so OnFadeEnd restores that exact value instead of
			// decrementing.
			prev_layer = InputModule.layer;
			InputModule.layer = prev_layer + 1;
			BaseControl.SetInputLayer(transform, InputModule.layer);

			FadeIn();

			BgManager.HideMainHud_Bottom();
		}

		public void Hide()
		{
			result.gameObject.SetActive(false);

			FadeOut();
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
			{
				this.gameObject.SetActive(false);
				InputModule.layer = prev_layer;
			}
		}

		// 이벤트 콜백들...	
		void OnBtnClose(ButtonControl b)
		{
			Hide();

			BgManager.instance.End_Training();

			BgManager.ShowMainHud_Bottom();
		}

		void OnBtnTab(UI_TabButton t)
		{
			SetTab(t.index);
		}

		/// <summary>
		/// Tab 0 shows the skill view; any other index shows the talent view. Only the button at
		/// index c is checked.
		/// </summary>
		private void SetTab(int c)
		{
			cur_tab = c;

			for(int i = 0; i < btn_tabs.Length; i++)
			{
				btn_tabs[i].SetCheck(c == i);
			}

			if(cur_tab == 0)
			{
				skill.gameObject.SetActive(true);
				talent.gameObject.SetActive(false);
			}
			else
			{
				skill.gameObject.SetActive(false);
				talent.gameObject.SetActive(true);
			}
		}

		public void OnGetAlramInfo()
		{

		}
	}
}
