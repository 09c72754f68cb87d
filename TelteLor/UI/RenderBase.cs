using UnityEngine;

namespace TelteLor.UI
{
	// Base of the framework's mesh renderers: clipping, alpha fading and render queue offset.
	public abstract class RenderBase : MonoBehaviour
	{
		// Set when a renderer dropped a mesh or material; the counter tells how many are pending.
		public static int garbage_count;

		protected void MarkGarbageCollect()
		{
			garbage_count++;
		}

		public virtual void SetClipper(Clipper c)
		{
		}

		public virtual void SetParentClipper(Clipper c)
		{
		}

		public virtual Material CreateAlphaFadingMaterial()
		{
			return null;
		}

		public virtual void StartAlphaFading(Color start_color)
		{
		}

		public virtual void SetAlphaFading(Color c)
		{
		}

		public virtual void EndAlphaFading()
		{
		}

		public virtual void MoveRenderQueueOffset(int delta)
		{
		}

		public static void EndAlphaFading(Transform root)
		{
			foreach (RenderBase rb in root.GetComponentsInChildren<RenderBase>(true))
				rb.EndAlphaFading();
		}

		public static void MoveRenderQueueOffset(Transform root, int delta)
		{
			foreach (RenderBase rb in root.GetComponentsInChildren<RenderBase>(true))
				rb.MoveRenderQueueOffset(delta);
		}
	}
}
