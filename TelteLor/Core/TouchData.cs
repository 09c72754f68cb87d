using UnityEngine;

namespace TelteLor
{
	// One touch; pos is in screen pixels with y counted from the top of the screen.
	public class TouchData
	{
		public Vector3 pos;

		public void Set(TouchData t)
		{
			pos = t.pos;
		}

		// Maps pos as it is stored (y from the top) to the world at the given screen depth.
		public Vector3 ToWorldPoint(float depth)
		{
			return Camera.main.ScreenToWorldPoint(new Vector3(pos.x, pos.y, depth));
		}

		// Maps the point under the finger (y turned back to count from the bottom) to the world.
		public Vector3 ToWorldPoint_InvY(float depth)
		{
			return Camera.main.ScreenToWorldPoint(new Vector3(pos.x, Screen.height - pos.y, depth));
		}
	}
}
