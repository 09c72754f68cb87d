/*
 * Fills a reward panel with an item's icon, name and description, all looked up by one item
 * reference id.
 */
using TelteLor.UI;
using static GarriNex.SandBox.RefItems;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class UI_Stage_Boss_Reward : ScrollBoardItem
    {
        public MeshSprite icon;
        public TextLabel txt_name;
        public TextLabel txt_desc;

        public void Setup(int ref_item)
        {
            RefItems_Record item_rec = RefItems.GetRefItem(ref_item);
            // The icon is set only when the item record exists; name and description are set
            // either way.
            if (item_rec != null)
            {
                icon.SetTexture(item_rec.item_icon, TelteLor.Scene.AssetType.etc);   
            }
            txt_name.SetText(GarriNex.SandBox.RefGameText.GetName(ref_item));
            txt_desc.SetText(GarriNex.SandBox.RefGameText.GetDesc(ref_item));
        }
    }
}
