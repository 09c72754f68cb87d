/*
 * Implements a vertically scrolling list whose items are children of scroll_root, clipped by a
 * Clipper and scrolled by shifting scroll_root's local y. Subclasses fill items and then call
 * PostBuildItemList or PostAddRow, which run RearrangeNow to stack the active items and derive the
 * scroll limits; MarkRearrange defers the same work to the next Update. Dragging moves scroll_root
 * within the bounce limits, and release starts an eased fling clamped to the real range. A short
 * tap goes instead through Process_ItemClick to the virtual selection hooks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TelteLor.UI {
public class ScrollBoardControl : BaseControl {
	public Transform scroll_root;
	public Clipper clipper;
	public int input_layer;

	protected ScrollBoardItem[] items;
	
	protected bool rearrange;
	protected bool init_scroll_pos_set = false;
	protected float init_scroll_pos;

	protected float cur_scrollpos { get { return temp_scroll_pos.y; } }

	protected Collider scroll_col;
	protected float scroll_page_size;
	/// <summary>
	/// scroll_start and scroll_end bound the settled local y of scroll_root; the bounce values
	/// extend each end by one page and limit dragging only.
	/// </summary>
	protected float scroll_start;
	protected float scroll_end;
	protected float scroll_start_bounce;
	protected float scroll_end_bounce;
	protected float last_diff;

	protected float scroll_depth;
	protected float scroll_length;
	protected bool smooth_scroll = false;
	protected float smooth_scroll_target = 0;
	protected bool scroll_enable = false;
	protected bool always_scroll = false;
	
	protected Collider col_start;
	protected bool scroll_down;
	protected TouchData last_touch = new TouchData();
	protected TouchData first_touch = new TouchData();

	protected ScrollBoardItem selected_item;
	protected ScrollBoardItem force_scroll_to_item;
	protected bool force_scroll_to_top;
	protected bool force_scroll_to_bottom;
	protected bool scroll_end_over;
	protected bool lock_touch = false;

	protected Transform tr;

	public virtual void Awake() 
	{
		tr = transform;
		if(scroll_root !=null && clipper != null)
			Clipper.Setup_R(scroll_root.gameObject, clipper);
	}
	
	public virtual void Start() {
	}
	
	public virtual void Update()
	{
		if(lock_touch) {
			_UpdateItemPos(0);
		}
		else {
			ProcessInput();
		}
		
		if(rearrange) {
			RearrangeNow();
			rearrange = false;
		}

		// scroll_depth is the camera-space depth used to turn touch points into world points; it
		// is refreshed only when this transform reports a change.
		if(tr != null && tr.hasChanged) {
			scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;
			tr.hasChanged = false;
		}
	}

	public void MarkRearrange() {
		rearrange = true;
	}

	public void SetForceScrollToTop(bool b) {
		force_scroll_to_top = b;
	}

	Vector3 temp_scroll_pos = new Vector3(0, 0, 0);

	TouchData touch = new TouchData();
	
	public void OnDrawGizmos() {
		Vector3 start_pos = new Vector3(0, scroll_start, 0);
		Vector3 start_pos2 = new Vector3(2.5f, scroll_start, 0);
		
		Vector3 end_pos = new Vector3(0, scroll_end, 0);
		Vector3 end_pos2 = new Vector3(2.5f, scroll_end, 0);
		
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(transform.TransformPoint(start_pos), transform.TransformPoint(start_pos2));

		Gizmos.color = Color.magenta;
		Gizmos.DrawLine(transform.TransformPoint(end_pos), transform.TransformPoint(end_pos2));
	}

	/// <summary>
	/// Restacks the remaining items from the first item's current y instead of from 0, recomputes
	/// the scroll limits the same way RearrangeNow does, then destroys the removed item and stores
	/// the shortened array.
	/// </summary>
	protected void RemoveItem(ScrollBoardItem remove_item) {

		if(items == null || items.Length == 0)
			return;

		List<ScrollBoardItem> ret = new List<ScrollBoardItem>();
		float item_pos_y = items[0].transform.localPosition.y;
		float target_item_pos_y = items[0].transform.localPosition.y;

		foreach(ScrollBoardItem item in items) {
			if(item == remove_item)
				continue;

			ret.Add(item);
			
			if(item.gameObject.activeSelf == false)
				continue;
			
			Vector3 item_pos = item.transform.localPosition;
			item_pos.y = item_pos_y;
			item.transform.localPosition = item_pos;

			if(force_scroll_to_item == item) {
				if(force_scroll_to_top) {
					smooth_scroll_target = scroll_start - target_item_pos_y;
				} else {
					smooth_scroll_target = scroll_start - scroll_page_size - target_item_pos_y + force_scroll_to_item.target_height;
				}
				smooth_scroll = true;
			}

			item_pos_y -= item.height;
			target_item_pos_y -= item.target_height;
		}
		
		if(- target_item_pos_y > scroll_page_size) {
			scroll_end = scroll_start - target_item_pos_y - scroll_page_size;
			if(scroll_end_over)
				scroll_end += scroll_page_size;
		}
		else {
			scroll_end = scroll_start;
		}
		
		scroll_enable = Mathf.Abs(- target_item_pos_y) > scroll_page_size;
		scroll_length = scroll_end - scroll_start;
		
		scroll_start_bounce = scroll_start - scroll_page_size;
		scroll_end_bounce = scroll_end + scroll_page_size;
		
		scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;

		if(force_scroll_to_bottom) {
			smooth_scroll_target = scroll_end;
		}

		DeleteItem(remove_item);
		items = ret.ToArray();
	}

	/// <summary>
	/// Active items are stacked downward from y 0 in scroll_root space, placed by height while the
	/// scroll range is summed from target_height. For example, a page of 10 and three items with
	/// target height 4 give a content height of 12, so scroll_end is scroll_start plus 2 and
	/// scrolling is enabled; content of 8 would leave scroll_end equal to scroll_start.
	/// </summary>
	protected void RearrangeNow() {
		if(items == null)
			return;
		
		if(init_scroll_pos_set == false) {
			// The first call records scroll_root's y as the top scroll position, and later
			// rebuilds return to it.
			init_scroll_pos = scroll_root.localPosition.y;
			init_scroll_pos_set = true;
		}
		
		float item_pos_y = 0;
		float target_item_pos_y = 0;

		scroll_start = init_scroll_pos;
		// The visible page is 95 percent of the clipper's scaled end y.
		scroll_page_size = clipper.end.y * clipper.transform.localScale.y * 0.95f;
		scroll_col = clipper.collider;
		
		foreach(ScrollBoardItem item in items) {
			if(item.gameObject.activeSelf == false)
				continue;
			
			Vector3 item_pos = item.transform.localPosition;
			item_pos.y = item_pos_y;
			item.transform.localPosition = item_pos;

			// Targets a scroll position that puts the item's top at the page top, or its bottom at
			// the page bottom. With start 0, an item at -20 with target height 4 and a page of 10,
			// this gives 20 or 14.
			if(force_scroll_to_item == item) {
				if(force_scroll_to_top) {
					smooth_scroll_target = scroll_start - target_item_pos_y;
				} else {
					smooth_scroll_target = scroll_start - scroll_page_size - target_item_pos_y + force_scroll_to_item.target_height;
				}
				smooth_scroll = true;
			}

			item_pos_y -= item.height;
			target_item_pos_y -= item.target_height;
		}
		
		if(- target_item_pos_y > scroll_page_size) {
			scroll_end = scroll_start - target_item_pos_y - scroll_page_size;
			if(scroll_end_over)
				scroll_end += scroll_page_size;
		}
		else {
			scroll_end = scroll_start;
		}
		
		smooth_scroll_target = Mathf.Clamp(smooth_scroll_target, scroll_start, scroll_end);
		
		scroll_enable = Mathf.Abs(- target_item_pos_y) > scroll_page_size;
		scroll_length = scroll_end - scroll_start;
		
		scroll_start_bounce = scroll_start - scroll_page_size;
		scroll_end_bounce = scroll_end + scroll_page_size;
		
		scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;

		if(force_scroll_to_bottom) {
			smooth_scroll_target = scroll_end;
		}
	}

	/// <summary>
	/// Called after items is rebuilt: clears the selection and any forced target, snaps scroll_root
	/// back to the recorded top, lays the items out again and reapplies the clipper to the new
	/// children.
	/// </summary>
	protected void PostBuildItemList() {
		selected_item = null;
		force_scroll_to_item = null;
		
		if(init_scroll_pos_set) {
			temp_scroll_pos.Set(scroll_root.localPosition.x, init_scroll_pos, scroll_root.localPosition.z);
			scroll_root.localPosition = temp_scroll_pos;
		}
		
		RearrangeNow();
		Clipper.Setup_R(scroll_root.gameObject, clipper);
	}

	/// <summary>
	/// Keeps the given y instead of returning to the top, then eases toward that y clamped to the
	/// new range.
	/// </summary>
	protected void PostBuildItemList(float remain_temp_scroll_pos_y) {
		selected_item = null;
		force_scroll_to_item = null;
		
		if(init_scroll_pos_set) {
			temp_scroll_pos.Set(scroll_root.localPosition.x, remain_temp_scroll_pos_y, scroll_root.localPosition.z);
			scroll_root.localPosition = temp_scroll_pos;
		}
		
		RearrangeNow();
		smooth_scroll = true;
		smooth_scroll_target = Mathf.Clamp(remain_temp_scroll_pos_y, scroll_start, scroll_end);
		Clipper.Setup_R(scroll_root.gameObject, clipper);
	}

	protected void PostAddRow(ScrollBoardItem new_row) {
		List<ScrollBoardItem> sub_items = new List<ScrollBoardItem>();
		if(items != null)
			sub_items.AddRange(items);
		sub_items.Add(new_row);
		items = sub_items.ToArray();

		// Passes the current scroll y, so adding a row does not jump the list back to the top.
		PostBuildItemList(this.temp_scroll_pos.y);
	}

	public void SetLockTouch(bool b) {
		lock_touch = b;
	}

	void ProcessInput()
	{
		// An input_layer of -1 accepts every layer. Otherwise input is ignored while another layer
		// is active, but easing still runs.
		if(input_layer != -1 && InputModule.layer != input_layer) {
			_UpdateItemPos(0);
			return;
		}
		
		// scroll_col is set by RearrangeNow, so input waits until the first layout.
		if(scroll_col == null)
			return;

		Vector3 last_local_point, local_point;

		float new_pos = 0;
		
		if(InputModule.SingleTouchDown(ref touch)) {
			smooth_scroll = false;
			
			last_touch.Set(touch);
			first_touch.Set(touch);
			
			col_start = InputModule.HitCollider(touch.pos);
			scroll_down = false;

			// A drag starts only when content overflows the page, or always_scroll is set, and the
			// press lands on the clipper's collider.
			if(scroll_enable || always_scroll) {
				if(col_start == scroll_col)
					scroll_down = true;
				else if(InputModule.HitCollider(scroll_col, touch.pos))
					scroll_down = true;
			}

			OnTouchDown();
		}
		
		if(InputModule.SingleTouchMove(ref touch) && scroll_down) {
			
			// Both touches are projected at scroll_depth into scroll_root space, and scroll_root's
			// y moves by the negative of their y difference, held within the bounce limits.
			last_local_point = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
			local_point = scroll_root.InverseTransformPoint(touch.ToWorldPoint(scroll_depth));
			
			Vector3 diff = local_point - last_local_point;
			
			new_pos = Mathf.Clamp(scroll_root.localPosition.y - diff.y, scroll_start_bounce, scroll_end_bounce);
			
			temp_scroll_pos.Set(scroll_root.localPosition.x, new_pos, scroll_root.localPosition.z);
			scroll_root.localPosition = temp_scroll_pos;
			last_diff = diff.y;
			
			last_touch.Set(touch);
		}
		
		if(InputModule.SingleTouchUp(ref touch)) {
			bool click_process_done = false;


			OnTouchUp();

			if(first_touch != null) {
				Vector2 touch_diff_v = touch.pos - first_touch.pos;
				// A release within a tenth of the screen height of the press counts as a tap: it
				// goes to item click handling and skips the fling. For example, the threshold is
				// 108 at a screen height of 1080.
				if(touch_diff_v.magnitude < Screen.height / 10.0f) {
					Process_ItemClick(touch);
					click_process_done = true;
				}

			}
			
			if(scroll_down) {
				if(click_process_done == false) {
					last_local_point = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
					local_point = scroll_root.InverseTransformPoint(touch.ToWorldPoint(scroll_depth));
					
					Vector3 diff = local_point - last_local_point;
					
					new_pos = Mathf.Clamp(scroll_root.localPosition.y - diff.y, scroll_start_bounce, scroll_end_bounce);
					temp_scroll_pos.Set(scroll_root.localPosition.x, new_pos, scroll_root.localPosition.z);
					scroll_root.localPosition = temp_scroll_pos;
					
					// The fling carries on ten times the last frame's movement, clamped to the
					// real range; for example, last_diff 0.3 from y 5 aims at 2.
					smooth_scroll_target = Mathf.Clamp(new_pos - last_diff * 10, scroll_start, scroll_end);
					smooth_scroll = smooth_scroll_target != new_pos;
				}
				else {
					// After a tap, the list only settles back inside the range if it was left in
					// the bounce zone.
					smooth_scroll_target = Mathf.Clamp(scroll_root.localPosition.y, scroll_start, scroll_end);
					smooth_scroll = smooth_scroll_target != scroll_root.localPosition.y;
				}
				
				scroll_down = false;
			}
		}
		
		_UpdateItemPos(new_pos);
	}

	void _UpdateItemPos(float new_pos)
	{
		// When content fits the page and no drag is active, a position above scroll_end is eased
		// back to it.
		if(scroll_enable == false && scroll_down == false && items != null) {
			if(smooth_scroll == false) {
				if(scroll_root.localPosition.y > scroll_end) {
					smooth_scroll_target = scroll_end;
					smooth_scroll = true;
				}
			}
			else if(smooth_scroll_target > scroll_end){
				smooth_scroll_target = scroll_end;
			}
		}

		if(smooth_scroll) {
			// Each frame moves ten times the remaining distance per second, with a minimum step of
			// 0.01, so the motion slows near the target but still finishes.
			float d = Mathf.Abs(smooth_scroll_target - scroll_root.localPosition.y) * (10.0f) * Time.deltaTime;
			if(d < 0.01f)
				d = 0.01f;

			new_pos = Mathf.MoveTowards(scroll_root.localPosition.y, smooth_scroll_target, d);
			temp_scroll_pos.Set(scroll_root.localPosition.x, new_pos, scroll_root.localPosition.z);
			scroll_root.localPosition = temp_scroll_pos;
			smooth_scroll = smooth_scroll_target != new_pos;
		}

		EnsureSelectedItemVisible();
	}
	
	protected virtual void OnTouchDown() {
		
	}
	
	protected virtual void OnTouchUp() {
		
	}
	
	protected virtual void Process_ItemClick(TouchData touch) {
		if(items == null)
			return;
		
		Collider col = InputModule.HitCollider(touch.pos);
		// A click needs the press and the release on the same collider, inside the clipper; the
		// last item whose col matches is chosen.
		if(col_start == null || col != col_start)
			return;
		
		if(clipper.IsTouchInside(touch) == false)
			return;
		
		ScrollBoardItem new_item = null;
		foreach(ScrollBoardItem item in items) {
			if(item.col == col) {
				new_item = item;
			}
		}
		
		if(new_item != null) {
			if(new_item != selected_item) {
				OnSelChanged(new_item);
			} else {
				OnSameSelClicked();
			}
		}
	}
	
	protected virtual void OnSelChanged(ScrollBoardItem new_item) {
		
		if(selected_item) {
			selected_item.OnDeselected();
		}
		
		new_item.OnSelected();
		selected_item = new_item;
	}
	
	protected virtual void OnSameSelClicked() {
		
	}

	/// <summary>
	/// Returns scroll_root to the recorded top, destroys every item and rebuilds with no items;
	/// RearrangeNow then returns early on null and leaves the layout untouched.
	/// </summary>
	public virtual void RemoveAllItems() {

		if(init_scroll_pos_set)
			scroll_root.localPosition = new Vector3(scroll_root.localPosition.x, init_scroll_pos, scroll_root.localPosition.z);
		smooth_scroll = false;
		force_scroll_to_item = null;

		if(items != null) {
			foreach(ScrollBoardItem item in items) {
				DeleteItem(item);
			}

			items = null;
			PostBuildItemList();
		}
	}

	public virtual void DeleteItem(ScrollBoardItem item) {
		GameObject.Destroy(item.gameObject);
	}

	public override void SetInputLayer (int layer)
	{
		input_layer = layer;
	}

	public override void EnableControl (bool b)
	{
	}

	public virtual void EnsureSelectedItemVisible() {
		if(scroll_down)
			return;

		if(selected_item == null)
			return;
	}

	/// <summary>
	/// Moves the item under this board's own transform and deactivates it; the layout skips
	/// inactive items.
	/// </summary>
	public virtual void HideItem(Transform t) {
		t.parent = transform;
		t.gameObject.SetActive(false);
	}

	public virtual void HideItem(Transform[] ts) {
		foreach(Transform t in ts) {
			HideItem(t);
		}
	}

	public virtual void HideItem(params Component[] cs) {
		foreach(Component c in cs) {
			HideItem(c.transform);
		}
	}

	public ScrollBoardItem GetSelectedItem() {
		return selected_item;
	}

};

} // TelteLor.UI
