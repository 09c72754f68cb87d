/*
 * Shows a popup that lists the three character classes for switching or buying. InitData builds
 * one row per class, skipping the current character's class: owned classes get Setup_Select and
 * the rest get Setup_Create. Selecting a row moves the shared buy or select panel under it and
 * makes the row taller. Show raises the input layer, and the end of Hide's fade-out lowers it
 * again.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.MainUI
{
	using TelteLor;
	using TelteLor.MiniJSON;
	using TelteLor.UI;
	using TelteLor.Scene;

	using GarriNex.SandBox;

	public class UI_CharSelect : ScrollBoardControl
	{
		public UI_CharSelect_Item item_source;
		public UI_CharSelect_Desc_Buy item_desc_buy;
		public UI_CharSelect_Desc_Select item_desc_select;
		public ButtonControl btn_close;
		PopupPanel popup_panel;

		public static UI_CharSelect instance;

		void InitData() {
			btn_close.SetCallback(this.gameObject, "OnBtnClose");
			HideItem(new Transform[] {item_source.transform, item_desc_buy.transform, item_desc_select.transform});

			this.RemoveAllItems();

			var gui = GarriNexSandBox.instance.GetGameUserInfo();
			var board_item_list = new List<UI_CharSelect_Item>();

			var cur_char = gui.GetCurCharacter();

			// Classes run from 1 to 3. For example, owning a current warrior and an archer gives
			// two rows: the archer to select and class 3 to create.
			for(int i=1; i<4; ++i ) {
				var find_char = gui.FindCharacterByClass(i);
				if(find_char != null && find_char == cur_char) {
					continue;
				}

				var item_go = UnityEngine.Object.Instantiate(item_source.gameObject) as UnityEngine.GameObject;
				item_go.SetActive(true);
				ChildAttachData.AttachToParent(scroll_root, item_go);

				var board_item = item_go.GetComponent<UI_CharSelect_Item>();
				board_item.owner = this;

				if(find_char != null) {
					board_item.Setup_Select(find_char);
				} else {
					board_item.Setup_Create(i);
				}
				board_item_list.Add(board_item);
			}
			this.items = board_item_list.ToArray ();

			PostBuildItemList();
		}

	    protected override void OnSelChanged(ScrollBoardItem new_item) {
			if(this.selected_item) {
				this.selected_item.OnDeselected();
				(this.selected_item as UI_CharSelect_Item).DetachDesc();
			}

			new_item.OnSelected();
			this.selected_item = new_item;

			var ci = (new_item as UI_CharSelect_Item);

			// Both panels are hidden first so only the matching one shows. Owned rows get the
			// select panel; other rows get the buy panel for their class.
			HideItem(new Transform[] {item_desc_buy.transform, item_desc_select.transform});

			if(ci.char_info != null) {
				item_desc_select.gameObject.SetActive(true);
				ChildAttachData.AttachToParent(new_item.transform, item_desc_select.gameObject);
				item_desc_select.Setup(ci.char_info);
				// SetFadeOut followed by FadeIn restarts the fade from transparent, even when the
				// same panel was already showing.
				item_desc_select.SetFadeOut();
				item_desc_select.FadeIn();
				(new_item as UI_CharSelect_Item).AttachDesc(item_desc_select);
			} else {
				item_desc_buy.gameObject.SetActive(true);
				ChildAttachData.AttachToParent(new_item.transform, item_desc_buy.gameObject);
				item_desc_buy.Setup(ci.char_type);
				item_desc_buy.SetFadeOut();
				item_desc_buy.FadeIn();
				(new_item as UI_CharSelect_Item).AttachDesc(item_desc_buy);
			}

			// Asks the base scroll board to bring the selected row to the top.
			this.force_scroll_to_item = new_item;
			this.force_scroll_to_top = true;
	    }

		public void Show() {
			this.gameObject.SetActive(true);

			InitData();

			this.popup_panel.FadeIn();

			InputModule.LayerUp();
			BaseControl.SetInputLayer(this.transform, InputModule.layer);

			BgManager.HideMainHud_Bottom();
		}

		public void Hide() {
			this.popup_panel.FadeOut();
			BgManager.ShowMainHud_Bottom();
		}

		public void RefreshList() {
			this.InitData();
		}

		/// <summary>
		/// Only the end of a fade-out lowers the input layer raised in Show and deactivates the
		/// popup.
		/// </summary>
		void OnFadeEnd(bool is_fade_out) {
			if(is_fade_out) {
				InputModule.LayerDown();
				this.gameObject.SetActive(false);
			}
		}

		void OnBtnClose(ButtonControl b) {
			Hide();
			BgManager.ShowMainHud_Bottom();
		}

		void InitSingleton() {
			instance = this;
			this.popup_panel = this.GetComponent<PopupPanel>();
			this.gameObject.SetActive(false);
		}
	}
}
