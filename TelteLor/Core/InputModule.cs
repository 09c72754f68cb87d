/*
 * Reads the left mouse button as a single touch and tests screen points against UI colliders
 * without the physics engine. Touch positions are stored with y counted from the top, and Hit
 * turns y back before it builds the camera ray. The static enable_collision flag and col_filters
 * array gate every hit test. layer is a shared counter, so each LayerUp needs a matching LayerDown
 * to bring it back to its earlier value.
 */
using UnityEngine;

namespace TelteLor
{
	// Single-touch input (the mouse's left button) and hit tests against the UI colliders.
	public static class InputModule
	{
		// Controls take input only on the current layer; popups raise it while shown.
		public static int layer;
		// false: nothing is hit. col_filters, when set, are the only colliders that can be hit.
		public static bool enable_collision = true;
		public static Collider[] col_filters;

		public static void LayerUp()
		{
			layer++;
		}

		public static void LayerDown()
		{
			layer--;
		}

		static TouchData Current()
		{
			TouchData t = new TouchData();
			Vector3 m = Input.mousePosition;
			// Flips y so it counts from the top: on a 1080-pixel screen a mouse y of 1000 becomes
			// 80.
			t.pos = new Vector3(m.x, Screen.height - m.y, 0);
			return t;
		}

		public static TouchData SingleTouchDown()
		{
			return Input.GetMouseButtonDown(0) ? Current() : null;
		}

		public static TouchData SingleTouchUp()
		{
			return Input.GetMouseButtonUp(0) ? Current() : null;
		}

		public static TouchData SingleTouchMove()
		{
			return Input.GetMouseButton(0) ? Current() : null;
		}

		public static bool SingleTouchDown(ref TouchData t)
		{
			// The ref overloads copy into the caller's TouchData and return false, leaving it
			// untouched, when the button is not in that state.
			return Fill(SingleTouchDown(), ref t);
		}

		public static bool SingleTouchUp(ref TouchData t)
		{
			return Fill(SingleTouchUp(), ref t);
		}

		public static bool SingleTouchMove(ref TouchData t)
		{
			return Fill(SingleTouchMove(), ref t);
		}

		static bool Fill(TouchData src, ref TouchData t)
		{
			if (src == null)
				return false;
			t.Set(src);
			return true;
		}

		// The nearest enabled collider under pos, or null.
		public static Collider HitCollider(Vector3 pos)
		{
			Collider best = null;
			float best_dist = float.MaxValue;
			RaycastHit hit = new RaycastHit();
			// Tests every Collider found in the scene, so the cost grows with the collider count;
			// the smallest ray distance wins.
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				float d;
				if (Hit(c, pos, ref hit, out d) && d < best_dist)
				{
					best = c;
					best_dist = d;
				}
			}
			return best;
		}

		public static bool HitCollider(Collider col, Vector3 pos)
		{
			RaycastHit hit = new RaycastHit();
			return HitCollider(col, pos, ref hit);
		}

		public static bool HitCollider(Collider col, Vector3 pos, ref RaycastHit hit)
		{
			float d;
			return Hit(col, pos, ref hit, out d);
		}

		// Casts the camera ray through pos against the collider's world bounds (slab test).
		static bool Hit(Collider col, Vector3 pos, ref RaycastHit hit, out float dist)
		{
			dist = 0;
			Camera cam = Camera.main;
			// A hit needs a main camera and an enabled collider on an active object.
			if (!enable_collision || col == null || cam == null || !col.enabled || !col.gameObject.activeInHierarchy)
				return false;
			if (col_filters != null && System.Array.IndexOf(col_filters, col) < 0)
				return false;
			float y = Screen.height - pos.y;
			Vector3 origin = cam.ScreenToWorldPoint(new Vector3(pos.x, y, cam.nearClipPlane));
			Vector3 dir = cam.ScreenToWorldPoint(new Vector3(pos.x, y, cam.nearClipPlane + 1f)) - origin;
			Bounds b = col.bounds;
			float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z };
			float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
			// t_min starts at 0, so boxes wholly behind the near plane are missed, and a box that
			// contains the origin gives distance 0.
			float t_min = 0, t_max = float.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-6f)
				{
					if (o[i] < lo[i] || o[i] > hi[i])
						return false;
					continue;
				}
				// Example: origin z -10, dir z 1 and a box from z -1 to 1 give t1 9 and t2 11,
				// which narrows the interval to [9, 11]; an empty interval on any axis is a miss.
				float t1 = (lo[i] - o[i]) / d[i];
				float t2 = (hi[i] - o[i]) / d[i];
				t_min = Mathf.Max(t_min, Mathf.Min(t1, t2));
				t_max = Mathf.Min(t_max, Mathf.Max(t1, t2));
				if (t_min > t_max)
					return false;
			}
			// Scales the ray parameter by the direction's length to get the world distance from
			// the origin on the near plane.
			dist = t_min * dir.magnitude;
			hit.point = origin + dir * t_min;
			hit.collider = col;
			return true;
		}
	}
}
