/*
 * Reveals the items a guardian sacrifice produced, one slot at a time. ShowSacrificeResult is a
 * coroutine: it raises the input layer and puts the confirm button on it, clears the guardian box
 * selection, and hides every result slot. For each uid it then finds the item in the player's
 * inventory, shows and animates its slot, and adds its name after 0.25 s. An empty list shows the
 * no-gain message instead. OnBtnConfirmSacrifice lowers the input layer again and hides the panel,
 * balancing the LayerUp at the start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using GarriNex;
using GarriNex.SandBox;
using TelteLor.UI;

namespace GarriNex.MainUI
{
public class UI_Guardian_Sacrifice_Result : PopupPanel
{
	public static UI_Guardian_Sacrifice_Result instance;
	
	public ButtonControl btn_confirm_sacrifice;
	
	public UI_ItemSlot[] sacrifice_result_item;
	
	public TextLabel[] sacrifice_result_item_name;
	
	public TextLabel txt_no_gain_msg;
	
    /// <summary>
    /// Registers the singleton and starts hidden. The confirm button is bound by method name, so
    /// this string must stay in step with OnBtnConfirmSacrifice.
    /// </summary>
    void InitSingleton()
    {
        instance = this;

        gameObject.SetActive(false);
		btn_confirm_sacrifice.SetCallback( gameObject, "OnBtnConfirmSacrifice" ) ;
    }
	
	public void OnBtnConfirmSacrifice( ButtonControl b )
	{
		TelteLor.InputModule.LayerDown();
		gameObject.SetActive( false ) ;
	}
	
	// Show this popup.
    public void Show()
    {
        gameObject.SetActive(true);
		
        this.FadeIn();
    }

    // Hide this popup (with active fade effect)
    public void Hide()
    {
        this.FadeOut();
    }
	
	/// <summary>
	/// Start this with StartCoroutine; the staggered reveal depends on the yields below.
	/// </summary>
	public IEnumerator ShowSacrificeResult( List<long> list_item_uid )
	{
		TelteLor.InputModule.LayerUp();
		this.btn_confirm_sacrifice.SetInputLayer( TelteLor.InputModule.layer );
		
		UI_GuardianBox.instance.ClearSelectedGuardian();
		
		foreach( UI_ItemSlot slot in sacrifice_result_item)
		{
			slot.gameObject.SetActive( false );
		}
		
		if( list_item_uid.Count > 0 )
		{	
			txt_no_gain_msg.gameObject.SetActive(false);
			
			// The index still advances for uids that have no slot left, so those items are looked
			// up but never shown.
			byte index = 0;
			foreach( long item_uid in list_item_uid )
			{
				var model = MainControl.instance.GetCharModel();
				var pc_data = model.char_data;
				var pc_inventory = pc_data.GetInventory();
				GameItem gi = pc_inventory.FindItemByUid( item_uid );
				
				if( index < sacrifice_result_item.Length)
				{
					sacrifice_result_item[index].gameObject.SetActive( true );
					sacrifice_result_item[index].Setup( gi );
					sacrifice_result_item_name[index].gameObject.SetActive( false );
					sacrifice_result_item[index].gameObject.GetComponent<Animation>().Play();
					// The name stays hidden until this 0.25 s delay has passed, so the slot
					// animation plays first.
					yield return new WaitForSeconds( 0.25f);
				
					sacrifice_result_item_name[index].gameObject.SetActive( true );
					sacrifice_result_item_name[index].SetText( gi.GetName() );
				}
				index++;
			}
		}
		else
		{
			txt_no_gain_msg.gameObject.SetActive(true);
		}
	}
}
}
