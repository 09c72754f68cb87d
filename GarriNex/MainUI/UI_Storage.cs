/*
 * The storage popup, built on the shared item grid. Show activates it, fades it in, puts it on
 * input layer 1, and runs OnShow and Check_n_Refresh. Check_n_Refresh rebuilds only when the
 * storage revision or StorageSize has changed since the last build. RefreshInventory builds rows
 * for the slot capacity, adds a slot-purchase row, fills slots in display order, and shows
 * "used/size", in red when over capacity. The description buttons break an item or withdraw it to
 * the inventory through a server request. Hide fades out and OnFadeEnd deactivates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace GarriNex.MainUI
{
public class UI_Storage : UI_ItemGrid
{
	public static UI_Storage instance;
	public TelteLor.UI.PopupPanel popup_panel; 
	public TelteLor.UI.ButtonControl btn_close;
	
	public UI_ItemGrid_Desc_Chest desc_chest;
	public UI_ItemGrid_Desc_Equip desc_equip;
	public UI_ItemGrid_Desc_Potion desc_potion;
	public UI_ItemGrid_Desc_Etc desc_etc;
	public UI_ItemGrid_Desc_Summon_Stone desc_summon_stone;

	public TelteLor.UI.TextLabel slot_count;
	
	/// <summary>
	/// The storage snapshot and the revision and size of the last build; -1 values force the next
	/// check to rebuild.
	/// </summary>
	SandBox.UserStorage cur_storage ;
	int revision_id;
	int cur_slot_size;
	
	
    /// <summary>
    /// Registers the singleton, starts hidden, and binds the close button by method name.
    /// </summary>
    void InitSingleton()
    {
        instance = this ;
        gameObject.SetActive( false );
		btn_close.SetCallback( this.gameObject, "OnBtnClose" ); 
    }	

	public void Show()
	{
		// Showing while already visible is ignored, so OnShow and the refresh do not run twice.
		if( gameObject.activeSelf ) return ;
		
		gameObject.SetActive( true );
        popup_panel.FadeIn();
        
        TelteLor.UI.BaseControl.SetInputLayer( this.transform, 1 ) ;
		
		OnShow() ;
		
		// 인벤토리 창으로 들어 가면 리프래쉬 되야 하네
		Check_n_Refresh() ;
	}
	
	public void Hide()
	{
		// Ignored when hidden or already fading out, so FadeOut is not restarted.
		if( gameObject.activeSelf == false || popup_panel.IsFadingOut() ) return ;
		
		popup_panel.FadeOut() ;
	}

    public void OnFadeEnd( bool is_fade_out )
    {
		// 꺼지는 경우.
		if( is_fade_out )
		{
			gameObject.SetActive( false );
		}
    }
	
	/// <summary>
	/// Closing storage also closes the inventory and equipment panels.
	/// </summary>
	void OnBtnClose( TelteLor.UI.ButtonControl b )
	{
		Hide() ;
		
		UI_Inventory.instance.Hide();
		UI_Equip.instance.Hide();
	}
	
	/// <summary>
	/// Picks the description panel from the item's description type and gives it Inventory and
	/// Break buttons.
	/// </summary>
	public override UI_ItemGrid_Desc_Base		GetDesc( UI_ItemSlot item )
	{
		int desc_type = item.game_item.GetDescType();
		UI_ItemGrid_Desc_Base desc = null;
		switch( desc_type )
		{
		case SandBox.E_INVEN_ITEMDESC.I_CHEST_TYPE :
			desc = this.desc_chest;
			break;
		case SandBox.E_INVEN_ITEMDESC.I_EQUIPMENT_TYPE :
			desc = this.desc_equip;
			break;
		case SandBox.E_INVEN_ITEMDESC.I_CONSUM_TYPE :
			desc = this.desc_potion;
			break;
		case SandBox.E_INVEN_ITEMDESC.I_ITEM_TYPE :
		case SandBox.E_INVEN_ITEMDESC.I_GUARDIAN_SUMMON_STONE :
			desc = this.desc_etc;
			break;
		}
		
		desc.SetButtons( new string[]{"Inventory", "Break"}, false  );
		
		return desc ;
	}
	
	public override void Check_n_Refresh()
	{
		// 아무것도 없네
		if( cur_storage == null )
		{
			cur_storage = GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetStorage();
			// No storage revision equals -1, so the first check always rebuilds.
			revision_id = -1; // 갱신을 시켜 주어...
			
			cur_slot_size = -1;
		}
		
		// 리비전이나 창고 크기가 변했으면 갱신
		if( cur_storage.revision != this.revision_id ||
			SandBox.GarriNexSandBox.instance.GetGameUserInfo().StorageSize != cur_slot_size )
		{	
			this.revision_id = cur_storage.revision ;
			cur_slot_size = SandBox.GarriNexSandBox.instance.GetGameUserInfo().StorageSize;
			
			RefreshInventory();
		}
		
	}	
	
	
	public void RefreshInventory()
	{
		// The old rows and open description panels are cleared before new rows are made.
		HideItem( this.row_source, this.desc_chest, this.desc_equip, this.desc_potion, this.desc_etc ) ;
		
		RemoveAllItems();
		
		List<UI_ItemGrid_Row> lui = new List<UI_ItemGrid_Row>();
		List<UI_ItemSlot> los = new List<UI_ItemSlot>() ;
		
		// Integer division: a capacity of 20 with 5 slots per row makes 4 content rows.
		int row_count = cur_slot_size / row_source.items.Length;
		for( int i=0; i < row_count; ++i )
		{
			UI_ItemGrid_Row r = this.MakeNewRow();
			los.AddRange( r.items );
			
			lui.Add( r );
		}
		
		// The extra last row holds the add-slot button and adds no content slots.
		UI_ItemGrid_Row row_ = MakeNewRow_AddSlot();
		
		lui.Add( row_ );
		
		UI_ItemSlot[] content_slot = los.ToArray();
		SandBox.GameItem[] gi = cur_storage.GetDisplayList();
		
		// 아이템 채우고
		for( int i=0; i < content_slot.Length; i++ )
		{
			// Slots beyond the item count are emptied; items beyond the slot count get no slot.
			if( i >= gi.Length ) 
				content_slot[i].MakeEmpty();
			else
				content_slot[i].Setup( gi[i] );
		}
		
		items = lui.ToArray() ;
		
		this.PostBuildItemList() ;
        // Re-reads the fade targets, since the rows were just rebuilt.
        popup_panel.ResetupFading();
		
		
		// Example: 23 items with capacity 20 shows "23/20" in red.
		if( gi.Length > this.cur_slot_size )
		{
			slot_count.SetColor( Color.red );
		}
		else
		{
			slot_count.SetColor( new Color( 0.83f, 0.78f, 0.78f ) ) ;
		}
		
		slot_count.SetText( gi.Length.ToString() + "/" + this.cur_slot_size.ToString() ) ;
	}
	
	public override void OnClickAddSlot()
	{
		GarriNex.Popup.UI_Popup_Buy.Spawn_ExpandStorage() ;
	}

	
	/// <summary>
	/// Run as a coroutine; it exits early when no slot or item is selected.
	/// </summary>
	public override IEnumerator OnBtnDescOperation( UI_ItemGrid_Desc_Button b )
	{
		if( selected_item_slot == null ) 
			yield break ;
		
		SandBox.GameItem target_item = selected_item_slot.game_item ;
		if( target_item == null )
			yield break ;
		
		switch( b.btn_type )
		{
		case UI_ItemGrid_Desc_Button.ButtonType.Break :
			Popup.UI_Popup.Spawn_BreakItem( target_item, Popup.UI_Popup.BACK_INVEN_STO );
			break ;
		case UI_ItemGrid_Desc_Button.ButtonType.Inventory :
		
			// The item is registered before the request so Confirm_In_List can place it once the
			// server answers.
			UI_Inventory.instance.AddConfirmItem( target_item.ItemUid ) ;
			
			TelteLor.MiniJSON.JsonDic j = new TelteLor.MiniJSON.JsonDic();
			// Waits for the withdraw request; j holds the response, whose "result" decides the
			// confirmation.
			yield return GarriNex.SandBox.GarriNexSandBox.instance.WithdrawItemReq( target_item.ItemUid, j ) ;
			
			if( j.GetString( "result" ) == "ok" )
			{
				UI_Inventory.instance.Confirm_In_List() ;
			}
			break ;
		case UI_ItemGrid_Desc_Button.ButtonType.Sell :
			if( target_item.IsStackable() == false )
			{
				Popup.UI_Popup.Spawn_SellItem( target_item, Popup.UI_Popup.BACK_INVEN );
			}
			else
			{
				Popup.UI_Popup.Spawn_SellItem( target_item, Popup.UI_Popup.BACK_INVEN );
			}	
			break ;
		}
		
		yield break ;
	}
}
}
