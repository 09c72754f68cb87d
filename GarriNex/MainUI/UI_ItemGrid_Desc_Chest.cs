/*
 * Fills a chest's description panel and shows how many keys the player holds for it. The key icon
 * follows the chest's grade. The player's mission-ticket items are scanned for the first stack
 * whose property value equals that grade. If none is found, a stack with property value 5 is used
 * instead and the icon switches to it. The count is shown against a requirement of one and turns
 * red when short.
 */
using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;
using GarriNex.Field;

namespace GarriNex.MainUI
{
	public class UI_ItemGrid_Desc_Chest : UI_ItemGrid_Desc_Base
	{
		public TextLabel			item_name;
		public TextLabel			item_type;
		public TextLabel			item_desc;
		public TextLabel			key_count;
		public MeshSprite			key_icon;
		public Transform			key_slot;
		
		/// <summary>
		/// Indexed by chest grade, so the grade must lie in 0 to 5. Grade 0 has no texture.
		/// </summary>
		private string[] key_texture = new string[]{ null, "key_01", "key_02", "key_03", "key_04", "key_05" };
		
		public override void Setup( UI_ItemSlot item )
		{
			base.Setup( item );
			
			if( item == null )
			{
				return;
			}
		
			GameItem game_item = item.game_item;
			if( game_item == null )
			{
				return;
			}
			
			item_name.SetText( game_item.GetName() );
			item_type.SetText( game_item.GetItemGradeName() );
			
			string txt = game_item.GetDesc();
			if( txt.Length > 0 )
			{
				item_desc.SetText( txt );
			}
			else
			{
				item_desc.SetText( game_item.GetName() );
			}
			
			key_slot.gameObject.SetActive( true );
			key_icon.SetTexture( key_texture[game_item.GetGrade()], TelteLor.Scene.AssetType.etc );
			
			// find key quantity
			PlayerCharacter player = null;
			// The player comes from the main screen if it exists, otherwise from the field scene.
			// With neither, the key count label is left as it was.
			if(MainControl.instance != null)
			{
				player = MainControl.instance.GetCharModel().char_data;
			}
			else if(FieldControl.instance != null)
			{
				player = FieldControl.instance.GetPC().char_data;
			}	
			if(player == null)
			{
				return;
			}

			PcInventory inven = player.GetInventory();
			GameItem[] key_items = inven.GetItemListByType( (short)ItemType.MISSION_TICKET );
			int key_count_num = 0;
			foreach( GameItem key in key_items )
			{
				// Only the first matching stack is counted. For example, a grade-3 chest with a
				// property-3 stack of 2 shows "2 / 1" in white.
				if( game_item.GetGrade() == key.GetPropertyValue() )
				{
					key_count_num += key.Count;
					break;
				}
			}
			
			// search normal key
			if( key_count_num == 0 )
			{
				foreach( GameItem key in key_items )
				{
					if( key.GetPropertyValue() == 5 )
					{
						key_icon.SetTexture( key_texture[5], TelteLor.Scene.AssetType.etc );
						key_count_num += key.Count;
						break;
					}
				}
			}

			key_count.SetText( string.Format( "{0} / 1", 
				key_count_num.ToString("N0") ) );
			if( key_count_num < 1 )
			{
				key_count.SetColor( Color.red );
			}
			else
			{
				key_count.SetColor( Color.white );
			}
		}		
	}
}
