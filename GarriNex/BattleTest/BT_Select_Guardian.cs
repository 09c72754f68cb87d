/*
 * Scrolling picker that lists every guardian in the RefGuardian table, built as book guardians at
 * guardian_level and guardian_enchanted_level and sorted by grade and then name, in pooled rows of
 * slots. The list is built on the first Show and reused after that. A touch presses the slot under
 * it. A click that starts and ends on the same slot collider selects that slot and attaches the
 * description under its row, or clears the selection if the slot was already selected. Create
 * passes the selected guardian to BT_Control.SetupGuardian.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.UI;
using TelteLor.Scene;

using GarriNex.SandBox;
using GarriNex.MainUI;

namespace GarriNex.BattleTest
{
	[RequireComponent( typeof(PopupPanel) )]
	public class BT_Select_Guardian : ScrollBoardControl
	{
		public static BT_Select_Guardian instance;

		public ButtonControl btn_create, btn_cancel;

		public UI_Guardian_Row row_source;
		public UI_Guardian_Desc desc;

		/// <summary>
		/// Orders by grade ascending, then by name using String.Compare, which is
		/// culture-sensitive.
		/// </summary>
		public class CompareGuardian : IComparer<Guardian>
		{
			public CompareGuardian() {}

			public int Compare(Guardian a, Guardian b)
			{
				if (a.GetGrade() < b.GetGrade())
				{
					return -1;
				}
				else if (a.GetGrade() > b.GetGrade())
				{
					return 1;
				}
				else
				{
					return String.Compare(a.GetName(), b.GetName());
				}
			}
		}

		private PopupPanel popup_panel;

		/// <summary>
		/// Create uses selected_slot_item; selected_row holds the description panel while a slot is
		/// selected; down_item is the slot currently pressed.
		/// </summary>
		private UI_Guardian_Item selected_slot_item = null;
		private UI_Guardian_Row selected_row = null;
		private UI_Guardian_Item down_item = null;

		/// <summary>
		/// Read only when the list is built, so changes made after the first Show do not affect the
		/// guardians shown.
		/// </summary>
		public int guardian_level = 0;
		public int guardian_enchanted_level = 0;

		private bool init_data = false;

		public BT_Select_Guardian()
		{}

		private void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);

			popup_panel = GetComponent<PopupPanel>();

			btn_create.SetCallback( gameObject, "OnBtnCreate" );
			btn_cancel.SetCallback( gameObject, "OnBtnCancel" );

			desc.SetDescType( UI_Guardian_Desc.GuardianDescType.Book );

			init_data = false;

			Clipper.Setup_R ( this.scroll_root.gameObject, clipper );
		}

		public void Show()
		{
			if ( !init_data )
			{
				RefreshDatas();

				init_data = true;
			}

			InputModule.LayerUp();
			BaseControl.SetInputLayer( this.transform, InputModule.layer );
			gameObject.SetActive( true );

			popup_panel.FadeIn();
		}

		public void Hide()
		{
			InputModule.LayerDown();
			popup_panel.FadeOut();
		}



		private void OnFadeEnd ( bool is_fade_out )
		{
			if ( is_fade_out )
			{
				gameObject.SetActive( false );
			}
		}

		private void OnBtnCancel ( ButtonControl b )
		{
			Hide();
		}

		private void OnBtnCreate ( ButtonControl b )
		{
			if ( selected_slot_item == null )
			{
				return;
			}

			BT_Control.instance.SetupGuardian( selected_slot_item.GetGuardian() );

			Hide();
		}





		private UI_Guardian_Row MakeRow ( )
		{
			// Rows come from Pool and go back through Pool.Despawn in RemoveAllItems.
			Transform t = Pool.Spawn( row_source.transform );
			t.gameObject.SetActive( true );

			ChildAttachData.AttachToParent( scroll_root, t );

			UI_Guardian_Row row = t.GetComponent<UI_Guardian_Row>();
			row.owner = this;

			return row;
		}

		private Guardian[] MakeData ( )
		{
			List<Guardian> all = new List<Guardian>();

			foreach ( RefGuardian.RefGuardian_Record rr in RefGuardian.GetInstance()._table_data.Values )
			{
				Guardian g = new Guardian();
				g.MakeForBook ( (int)rr.ref_id, guardian_level, guardian_enchanted_level );

				all.Add( g );
			}

			all.Sort( new CompareGuardian() );

			return all.ToArray();
		}

		private void RefreshDatas()
		{
			HideItem( row_source.transform );
			HideItem( desc.transform );

			RemoveAllItems();

			Guardian[] gds = MakeData();

			// Rows needed for all guardians: 10 guardians at 4 slots a row give ceil(2.5) = 3
			// rows, and the last row hides its final 2 slots.
			int r_cnt = (int)Mathf.Ceil ( (float)gds.Length / (float)row_source.slots.Length );

			List<UI_Guardian_Row> rows = new List<UI_Guardian_Row>();

			for ( int i = 0 ; i < r_cnt ; i++ )
			{
				UI_Guardian_Row row = MakeRow ();

				for ( int j = 0 ; j < row_source.slots.Length ; j++ )
				{
					int index = i * row_source.slots.Length + j;

					if ( index >= gds.Length )
					{
						row.slots[j].gameObject.SetActive(false);
					}
					else
					{
						row.slots[j].gameObject.SetActive( true );

						bool is_new = UserGuardianBook.instance.Check ( gds[index].RefId );

						row.slots[j].SetupForBook ( gds[index], is_new );
					}
				}

				rows.Add( row );
			}

			// The rows become the board's items, which the touch handlers search for slots.
			items = rows.ToArray();

			
			PostBuildItemList();
		}




		public override void RemoveAllItems()
		{
			// Clearing the selection first keeps Create from using a despawned slot.
			selected_slot_item = null;

			// The scroll returns to its start only if a start position was recorded.
			if ( init_scroll_pos_set )
				scroll_root.localPosition = new Vector3 ( scroll_root.localPosition.x, init_scroll_pos, scroll_root.localPosition.z );

			smooth_scroll = false;
			force_scroll_to_item = null;

			if ( items != null )
			{
				foreach ( ScrollBoardItem i in items )
				{
					Pool.Despawn( i.transform );
				}

				items = null;
				PostBuildItemList();
			}
		}




		override protected void OnTouchDown()
		{
			if ( items == null )
				return;

			// Ignores presses outside the clipped visible area.
			if ( !clipper.IsTouchInside ( first_touch ) )
				return;


			if ( col_start == null )
				return;


			// Releases any slot still pressed before the new one is pressed.
			if ( down_item != null )
			{
				down_item.OnUp();
				down_item = null;
			}

			foreach ( UI_Guardian_Row i in items)
			{
				foreach( UI_Guardian_Item slot in i.slots )
				{
					if ( slot.col == col_start )
					{
						down_item = slot;

						down_item.OnDown();
					}
				}
			}
		}

		override protected void OnTouchUp()
		{
			if ( down_item != null )
			{
				down_item.OnUp();
				down_item = null;
			}
		}

		override protected void Process_ItemClick( TouchData touch )
		{
			if ( items == null )
				return;

			Collider col_end = InputModule.HitCollider( touch.pos );

			// A click counts only when the touch ends on the collider it started on.
			if ( col_start == null || col_end != col_start )
				return;

			if ( !clipper.IsTouchInside ( touch ) )
				return;


			UI_Guardian_Item new_slot_item = null;
			foreach ( UI_Guardian_Row i in items)
			{
				foreach( UI_Guardian_Item slot in i.slots )
				{
					if ( slot.col == col_end )
					{
						new_slot_item = slot;

						break;
					}
				}
			}

			if ( new_slot_item == null )
				return;


			// Clicking the selected slot again toggles it off.
			if ( new_slot_item != selected_slot_item )
			{
				OnSelChanged( new_slot_item );
			}
			else
			{
				OnSameGuardianSelClicked();
			}
		}



		private void OnSelChanged ( UI_Guardian_Item new_item )
		{
			// The old row gives up the description and the old slot is deselected before the new
			// slot is marked.
			if ( selected_row != null )
			{
				selected_row.DetachDesc();
			}

			if ( selected_slot_item != null )
			{
				selected_slot_item.OnDeselected();
				selected_slot_item = null;
			}

			HideItem( desc.transform );

			selected_slot_item = new_item;
			// Keeps the base selection in step with the row, so the board scrolls that row to the
			// top.
			this.selected_item = selected_row = new_item.owner;



			this.force_scroll_to_item = selected_row;
			force_scroll_to_top = true;



			new_item.OnSelected();

			desc.Setup( selected_slot_item );
			selected_row.AttachDesc( desc );

			// Setting it faded out first makes the fade-in restart from hidden each time.
			desc.SetFadeOut();
			desc.FadeIn();
		}

		public void OnSameGuardianSelClicked()
		{
			if ( selected_row == null )
			{
				return;
			}

			if ( selected_slot_item == null )
			{
				return;
			}


			HideItem( desc.transform );

			selected_row.DetachDesc();

			selected_slot_item.OnDeselected();


			selected_slot_item = null;
			// Clears both selection fields, so Create does nothing until a new pick is made.
			this.selected_item = this.selected_row = null;

			this.force_scroll_to_item = null;
			force_scroll_to_top = true;
		}
	}
}
