/*
 * List entry for one crafting recipe. It grows to height_expanded when selected and shrinks to
 * height_collapsed when deselected, and Setup stores the record and shows the product's name and
 * icon.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class UI_Craft_Recipe : ScrollBoardItem
    {
        public float height_collapsed;
        public float height_expanded;

        public TextLabel item_name;
        public MeshSprite product_icon;

        public RefCraft.RefCraft_Record craft_info;

        int revision_id;

        public override void OnSelected()
        {
            target_height = height_expanded;
        }

        public override void OnDeselected()
        {
            target_height = height_collapsed;
        }

        public void Setup(RefCraft.RefCraft_Record rc)
        {
            craft_info = rc;

            // The icon comes from the ref_items record, whose dictionary indexer throws if the
            // product id is missing; the name comes from a temporary one-count GameItem.
            RefItems ref_items = (RefItems)RefData.GetInstance().GetRefTableData("ref_items");
            RefItems.RefItems_Record item = ref_items._table_data[craft_info.product_ref_id];


            GameItem temp_gameitem = new GameItem();
            temp_gameitem.Parse( craft_info.product_ref_id, 1 );
        
            item_name.SetText(temp_gameitem.GetName());
            product_icon.SetTexture(item.item_icon, AssetType.etc);
        }
    }
}
