/*
 * Defines a clip rectangle in the local XY plane of its own transform and tests against it in
 * three ways: points, touches and quads. Renderers under a scroll area get the clipper through
 * Setup_R or Setup_R_ParentClipper and then call ClipRect or ClipRect_UVFlipped with their own
 * transform. Each clip call maps the clipper's corners into that transform's local space, orders
 * them, and returns Invisible, Entire or Partial, trimming vertices and UVs in place when needed.
 * Touch tests start from a transform and climb to the nearest ScrollBoardControl that holds a
 * clipper, then test in that clipper's plane.
 */
using UnityEngine;

namespace TelteLor.UI
{
    /// <summary>
    /// Rectangle from begin to end in this transform's local XY plane, used to cut off drawn quads
    /// and touches outside a scrolling area.
    /// </summary>
    public class Clipper : MonoBehaviour
    {
        /// <summary>
        /// begin need not be smaller than end on either axis, because every test orders the corners
        /// after transforming them; with the defaults the rectangle covers 0 to 1 local units on
        /// both axes.
        /// </summary>
        public Vector2 begin;
        public Vector2 end = Vector2.one;
        /// <summary>
        /// These fields are the cache that only ClipRect reads and writes; IsPositionInside and
        /// IsTouchInside declare locals with the same names, which hide these fields and leave the
        /// cache untouched.
        /// </summary>
        Vector3 world_begin = Vector3.zero;
        Vector3 world_end = Vector3.zero;
        public Transform update_anchor;
        /// <summary>
        /// Cached reference to this transform, filled lazily by whichever method runs first.
        /// </summary>
        private Transform self_tr;

        void Start()
        {

        }

        void Awake()
        {

        }

        void Update()
        {
        }

        /// <summary>
        /// Draws the four edges in red in the scene view whether or not the object is selected: the
        /// lines at y = begin.y and y = end.y, then those at x = begin.x and x = end.x.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.TransformPoint(new Vector3(begin.x, begin.y, 0)),
                             transform.TransformPoint(new Vector3(end.x, begin.y, 0)));

            Gizmos.DrawLine(transform.TransformPoint(new Vector3(begin.x, end.y, 0)),
                             transform.TransformPoint(new Vector3(end.x, end.y, 0)));

            Gizmos.DrawLine(transform.TransformPoint(new Vector3(begin.x, begin.y, 0)),
                             transform.TransformPoint(new Vector3(begin.x, end.y, 0)));

            Gizmos.DrawLine(transform.TransformPoint(new Vector3(end.x, begin.y, 0)),
                             transform.TransformPoint(new Vector3(end.x, end.y, 0)));
        }

        /// <summary>
        /// Draws the same outline when the object is selected, so it appears whether or not the
        /// object is picked.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.TransformPoint(new Vector3(begin.x, begin.y, 0)),
                             transform.TransformPoint(new Vector3(end.x, begin.y, 0)));

            Gizmos.DrawLine(transform.TransformPoint(new Vector3(begin.x, end.y, 0)),
                             transform.TransformPoint(new Vector3(end.x, end.y, 0)));

            Gizmos.DrawLine(transform.TransformPoint(new Vector3(begin.x, begin.y, 0)),
                             transform.TransformPoint(new Vector3(begin.x, end.y, 0)));

            Gizmos.DrawLine(transform.TransformPoint(new Vector3(end.x, begin.y, 0)),
                             transform.TransformPoint(new Vector3(end.x, end.y, 0)));
        }

        /// <summary>
        /// The rectangle corners are ordered after transforming, because rotation or negative scale
        /// can swap them.
        /// </summary>
        public bool IsPositionInside(Vector3 tr_pos)
        {
            // Every public method repeats this lazy fill, since any of them can be the first one
            // called.
            if (self_tr == null)
            {
                self_tr = transform;
            }

            var world_begin = self_tr.TransformPoint(new Vector3(begin.x, begin.y, 0));
            var world_end = self_tr.TransformPoint(new Vector3(end.x, end.y, 0));
            if (world_begin.x > world_end.x)
            {
                Util.Swap(ref world_begin.x, ref world_end.x);
            }
            if (world_begin.y > world_end.y)
            {
                Util.Swap(ref world_begin.y, ref world_end.y);
            }

            // The bounds are inclusive, so a point lying exactly on an edge counts as inside; the
            // z of tr_pos is never compared.
            if (tr_pos.x < world_begin.x || tr_pos.x > world_end.x)
            {
                return false;
            }
            if (tr_pos.y < world_begin.y || tr_pos.y > world_end.y)
            {
                return false;
            }

            return true;
        }

        public bool IsTouchInside(TouchData touch)
        {
            if (self_tr == null)
            {
                self_tr = transform;
            }

            // The clipper's screen depth sets where the touch ray is turned into a world point, so
            // the test happens in the clipper's plane.
            Vector3 zpos  = Camera.main.WorldToScreenPoint(transform.position);
            Vector3 space = touch.ToWorldPoint_InvY(zpos.z);

            var world_begin = self_tr.TransformPoint(new Vector3(begin.x, begin.y, 0));
            var world_end = self_tr.TransformPoint(new Vector3(end.x, end.y, 0));
            if (world_begin.x > world_end.x)
            {
                Util.Swap(ref world_begin.x, ref world_end.x);
            }
            if (world_begin.y > world_end.y)
            {
                Util.Swap(ref world_begin.y, ref world_end.y);
            }

            // As in IsPositionInside, the edges count as inside and only x and y of the converted
            // touch point are tested.
            if (space.x < world_begin.x)
            {
                return false;
            }
            if (space.y < world_begin.y)
            {
                return false;
            }
            if (space.x > world_end.x)
            {
                return false;
            }
            if (space.y > world_end.y)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the nearest ancestor ScrollBoardControl that has a clipper; with none, every
        /// touch counts as inside.
        /// </summary>
        static public bool IsTouchInside(Transform obj, TouchData touch)
        {
            // The walk starts at obj itself; a ScrollBoardControl whose clipper is null is passed
            // over and the search goes on to the parent.
            Transform current = obj;
            Clipper c = null;
            while (current != null)
            {
                ScrollBoardControl sbc = current.GetComponent<ScrollBoardControl>();
                if (sbc)
                {
                    c = sbc.clipper;
                    if (c != null)
                    {
                        break;
                    }
                }
                current = current.parent;
            }
            if (c == null)
            {
                return true;
            }
            return c.IsTouchInside(touch);
        }

        /// <summary>
        /// Cuts a quad, given in tr's local space, to the rectangle and moves its UVs by the same
        /// fraction. Example: x from 0 to 10, UV 0 to 1, clip edge at 2 gives x 2 and UV 0.2.
        /// </summary>
        public ClipState ClipRect(Transform tr, ref Vector2 v_begin, ref Vector2 v_end, ref Vector2 uv_begin, ref Vector2 uv_end)
        {
            if (self_tr == null)
            {
                self_tr = transform;
            }
            // World corners are cached and recomputed only when the clipper transform moved;
            // something else clearing hasChanged can leave them stale.
            if (self_tr.hasChanged == true)
            {
                world_begin = self_tr.TransformPoint(new Vector3(begin.x, begin.y, 0));
                world_end = self_tr.TransformPoint(new Vector3(end.x, end.y, 0));
                self_tr.hasChanged = false;
            }

            // The quad's coordinates are in tr's local space, so the clipper corners are brought
            // into that space; the swaps below undo any reversal from tr's rotation or negative
            // scale.
            var local_begin = tr.InverseTransformPoint(world_begin);
            var local_end = tr.InverseTransformPoint(world_end);
            if (local_begin.x > local_end.x) {
                Util.Swap(ref local_begin.x, ref local_end.x); 
            }
            if (local_begin.y > local_end.y) {
                Util.Swap(ref local_begin.y, ref local_end.y); 
            }

            // This test assumes v_begin.x is not above v_end.x; a quad whose edge only touches the
            // clip edge is not rejected and goes on as visible.
            if (v_end.x < local_begin.x || v_begin.x > local_end.x)
            {
                return ClipState.Invisible;
            }
            // v_begin.y above v_end.y marks a quad built top down, so each edge is compared with
            // the opposite bound.
            if (v_begin.y > v_end.y)
            {
                if(v_begin.y < local_begin.y || v_end.y > local_end.y)
                    return ClipState.Invisible;
            }
            else if (v_end.y < local_begin.y || v_begin.y > local_end.y)
            {
                return ClipState.Invisible;
            }

            // Computed after the rejection tests, so these lengths cover the whole unclipped quad.
            var v_length = v_end - v_begin;
            var uv_length = uv_end - uv_begin;

            var state = ClipState.Entire;
            // Example: x from -2 to 8 with UV 0 to 1 and a left clip edge at 0 gives v_begin.x 0
            // and uv_begin.x 0 + 1 * 2 / 10 = 0.2.
            if (v_begin.x < local_begin.x)
            {
                uv_begin.x += uv_length.x * (local_begin.x - v_begin.x) / v_length.x;
                v_begin.x = local_begin.x;
                state = ClipState.Partial;
            }
            if (v_end.x > local_end.x)
            {
                // Mirror of the left cut: the share of the width beyond the right edge comes off
                // uv_end.x.
                uv_end.x -= uv_length.x * (v_end.x - local_end.x) / v_length.x;
                v_end.x = local_end.x;
                state = ClipState.Partial;
            }
            if (v_begin.y > v_end.y)
            {
                // In a top-down quad v_length.y is negative. Example: y from 10 down to 0 with UV
                // y 0 to 1 and a clip at 2 gives v_end.y 2 and uv_begin.y 0 - 1 * 2 / -10 = 0.2,
                // so uv_begin pairs with the lower edge.
                if (v_end.y < local_begin.y)
                {
                    uv_begin.y -= uv_length.y * (local_begin.y - v_end.y) / v_length.y;
                    v_end.y = local_begin.y;
                    state = ClipState.Partial;
                }
                if (v_begin.y > local_end.y)
                {
                    // With the same quad and a top clip at 8, uv_end.y becomes 1 + 1 * 2 / -10 =
                    // 0.8 while v_begin.y drops to 8.
                    uv_end.y += uv_length.y * (v_begin.y - local_end.y) / v_length.y;
                    v_begin.y = local_end.y;
                    state = ClipState.Partial;
                }
            }
            else
            {
                // For a bottom-up quad, uv_begin.y pairs with v_begin.y, exactly as on the x axis.
                if (v_begin.y < local_begin.y)
                {
                    uv_begin.y += uv_length.y * (local_begin.y - v_begin.y) / v_length.y;
                    v_begin.y = local_begin.y;
                    state = ClipState.Partial;
                }
                if (v_end.y > local_end.y)
                {
                    uv_end.y -= uv_length.y * (v_end.y - local_end.y) / v_length.y;
                    v_end.y = local_end.y;
                    state = ClipState.Partial;
                }
            }
            // Entire means no edge moved and the ref arguments hold their input values; any trim
            // on any side gives Partial.
            return state;
        }

        /// <summary>
        /// Same clipping for a texture turned a quarter turn: horizontal cuts move the UV y range
        /// and vertical cuts move the UV x range.
        /// </summary>
        public ClipState ClipRect_UVFlipped(Transform tr, ref Vector2 v_begin, ref Vector2 v_end, ref Vector2 uv_begin, ref Vector2 uv_end)
        {
            if (self_tr == null)
            {
                self_tr = transform;
            }
            // Corners are always computed fresh here, with no hasChanged cache.
            var local_begin = tr.InverseTransformPoint(self_tr.TransformPoint(new Vector3(begin.x, begin.y, 0)));
            var local_end   = tr.InverseTransformPoint(self_tr.TransformPoint(new Vector3(end.x, end.y, 0)));

            if (local_begin.x > local_end.x) {
                Util.Swap(ref local_begin.x, ref local_end.x);
            }

            if (local_begin.y > local_end.y) {
                Util.Swap(ref local_begin.y, ref local_end.y); 
            }

            if (v_end.x < local_begin.x || v_begin.x > local_end.x)
            {
                return ClipState.Invisible;
            }
            if (v_begin.y > v_end.y)
            {
                if (v_begin.y < local_begin.y || v_end.y > local_end.y)
                    return ClipState.Invisible;
            }
            else if (v_end.y < local_begin.y || v_begin.y > local_end.y)
            {
                return ClipState.Invisible;
            }

            // Lengths are taken before any trim, as in ClipRect, so every cut is a share of the
            // full quad.
            Vector2 v_length = v_end - v_begin;
            Vector2 uv_length = uv_end - uv_begin;

            var state = ClipState.Entire;
            if (v_begin.x < local_begin.x)
            {
                // Example: x from -2 to 8 with UV y 0 to 1 and a left clip edge at 0 gives
                // uv_end.y 1 - 1 * 2 / 10 = 0.8, so the left vertex edge pairs with the top of the
                // UV y range.
                uv_end.y -= uv_length.y * (local_begin.x - v_begin.x) / v_length.x;
                v_begin.x = local_begin.x;
                state = ClipState.Partial;
            }
            if (v_end.x > local_end.x)
            {
                // A cut on the right raises uv_begin.y by the same share, so the right vertex edge
                // pairs with the low end of the UV y range.
                uv_begin.y += uv_length.y * (v_end.x - local_end.x) / v_length.x;
                v_end.x = local_end.x;
                state = ClipState.Partial;
            }
            if (v_begin.y > v_end.y)
            {
                if (v_end.y < local_begin.y)
                {
                    // Same sign reasoning as ClipRect's top-down case. Example: y from 10 down to
                    // 0 with UV x 0 to 1 and a clip at 2 gives uv_begin.x 0.2.
                    uv_begin.x -= uv_length.x * (local_begin.y - v_end.y) / v_length.y;
                    v_end.y = local_begin.y;
                    state = ClipState.Partial;
                }
                if (v_begin.y > local_end.y)
                {
                    uv_end.x += uv_length.x * (v_begin.y - local_end.y) / v_length.y;
                    v_begin.y = local_end.y;
                    state = ClipState.Partial;
                }
            }
            else
            {
                // For a bottom-up quad, uv_begin.x pairs with v_begin.y and uv_end.x with v_end.y.
                if (v_begin.y < local_begin.y)
                {
                    uv_begin.x += uv_length.x * (local_begin.y - v_begin.y) / v_length.y;
                    v_begin.y = local_begin.y;
                    state = ClipState.Partial;
                }
                if (v_end.y > local_end.y)
                {
                    uv_end.x -= uv_length.x * (v_end.y - local_end.y) / v_length.y;
                    v_end.y = local_end.y;
                    state = ClipState.Partial;
                }
            }
            return state;
        }

        /// <summary>
        /// Gives this clipper to every RenderBase under o, inactive ones included.
        /// </summary>
        static public void Setup_R(GameObject o, Clipper clipper)
        {
            // The search includes o itself, so a RenderBase on o also gets the clipper.
            var rbs = o.GetComponentsInChildren<RenderBase>(true);
            foreach (var rd in rbs)
            {
                rd.SetClipper(clipper);
            }
        }

        /// <summary>
        /// Uses the same search as Setup_R, including o and inactive children, but hands the
        /// clipper to each RenderBase through SetParentClipper.
        /// </summary>
        static public void Setup_R_ParentClipper(GameObject o, Clipper clipper)
        {
            var rbs = o.GetComponentsInChildren<RenderBase>(true);
            foreach (var rd in rbs)
            {
                rd.SetParentClipper(clipper);
            }
        }
    }
}
