/*
 * Shows a summon stone's name, grade name and description as plain text. Only when the item is an
 * HP or energy potion does its property value get formatted into the description; otherwise the
 * text is shown unformatted.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
	public class UI_ItemGrid_Desc_Summon_Stone : UI_ItemGrid_Desc_Base
	{
		public TelteLor.UI.TextLabel item_name;
		public TelteLor.UI.TextLabel item_type;
		public TelteLor.UI.TextLabel item_desc;


		#region ItemGrid_Desc_Base overriding ////////////////////

		public override void Setup(UI_ItemSlot item)
		{
			base.Setup(item);

			SandBox.GameItem gi = item.game_item;

			this.Setup(gi);
		}

		
		public void Setup(SandBox.GameItem game_item)
		{
			if(game_item != null)
			{
				item_name.SetText(game_item.GetName());
				item_type.SetText(game_item.GetItemGradeName());

				string itemDesc = game_item.GetDesc();

				// Other items skip Format, so any placeholder in their text stays as written.
				if(game_item.IsHPPotion() || game_item.IsEnergyPotion())
					itemDesc = string.Format(itemDesc, game_item.GetPropertyValue());

				item_desc.SetText(itemDesc);
			}
		}
		#endregion ////////////////////////////////////////////////
	}
}
