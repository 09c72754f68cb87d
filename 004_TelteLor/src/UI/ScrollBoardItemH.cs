using UnityEngine;

namespace TelteLor.UI
{
    // One item of a ScrollBoardControlH: the row's height easing serves as the item's width.
    public class ScrollBoardItemH : ScrollBoardItem
    {
        bool folding;

        public float width { get { return height; } set { height = value; } }
        public float target_width { get { return target_height; } set { target_height = value; } }

        // Shrinks the item to nothing, then hands it to the owner's OnItemFold.
        public void SetFold()
        {
            folding = true;
            target_width = 0;
        }

        public override void Update()
        {
            base.Update();

            if (folding && width == 0)
            {
                folding = false;
                ((ScrollBoardControlH)owner).OnItemFold(this);
            }
        }
    }
}
