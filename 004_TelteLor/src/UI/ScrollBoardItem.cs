using UnityEngine;

namespace TelteLor.UI
{
	// One row of a ScrollBoardControl. height eases toward target_height (fold / unfold) and the
	// owner lays its rows out again while it moves.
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
