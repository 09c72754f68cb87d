/*
 * Scrolling picker that lists every record in the RefMonster table, sorted by display name, as
 * instantiated BT_Select_Mob_Item rows. The list is built on the first Show and reused after that.
 * Create sends the selected record to BT_Control.SetupMonster and hides the popup; it does nothing
 * when no item is selected.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;

using GarriNex.SandBox;
using GarriNex.MainUI;

namespace GarriNex.BattleTest
{
	[RequireComponent ( typeof(PopupPanel) )]
	public class BT_Select_Mob : ScrollBoardControl
	{
		public static BT_Select_Mob instance;

		public BT_Select_Mob_Item item_source;
		public ButtonControl btn_create, btn_cancel;

		private PopupPanel popup_panel;
		private bool init_data;

		public class CompareRefMob : IComparer<RefMonster.RefMonster_Record>
		{
			public CompareRefMob() { }

			/// <summary>
			/// Compares the names RefGameText gives each ref_id with culture-sensitive
			/// String.Compare; List.Sort is not stable, so records with equal names have no fixed
			/// order.
			/// </summary>
			public int Compare(RefMonster.RefMonster_Record a, RefMonster.RefMonster_Record b)
			{
				return String.Compare( RefGameText.GetName((int)a.ref_id), RefGameText.GetName((int)b.ref_id) );
			}
		}

		public BT_Select_Mob()
			: base()
		{
		}

		private void InitSingleton()
		{
			instance = this;
			gameObject.SetActive( false );

			popup_panel = GetComponent<PopupPanel>();

			init_data = false;

			btn_create.SetCallback(gameObject, "OnBtnCreate");
			btn_cancel.SetCallback(gameObject, "OnBtnCancel");
		}

		public void Show()
		{
			// Built once; later openings keep the same items.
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

		private BT_Select_Mob_Item MakeItem()
		{
			// Each item is a fresh copy of item_source, and RefreshDatas hides item_source itself.
			GameObject n = Instantiate( item_source.gameObject ) as GameObject;
			n.SetActive(true);

			ChildAttachData.AttachToParent( scroll_root, n.transform );

			BT_Select_Mob_Item item = n.GetComponent<BT_Select_Mob_Item>();
			item.owner = this;

			return item;
		}

		private void RefreshDatas()
		{
			Clipper.Setup_R ( this.scroll_root.gameObject, clipper );

			HideItem( item_source.transform );

			// Sort by name
			List<RefMonster.RefMonster_Record> rms = new List<RefMonster.RefMonster_Record>();
			foreach ( RefMonster.RefMonster_Record i in RefMonster.instance._table_data.Values )
			{
				rms.Add(i);
			}

			rms.Sort( new CompareRefMob() );

			RefMonster.RefMonster_Record[] list = rms.ToArray();

			List<BT_Select_Mob_Item> all_item = new List<BT_Select_Mob_Item>();
			foreach ( RefMonster.RefMonster_Record i in list )
			{
				BT_Select_Mob_Item item = MakeItem();
				item.Setup( i );

				all_item.Add( item );
			}

			items = all_item.ToArray();
			PostBuildItemList();
		}

		private void OnBtnCreate ( ButtonControl b )
		{
			if ( selected_item == null )
			{
				return;
			}

			// selected_item comes from the base class; this board holds only BT_Select_Mob_Item
			// entries, so the cast holds.
			BT_Select_Mob_Item s = selected_item as BT_Select_Mob_Item;

			BT_Control.instance.SetupMonster( s.ref_mob );

			Hide();
		}

		private void OnBtnCancel ( ButtonControl b )
		{
			Hide();
		}
	}
}
