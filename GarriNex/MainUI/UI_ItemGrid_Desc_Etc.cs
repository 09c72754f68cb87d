/*
 * Fills a general item's description panel: the name, a grade label that some item types hide, a
 * description, and a season line shown only for item type 12. The slot overload forwards the
 * slot's item, and the GameItem overload does nothing when that item is null.
 */
using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;
using GarriNex.Field;

namespace GarriNex.MainUI
{
	public class UI_ItemGrid_Desc_Etc : UI_ItemGrid_Desc_Base
	{
		public TextLabel 	item_name;
		public TextLabel 	item_type;
		public TextLabel	item_desc;
		public TextLabel		item_season;
		
		public override void Setup( UI_ItemSlot item )
		{
			base.Setup( item );
			
			GameItem game_item = item.game_item;
			
			Setup(game_item);
		}
		
		public void Setup( GameItem game_item )
		{
			if( game_item != null )
			{
				item_name.SetText( game_item.GetName() );
				
				short item_type_id = game_item.GetItemType();
				// With the guardian_evolve patch, types 31, 30 and 16 also hide the grade label
				// alongside type 22. Other types show the label again, since the panel may be
				// reused.
				if(VersionConfig.IsPatchApplied("guardian_evolve"))
				{
					if(item_type_id == 22 ||
						item_type_id == 31 ||
						item_type_id == 30 ||
						item_type_id == 16)
					{
						item_type.gameObject.SetActive(false);
					}
					else
					{
						item_type.gameObject.SetActive(true);
						this.item_type.SetText( game_item.GetItemGradeName() );						
					}
				}
				else if(item_type_id == 22)
				{
					item_type.gameObject.SetActive(false);
				}
				else
				{
					item_type.gameObject.SetActive(true);
					this.item_type.SetText( game_item.GetItemGradeName() );					
				}
				
				string txt = game_item.GetDesc();
				// Potion descriptions are format strings. A text such as "Restores {0} HP" with
				// property value 500 becomes "Restores 500 HP".
				if(game_item.IsHPPotion() || game_item.IsEnergyPotion())
			    {
			        txt = string.Format(txt, game_item.GetPropertyValue());
			    }
				
				TextLabel.TextBlock[] tb = TextLabel.MakeTextBlocks( txt );
				
				// Popup tooltips recolour every block to the same fixed dark tone the equipment
				// panel uses for names.
				if(popup_tooltip)
				{
					Color bs = new Color(0.3372549f, 0.24705882f, 0.23137255f);

					foreach(TextLabel.TextBlock t in tb)
					{
						t.color = bs;
					}
				}
				
				this.item_desc.SetTextBlocks( tb );
				
				// The season line is shown only for type 12 and hidden otherwise, so a season from
				// a previous item does not stay on screen.
				if( item_season!=null && game_item.GetItemType()==12)
				{
					item_season.gameObject.SetActive(true);
					
					item_season.SetText( RefGameText.GetName( game_item.GetSeasonId() ) );
				}
				else
				if( item_season!=null )
				{
					item_season.gameObject.SetActive(false);
				}
			}
		}
	}
}
