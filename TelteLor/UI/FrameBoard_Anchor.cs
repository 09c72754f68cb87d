/*
 * Keeps this object pinned to an edge, corner or center of a FrameBoard. Each LateUpdate, in edit
 * mode as well as in play, it recomputes that point from the board's total begin and end corners
 * in the board's local space, then converts it to world space.
 */
using UnityEngine;

namespace TelteLor.UI {
[ExecuteInEditMode]
public class FrameBoard_Anchor : MonoBehaviour {
	public enum HAlign
	{
		Left,
		Right,
		Center,
	}
	public enum VAlign
	{
		Top,
		Bottom,
		Center,
	}

	public FrameBoard target;
	private Transform target_tr;
	private Transform tr;
	public HAlign align_h;
	public VAlign align_v = VAlign.Bottom;
	public float offset_h;
	public float offset_v;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	void LateUpdate () {
		if(target == null) return;
		if(target_tr == null)
			target_tr = target.transform;
		if(tr == null)
			tr = transform;

		// z stays 0, so the object sits on the board's local plane. Offsets push inward from the
		// chosen edge: with begin (0,0), end (10,4) and Right with offset_h 1, x is 9.
		Vector3 anchor_p = Vector3.zero;
		if(align_h == HAlign.Right) {
			anchor_p.x = target.GetTotalEnd().x - offset_h;
		}
		else if(align_h == HAlign.Left) {
			anchor_p.x = target.GetTotalBegin().x + offset_h;
		}
		else if(align_h == HAlign.Center) {
			anchor_p.x = (target.GetTotalBegin().x + target.GetTotalEnd().x) / 2.0f + offset_h;
		}

		if(align_v == VAlign.Bottom) {
			anchor_p.y = target.GetTotalBegin().y + offset_v;
		}
		else if(align_v == VAlign.Top) {
			anchor_p.y = target.GetTotalEnd().y - offset_v;
		}
		else if(align_v == VAlign.Center) {
			anchor_p.y = (target.GetTotalEnd().y + target.GetTotalBegin().y) / 2.0f + offset_v;
		}

		tr.position = target_tr.TransformPoint(anchor_p);
	}
}

} // TelteLor.UI
