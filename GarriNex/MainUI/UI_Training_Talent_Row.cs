/*
 * Board row of talent slots. Its target height grows to fit the description panel while the panel
 * is attached and shrinks back when it is detached.
 */
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
    public class UI_Training_Talent_Row : ScrollBoardItem
    {
        public float item_height;

        public UI_Training_Talent_Item[] slots;

        /// <summary>
        /// Resets the height, ends any alpha fade and reactivates every slot, so a reused row
        /// starts in its default state.
        /// </summary>
        void OnPool_Despawn()
        {
            target_height = item_height;

            RenderBase.EndAlphaFading(transform);

            foreach (UI_Training_Talent_Item slot in slots)
                slot.gameObject.SetActive(true);
        }

        public void AttachDesc(UI_Training_Talent_Desc desc)
        {
            target_height = item_height + desc.GetHeight();

            desc.gameObject.SetActive(true);
            ChildAttachData.AttachToParent(transform, desc.transform);
        }

        public void DetachDesc()
        {
            // Only restores the height; the desc stays parented here until another row attaches it
            // or the board hides it.
            target_height = item_height;
        }

        public void ShowDownLine(bool b)
        {
            foreach (UI_Training_Talent_Item slot in slots)
                slot.ShowDownLine(b);
        }
    }
}
