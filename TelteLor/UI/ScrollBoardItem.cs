/*
 * Holds a row's size for ScrollBoardControl and eases height toward target_height each frame,
 * asking the owner to lay out again while it changes.
 */
using UnityEngine;

namespace TelteLor.UI
{
	// A ScrollBoardControl row; height eases toward target_height.
	public class ScrollBoardItem : MonoBehaviour
	{
		public float height = 1;
		public float target_height = 1;
		public Collider col;
		public ScrollBoardControl owner;

		public virtual void Start()
		{
		}

		public virtual void Update()
		{
			if (height != target_height)
			{
				// The step is ten times the gap per second with a 0.01 floor, so the last small
				// gap closes within a few frames.
				float d = Mathf.Max(Mathf.Abs(target_height - height) * 10.0f * Time.deltaTime, 0.01f);
				height = Mathf.MoveTowards(height, target_height, d);
				if (owner != null)
					owner.MarkRearrange();
			}
		}

		public virtual void OnSelected()
		{
		}

		public virtual void OnDeselected()
		{
		}
	}
}
