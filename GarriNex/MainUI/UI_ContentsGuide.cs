/*
 * Builds a popup that shows help-guide categories as an expandable tree inside a scroll board, and
 * attaches a description panel under a selected row whose guide data has ishelp set to 1.
 * RefreshDatas builds and caches the top-level rows in list_category, and it flattens the whole
 * tree, depth first, into the base class's items array. Each row creates its own child rows only
 * when it is expanded. Clicking a row calls OnSelChanged or OnSameSelClicked, which expand or
 * collapse it, move the shared selection frame and description panel, and ask the scroll board to
 * scroll a row to the top. ShowDirectGuide calls Show first, so list_category exists before its
 * nested lookups run.
 */
using UnityEngine;
using GarriNex.SandBox;
using TelteLor.UI;
using TelteLor;
using TelteLor.Scene;
using System.Collections.Generic;

namespace GarriNex.MainUI
{
	[RequireComponent(typeof(PopupPanel))]
	public class UI_ContentsGuide : ScrollBoardControl
	{//{{{
		// Guide categories (the first ShowDirectGuide argument): the smithy pages are 11 and 13,
		// and 12 and 14 once "guardian_evolve" is applied (UI_Popup_Decompose, UI_SocketWork).
		public enum SELECT_GUIDE { SMITHY = 11, ENCHANT = 12, SMITHY_SOCKET = 13, SOCKET_ENCHANT = 14 }
		public enum SMITHY { ENCHANTMENT_FOR_EQUIP = 1, ENCHANTMENT_FOR_SOCKET = 1, OPTION_CHANGE = 2 }
		public enum SMITHY_EQUIP { ENHANCE = 1 }
		public enum SMITHY_SOCKET { ENHANCE = 2, CHANGE_OPTION = 3 }
		public enum eGuideList { RUNE_DROP = 7 }
		public enum BtnType { RUNE_SLOT_EXPAND = 1 }
		public static UI_ContentsGuide _instance;
		/// <summary>
		/// The first access clones the prefab from Resources, attaches it to the camera, activates
		/// it and runs InitSingleton, which deactivates it again. If the prefab has no
		/// UI_ContentsGuide component, _instance stays null, so this returns null and the next
		/// access clones the prefab again.
		/// </summary>
		public static UI_ContentsGuide instance {
			get {
				if (_instance == null)
				{
					GameObject prefab_obj = Instantiate(Resources.Load("ui/UI_ContentsGuide", typeof(GameObject))) as GameObject;
					_instance = prefab_obj.GetComponent<UI_ContentsGuide>();
					if (_instance != null)
					{
						MainUI_AttachData.AttachToCamera(_instance);
						prefab_obj.SetActive(true);
						_instance.SendMessage("InitSingleton");
					}
				}

				return _instance;
			}
		}

		public ButtonControl btn_close;
		public UI_ContentsGuide_Row[] row_source;
		public UI_ContentsGuide_Desc desc;
		public ThreeDivFrame frame_select_slot;
		public TextLabel txt_sub_title;

		private PopupPanel popup_panel;
		private UI_ContentsGuide_Row selected_row;
		private UI_ContentsGuide_Row down_row;
		private bool from_option = false;
		private List<UI_ContentsGuide_Row> list_category = new List<UI_ContentsGuide_Row>();

		/// <summary>
		/// The category data is built here, before any row is made. The template rows in row_source
		/// are hidden so that only the pooled clones made by MakeRow appear in the list. The close
		/// button is also made the popup's back-button target.
		/// </summary>
		private void InitSingleton() {//{{{
			RefContentsGuide.GetInstance().MakeCategoryData();

			popup_panel = GetComponent<PopupPanel>();

			gameObject.SetActive(false);

			foreach (UI_ContentsGuide_Row row in row_source)
				HideItem(row.transform);

			btn_close.SetCallback(gameObject, "OnBtnClose");
			popup_panel.synced_back_button = btn_close;
		}//}}}

		/// <summary>
		/// When option is true, the guide was opened from the options screen. Hide then restores
		/// the bottom HUD and reopens UI_Option, and OnSelChanged scrolls to the root category
		/// instead of to the clicked row. RefreshDatas must fill items before PostBuildItemList
		/// lays them out.
		/// </summary>
		public void Show(bool option)
		{//{{{
			this.from_option = option;

			RefreshDatas();
			base.PostBuildItemList();
								
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, InputModule.layer);
			gameObject.SetActive(true);
			popup_panel.FadeIn();

			if (txt_sub_title != null)
			{
				txt_sub_title.SetText(MultiLangTable.GetString("HELP_GUIDE_SUB_TITLE_1"));
			}

			if (option)
			{
				BgManager.HideMainHud_Bottom();
			}
		}//}}}

		/// <summary>
		/// Each nonzero category selects, and so expands, the matching child of the row picked at
		/// the previous depth. For example, (11, 1) selects the top row whose category1 is 11, then
		/// its child whose category2 is 1. A later nonzero level relies on the earlier level having
		/// matched a row.
		/// </summary>
		public void ShowDirectGuide(int category1, int category2, int category3 = 0, int category4 = 0)
		{//{{{
			this.Show(false);

			UI_ContentsGuide_Row row = null;
			if (category1 > 0)
			{
				row = SelectChildRow(list_category, 1, category1);

				if (category2 > 0)
				{
					row = SelectChildRow(row.list_child_row, 2, category2);

					if (category3 > 0)
					{
						row = SelectChildRow(row.list_child_row, 3, category3);

						if (category4 > 0)
						{
							SelectChildRow(row.list_child_row, 4, category4);
						}
					}
				}
			}

			if (txt_sub_title != null)
			{
				txt_sub_title.SetText(MultiLangTable.GetString("HELP_GUIDE_SUB_TITLE_2"));
			}
		}//}}}

		/// <summary>
		/// category_idx chooses which field (category1 to category4) is compared with
		/// open_category. The first matching row is selected through OnSelChanged and returned. An
		/// empty list, no match, or an index outside 1 to 4 returns null.
		/// </summary>
		public UI_ContentsGuide_Row SelectChildRow(List<UI_ContentsGuide_Row> list_child, int category_idx, int open_category)
		{//{{{
			foreach (UI_ContentsGuide_Row row in list_child)
			{
				int row_category = 0;
				switch (category_idx)
				{
				case 1: row_category = row.GetRefData().ref_guide_data.category1; break;
				case 2: row_category = row.GetRefData().ref_guide_data.category2; break;
				case 3: row_category = row.GetRefData().ref_guide_data.category3; break;
				case 4: row_category = row.GetRefData().ref_guide_data.category4; break;
				default: return null;
				}

				if (row_category == open_category)
				{
					this.OnSelChanged(row);

					return row;
				}
			}

			return null;
		}//}}}

		/// <summary>
		/// The selection frame is moved back under scroll_root so it is no longer a child of a row
		/// that RemoveAllItems despawns. From the options screen, closing also restores the bottom
		/// HUD and reopens UI_Option.
		/// </summary>
		public void Hide()
		{//{{{
			frame_select_slot.transform.parent = scroll_root.transform;
			frame_select_slot.transform.localPosition = Vector3.zero;
			HideItem(desc.transform);
			RemoveAllItems();
			InputModule.LayerDown();
			popup_panel.FadeOut();

			if (from_option)
			{
				BgManager.ShowMainHud_Bottom();
				UI_Option.instance.Show();
			}
		}//}}}

		/// <summary>
		/// The object stays active until the fade-out finishes, and is deactivated only then.
		/// </summary>
		private void OnFadeEnd(bool is_fade_out)
		{//{{{
			if (is_fade_out)
				gameObject.SetActive(false);
		}//}}}

		private void OnBtnClose(ButtonControl b)
		{//{{{
			Hide();
		}//}}}

		/// <summary>
		/// depth_type is 1-based and indexes row_source; out-of-range depths return null.
		/// </summary>
		public UI_ContentsGuide_Row MakeRow(int depth_type)
		{//{{{
			// The check covers both 0 and values above the template count. Callers at depths 1 and
			// depth+1 call Setup on the result without a null check, so every depth in the guide
			// data needs a template.
			if (row_source.Length >= depth_type && depth_type > 0)
			{
				Transform new_obj = Pool.Spawn(row_source[depth_type - 1].transform);
				new_obj.gameObject.SetActive(true);
				ChildAttachData.AttachToParent(scroll_root, new_obj);

				UI_ContentsGuide_Row row = new_obj.GetComponent<UI_ContentsGuide_Row>();
				row.owner = this;

				return row;
			}

			return null;
		}//}}}

		/// <summary>
		/// Pre-order traversal puts each parent before its children, which matches the
		/// top-to-bottom display order.
		/// </summary>
		private void AddItemList(List<UI_ContentsGuide_Row> item_list, UI_ContentsGuide_Row row)
		{//{{{
			item_list.Add(row);

			foreach (UI_ContentsGuide_Row child_row in row.list_child_row)
			{
				AddItemList(item_list, child_row);
			}
		}//}}}

		/// <summary>
		/// list_category is rebuilt only when it is empty, that is, on first show or after
		/// RemoveAllItems. Expanded children persist in each row's list_child_row, so open branches
		/// survive this refresh. Top rows are sorted by guide_ref_id, and items is replaced on
		/// every call.
		/// </summary>
		private void RefreshDatas()
		{//{{{
			HideItem(desc.transform);

			List<UI_ContentsGuide_Row> list_item = new List<UI_ContentsGuide_Row>();
			if (list_category.Count == 0)
			{
				RefContentsGuide.ContentsGuideData[] category_list = RefContentsGuide.GetInstance().GetCategoryData(1, string.Empty);
				for (int idx = 0; idx < category_list.Length; idx++)
				{
					UI_ContentsGuide_Row category_row = MakeRow(1);
					category_row.Setup(category_list[idx], 1);
					list_category.Add(category_row);
				}
				list_category.Sort(new ComparerItemByRefId());
			}
			foreach (UI_ContentsGuide_Row category_row in list_category)
			{
				AddItemList(list_item, category_row);
			}

			items = list_item.ToArray();
		}//}}}

		/// <summary>
		/// ClearChildRow only empties the lists. The actual despawning happens through items, which
		/// RefreshDatas filled with every visible row, so it must run before items is set to null.
		/// After this, the next RefreshDatas rebuilds the category rows from data.
		/// </summary>
		public override void RemoveAllItems()
		{//{{{
			selected_row = null;

			foreach (UI_ContentsGuide_Row row in list_category)
			{
				row.ClearChildRow();
			}
			list_category.Clear();

			if (init_scroll_pos_set)
			{
				scroll_root.localPosition = new Vector3(scroll_root.localPosition.x, init_scroll_pos, scroll_root.localPosition.z);
			}
			this.smooth_scroll = false;
			force_scroll_to_item = null;

			if (items != null)
			{
				foreach (ScrollBoardItem item in items)
					Pool.Despawn(item.transform);

				items = null;
				base.PostBuildItemList();
			}
		}//}}}

		/// <summary>
		/// Despawns the rows in list_child and all their descendants, depth first, but only rows
		/// present in the current items array. The lists are left intact, so callers follow this
		/// with ClearChildRow.
		/// </summary>
		public void RemoveChildItems(List<UI_ContentsGuide_Row> list_child)
		{//{{{
			foreach (UI_ContentsGuide_Row row in list_child)
			{
				RemoveChildItems(row.list_child_row);
			}

			if (items != null)
			{
				foreach (ScrollBoardItem item in items)
				{
					if (list_child.Contains(item as UI_ContentsGuide_Row))
					{
						Pool.Despawn(item.transform);
					}
				}
			}
		}//}}}

		/// <summary>
		/// Despawns remove_row itself along with its whole subtree.
		/// </summary>
		public void RemoveChildItems(UI_ContentsGuide_Row remove_row)
		{//{{{
			RemoveChildItems(remove_row.list_child_row);

			if (items != null)
			{
				foreach (ScrollBoardItem item in items)
				{
					if (remove_row == item as UI_ContentsGuide_Row)
					{
						Pool.Despawn(item.transform);
					}
				}
			}
		}//}}}

		/// <summary>
		/// Records the row whose collider is the one the touch started on. It returns early when
		/// there are no items, when the touch is outside the clipper, or when the touch hit no
		/// collider.
		/// </summary>
		protected override void OnTouchDown()
		{
			if (items == null)
				return;

			if (!clipper.IsTouchInside(first_touch))
				return;

			// 스크롤 중에 터치로 멈춘 경우인지 판단함
			if (col_start == null)
				return;

			if (down_row != null)
				down_row = null;

			foreach (UI_ContentsGuide_Row row in items)
			{
				if (row.col == col_start)
				{
					down_row = row;
				}
			}
		}

		protected override void OnTouchUp()
		{
			// 길게 누르지 않은 것으로 간주함
			if (down_row != null)
				down_row = null;
		}

		// 아이템을 클릭한 경우
		protected override void Process_ItemClick(TouchData touch)
		{//{{{
			if (items == null)
				return;

			Collider hit = InputModule.HitCollider(touch.pos);
			if (col_start == null || hit != col_start)
				return;

			if (!clipper.IsTouchInside(touch))
				return;

			UI_ContentsGuide_Row new_row = null;
			foreach (UI_ContentsGuide_Row row in items)
			{
				if (row.col == hit)
				{
					new_row = row;
					break;
				}
			}

			if (new_row == null)
				return;

			// 새로운 아이템 선택
			if (new_row != selected_row)
			{
				this.OnSelChanged(new_row);
			}
			// 기존 아이템 재선택
			else
			{
				this.OnSameSelClicked();
			}
		}//}}}

		/// <summary>
		/// Toggles the row. If it already has children, they are despawned and cleared, which
		/// collapses it; otherwise AttachChildRow creates them. RemoveChildItems must run before
		/// ClearChildRow because it walks list_child_row. For example, clicking an expanded row
		/// with 3 children despawns those 3, and clicking it again rebuilds 3 from data.
		/// </summary>
		public void OnSelChanged(UI_ContentsGuide_Row new_row)
		{//{{{
			if (selected_row != null)
			{
				selected_row.DetachDesc();
			}

			if (selected_row != null)
			{
				selected_row.OnDeselected();
				selected_row = null;
			}

			HideItem(desc.transform);

			frame_select_slot.transform.parent = scroll_root.transform;
			frame_select_slot.transform.localPosition = Vector3.zero;

			if(new_row.list_child_row.Count > 0)
			{
				RemoveChildItems(new_row.list_child_row);
				new_row.ClearChildRow();
			}
			else
			{
				new_row.AttachChildRow();
			}

			RefreshDatas();
			selected_item = selected_row = new_row;
			selected_row.select = frame_select_slot;

			frame_select_slot.transform.parent = selected_row.transform;
			frame_select_slot.transform.localPosition = Vector3.zero;
			frame_select_slot.transform.localRotation = Quaternion.identity;

			if (from_option)
			{
				// 옵션에서 호출한 상황이면, 0번 카테고리로 스크롤을 이동시킨 후 훅 튀어가도록 함
				UI_ContentsGuide_Row row = selected_row;
				// Walks parent_row links up to the top-level category, so the scroll target is the
				// root of the selected branch.
				while (row.parent_row != null)
				{
					row = row.parent_row;
				}

				force_scroll_to_item = row;
			}
			else
			{
				force_scroll_to_item = new_row;
			}
			force_scroll_to_top = true;
			scroll_end_over = true;
			MarkRearrange();

			new_row.OnSelected();

			// The description panel is shown only when ishelp is 1. The row's height grows by the
			// panel's height, and the panel fades in at the row's ref_desc_local_pos.
			if (new_row.GetRefData().ref_guide_data.ishelp == 1)
			{
				desc.Setup(selected_row);
				selected_row.AttachDesc(desc);
				desc.transform.localPosition = selected_row.ref_desc_local_pos;
				desc.SetFadeOut();
				desc.FadeIn();
			}
		}//}}}

		/// <summary>
		/// Collapses the selected row, removes its description and highlight, clears the selection,
		/// and scrolls back to its top-level ancestor.
		/// </summary>
		protected override void OnSameSelClicked()
		{//{{{
			// 선택되어 있지 않으면 오류
			if (selected_row == null)
				return;

			HideItem(desc.transform);
			selected_row.DetachDesc();
			selected_row.OnDeselected();

			frame_select_slot.transform.parent = scroll_root.transform;
			frame_select_slot.transform.localPosition = Vector3.zero;

			RemoveChildItems(selected_row.list_child_row);
			selected_row.ClearChildRow();

			RefreshDatas();

			// 최상위 카테고리로 스크롤을 이동시킨 후 훅 튀어가도록 함
			UI_ContentsGuide_Row row = selected_row;
			while (row.parent_row != null)
			{
				row = row.parent_row;
			}

			force_scroll_to_item = row;
			selected_row = null;
			force_scroll_to_top = true;
			scroll_end_over = true;
			MarkRearrange();
		}//}}}

		public override void Update()
		{//{{{
			base.Update();
		}//}}}

		public class ComparerItemByRefId : IComparer<UI_ContentsGuide_Row>
		{
			/// <summary>
			/// Orders rows by ascending guide_ref_id. Equal ids return 0, and List.Sort is not
			/// stable, so their relative order is not fixed.
			/// </summary>
			public int Compare(UI_ContentsGuide_Row r1, UI_ContentsGuide_Row r2)
			{//{{{
				if (r1.GetRefData().ref_guide_data.guide_ref_id > r2.GetRefData().ref_guide_data.guide_ref_id)
					return 1;
				else if (r1.GetRefData().ref_guide_data.guide_ref_id < r2.GetRefData().ref_guide_data.guide_ref_id)
					return -1;

				return 0;
			}//}}}
		}
	}//}}}
}
