/*
 * Scrolls a horizontal list by moving scroll_root along its local x. Items are placed end to end
 * toward negative x. Dragging, flinging and easing keep scroll_root between scroll_start and
 * scroll_end, and allow a one-page overrun while the finger is down. Update runs input, then
 * easing, then any relayout requested through MarkRearrange, then refreshes the touch depth if the
 * control moved. The members marked new hide the base ones, so calls made through a
 * ScrollBoardControl reference reach the base versions.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TelteLor.UI
{
    // Horizontal ScrollBoardControl: items laid along x, scroll on scroll_root's x.
    public class ScrollBoardControlH : ScrollBoardControl
    {
        /// <summary>
        /// True while the current touch began on the scroll collider and scrolling is allowed. Only
        /// then do moves and releases scroll.
        /// </summary>
        protected bool scroll_right;
        protected bool scroll_to_end;
        // Least easing speed, in local units per second.
        protected float smooth_scroll_speed = 2.0f;

        public new ScrollBoardItemH[] items
        {
            // base.items must hold a ScrollBoardItemH array, or this cast throws
            // InvalidCastException.
            get { return (ScrollBoardItemH[])base.items; }
            set { base.items = value; }
        }

        public override void Update()
        {
            if (lock_touch == false)
            {
                ProcessInputH();
            }
            UpdateSmoothScrollH();

            if (rearrange)
            {
                RearrangeNow();
                rearrange = false;
            }

            if (tr != null && tr.hasChanged)
            {
                // Screen depth of scroll_root, used by TouchDiffX to project touch points onto its
                // plane.
                scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;
                tr.hasChanged = false;
            }
        }

        protected new void RearrangeNow()
        {
            if (items == null)
                return;

            if (init_scroll_pos_set == false)
            {
                // The first layout records where scroll_root rests. That x is scroll_start for
                // every later layout and reset.
                init_scroll_pos = scroll_root.localPosition.x;
                init_scroll_pos_set = true;
            }

            float item_pos_x = 0;
            float target_item_pos_x = 0;

            scroll_start = init_scroll_pos;
            // The page is the clipper's end.x scaled by its transform, less 5%.
            scroll_page_size = clipper.end.x * clipper.transform.localScale.x * 0.95f;
            scroll_col = clipper.collider;

            foreach (ScrollBoardItemH item in items)
            {
                if (item.gameObject.activeSelf == false)
                    continue;

                Vector3 item_pos = item.transform.localPosition;
                item_pos.x = item_pos_x;
                item.transform.localPosition = item_pos;

                // Items are placed with their current width, but the range uses target widths. The
                // range therefore already fits the layout that easing will reach.
                item_pos_x -= item.width;
                target_item_pos_x -= item.target_width;
            }

            // Example: start 0, page 10 and target widths summing to 25 give target_item_pos_x -25
            // and scroll_end 15. With a sum of 8 the content fits, and scroll_end equals start.
            if (-target_item_pos_x > scroll_page_size)
                scroll_end = scroll_start - target_item_pos_x - scroll_page_size;
            else
                scroll_end = scroll_start;

            smooth_scroll_target = Mathf.Clamp(smooth_scroll_target, scroll_start, scroll_end);

            scroll_enable = -target_item_pos_x > scroll_page_size;
            scroll_length = scroll_end - scroll_start;

            // Drags may overshoot each end by one page, and release and easing bring the position
            // back inside the range.
            scroll_start_bounce = scroll_start - scroll_page_size;
            scroll_end_bounce = scroll_end + scroll_page_size;

            scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;
        }

        // Lays out a new items list from the start; with scroll_to_end set it then eases to the end.
        protected new void PostBuildItemList()
        {
            selected_item = null;
            force_scroll_to_item = null;

            // Skipped before the first layout, when the resting x is not yet known.
            if (init_scroll_pos_set)
                SetScrollPos(init_scroll_pos);

            RearrangeNow();

            if (scroll_to_end)
            {
                smooth_scroll_target = scroll_end;
                smooth_scroll = true;
            }
            Clipper.Setup_R(scroll_root.gameObject, clipper);
        }

        // Lays out the items again with the scroll back at the start.
        public void ResetScrollPos()
        {
            smooth_scroll = false;
            PostBuildItemList();
        }

        public override void RemoveAllItems()
        {
            if (init_scroll_pos_set)
                SetScrollPos(init_scroll_pos);
            smooth_scroll = false;
            force_scroll_to_item = null;

            if (items != null)
            {
                foreach (ScrollBoardItemH item in items)
                {
                    DeleteItem(item);
                }

                items = null;
                PostBuildItemList();
            }
        }

        protected override void OnSelChanged(ScrollBoardItem new_item)
        {
            OnSelChanged((ScrollBoardItemH)new_item);
        }

        protected virtual void OnSelChanged(ScrollBoardItemH new_item)
        {
            base.OnSelChanged(new_item);
        }

        // An item finished folding: it leaves the list.
        public virtual void OnItemFold(ScrollBoardItemH item)
        {
            // The array is rebuilt without the item, and the layout happens on the next Update
            // through MarkRearrange.
            List<ScrollBoardItemH> rest = new List<ScrollBoardItemH>(items);
            rest.Remove(item);
            DeleteItem(item);
            items = rest.ToArray();
            MarkRearrange();
        }

        void SetScrollPos(float x)
        {
            scroll_root.localPosition = new Vector3(x, scroll_root.localPosition.y, scroll_root.localPosition.z);
        }

        float TouchDiffX(TouchData touch)
        {
            Vector3 last_local_point = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
            Vector3 local_point = scroll_root.InverseTransformPoint(touch.ToWorldPoint(scroll_depth));
            return local_point.x - last_local_point.x;
        }

        void ProcessInputH()
        {
            // An input_layer of -1 accepts input on any layer.
            if (input_layer != -1 && InputModule.layer != input_layer)
                return;

            // scroll_col is set by the first layout, so no input is taken before it.
            if (scroll_col == null)
                return;

            TouchData touch = InputModule.SingleTouchDown();
            if (touch != null)
            {
                smooth_scroll = false;
                last_touch.Set(touch);
                first_touch.Set(touch);

                col_start = InputModule.HitCollider(touch.pos);
                scroll_right = (scroll_enable || always_scroll) &&
                    (col_start == scroll_col || InputModule.HitCollider(scroll_col, touch.pos));

                OnTouchDown();
            }

            touch = InputModule.SingleTouchMove();
            if (touch != null && scroll_right)
            {
                float diff = TouchDiffX(touch);
                // Each move sets scroll_root to x - diff, limited to the bounce range. last_diff
                // keeps the final step for the fling.
                SetScrollPos(Mathf.Clamp(scroll_root.localPosition.x - diff, scroll_start_bounce, scroll_end_bounce));
                last_diff = diff;
                last_touch.Set(touch);
            }

            touch = InputModule.SingleTouchUp();
            if (touch != null)
            {
                OnTouchUp();

                Vector2 touch_diff_v = touch.pos - first_touch.pos;
                // A release within a tenth of the screen height of the press point counts as a
                // click; on a 1080-pixel screen that means under 108 pixels.
                bool click = touch_diff_v.magnitude < Screen.height / 10.0f;
                if (click)
                    Process_ItemClick(touch);

                if (scroll_right && click == false)
                {
                    float new_x = Mathf.Clamp(scroll_root.localPosition.x - TouchDiffX(touch), scroll_start_bounce, scroll_end_bounce);
                    SetScrollPos(new_x);

                    // The fling target lies ten times the last move step further, clamped into the
                    // real range. A release inside the overrun therefore eases back to the nearer
                    // end.
                    smooth_scroll_target = Mathf.Clamp(new_x - last_diff * 10, scroll_start, scroll_end);
                    smooth_scroll = smooth_scroll_target != new_x;
                }
                scroll_right = false;
            }
        }

        void UpdateSmoothScrollH()
        {
            // Content shorter than a page rests at the start.
            if (scroll_enable == false && scroll_right == false && items != null && scroll_root.localPosition.x != scroll_end)
            {
                smooth_scroll_target = scroll_end;
                smooth_scroll = true;
            }

            if (smooth_scroll)
            {
                float x = scroll_root.localPosition.x;
                // Speed per second is ten times the remaining distance, with smooth_scroll_speed
                // as the floor. At 5 units away it moves at 50 per second, and the floor lets it
                // arrive instead of slowing forever.
                float d = Mathf.Max(Mathf.Abs(smooth_scroll_target - x) * 10.0f, smooth_scroll_speed) * Time.deltaTime;
                float new_x = Mathf.MoveTowards(x, smooth_scroll_target, d);
                SetScrollPos(new_x);
                smooth_scroll = smooth_scroll_target != new_x;
            }
        }
    }
}
