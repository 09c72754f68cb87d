/*
 * A book-selection popup. Show raises the input layer, swaps the background colliders to the book
 * ones, hides the character and leader guardian models, and schedules the content to appear
 * show_time seconds later. Update then reveals and fades in the content. Hide and the back button
 * undo these changes.
 */
using UnityEngine;

using TelteLor;
using TelteLor.UI;

namespace GarriNex.MainUI
{
	public class UI_SelectBook : PopupPanel
	{
		public static UI_SelectBook instance;
		public ButtonControl btn_back;
		public Transform tr_root;

		public float show_time = 0.8f;

		/// <summary>
		/// Time.time at which the content appears; 0 means no reveal is pending.
		/// </summary>
		public float next_time;

		void InitSingleton()
		{
			instance = this;

			gameObject.SetActive(false);

			btn_back.SetCallback(gameObject, "OnBtnBack");
		}

		public override void Update()
		{
			base.Update();

			// Resetting next_time to 0 makes the reveal run only once instead of every frame.
			if (next_time != 0 && next_time < Time.time)
			{
				tr_root.gameObject.SetActive(true);
				FadeIn();

				next_time = 0;
			}
		}

		public void Show()
		{
			gameObject.SetActive(true);
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, InputModule.layer);

			tr_root.gameObject.SetActive(false);
			next_time = Time.time + show_time;

			BgManager.instance.col_craft.gameObject.SetActive(false);
			BgManager.instance.col_chest.gameObject.SetActive(false);
			BgManager.instance.col_mix_book.gameObject.SetActive(true);
			BgManager.instance.col_info_book.gameObject.SetActive(true);

			MainControl.instance.GetCharModel().gameObject.SetActive(false);
			if (MainControl.instance.GetLeaderGuardianModel() != null)
			{
				MainControl.instance.GetLeaderGuardianModel().gameObject.SetActive(false);
			}
		}

		public void Hide()
		{
			// Restores the state directly without fading and lowers the input layer that Show
			// raised.
			AlphaFader.PopLocalBackButtonDepth(btn_back);
			InputModule.LayerDown();
			
			BgManager.instance.col_craft.gameObject.SetActive(true);
			BgManager.instance.col_chest.gameObject.SetActive(true);
			BgManager.instance.col_mix_book.gameObject.SetActive(false);
			BgManager.instance.col_info_book.gameObject.SetActive(false);

			MainControl.instance.GetCharModel().gameObject.SetActive(true);
			if (MainControl.instance.GetLeaderGuardianModel() != null)
			{
				MainControl.instance.GetLeaderGuardianModel().gameObject.SetActive(true);
			}			
			gameObject.SetActive(false);
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out == true)
			{
				gameObject.SetActive(false);
				
			}
		}

		void OnBtnBack()
		{
			// Moves back to the house before hiding, then restores the bottom HUD.
			BgManager.instance.MoveToHouse(false);
			Hide();

			BgManager.ShowMainHud_Bottom();
		}
	}
}
