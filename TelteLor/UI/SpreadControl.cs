/*
 * Lays out the SpreadCtrlItemH components found under this object on the first Update and after
 * each MarkRearrange, changing only their local x. SetSpread alone moves nothing until
 * MarkRearrange is called.
 */
using UnityEngine;

namespace TelteLor.UI
{
    // Spread: the SpreadCtrlItemH children stand side by side along x; folded: at the origin.
    public class SpreadControl : BaseControl
    {
        public bool spread;
        protected bool rearrange = true;

        public void SetSpread(bool b)
        {
            spread = b;
        }

        public void MarkRearrange()
        {
            rearrange = true;
        }

        public virtual void Update()
        {
            if (rearrange == false)
                return;
            rearrange = false;

            float x = 0;
            foreach (SpreadCtrlItemH item in GetComponentsInChildren<SpreadCtrlItemH>())
            {
                Vector3 pos = item.transform.localPosition;
                // Spread, widths 1, 2 and 1 give x 0, 1 and 3; folded, all get 0.
                pos.x = spread ? x : 0;
                item.transform.localPosition = pos;
                x += item.width;
            }
        }
    }
}
