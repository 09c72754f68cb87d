/*
 * Equipment description that declares a price label; its Setup only calls the base setup.
 */
using UnityEngine;


namespace GarriNex.MainUI
{
    public class UI_Shop_Desc_Equip : UI_ItemGrid_Desc_Equip
    {
        public TelteLor.UI.TextLabel price;

        public override void Setup(UI_ItemSlot item)
        {
            base.Setup(item);
        }
    }
    
}
