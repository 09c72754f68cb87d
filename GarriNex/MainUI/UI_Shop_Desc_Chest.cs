/*
 * Adds a price to the chest description: after the base setup, a non-null slot with an item shows
 * GetPrice with group separators, so 12500 shows as 12,500.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
    public class UI_Shop_Desc_Chest : UI_ItemGrid_Desc_Chest
    {
        public TelteLor.UI.TextLabel price;

        public override void Setup(UI_ItemSlot item)
        {
            base.Setup(item);

            if (null != item)
            {
                GarriNex.SandBox.GameItem game_item = item.game_item;
                if (false == System.Object.ReferenceEquals(game_item, null))
                {
                    price.SetText(game_item.GetPrice().ToString("N0"));
                }
            }
        }
    }
}
