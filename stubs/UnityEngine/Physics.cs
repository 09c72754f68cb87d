// Part of the Unity engine's plain stand-in: colliders, rigidbody, raycasts (which hit nothing) and particles.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		/// <summary>
		/// A zero-size box at the transform's position, where Unity gives the collider's real world
		/// extent.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		public override Bounds bounds
		{
			get
			{
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
				for (int i = 0; i < 8; i++)
				{
					Vector3 c = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
					Vector3 w = transform.TransformPoint(c);
					min = new Vector3(Mathf.Min(min.x, w.x), Mathf.Min(min.y, w.y), Mathf.Min(min.z, w.z));
					max = new Vector3(Mathf.Max(max.x, w.x), Mathf.Max(max.y, w.y), Mathf.Max(max.z, w.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
	}

	public class Rigidbody : Component
	{
		public bool freezeRotation;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Collider collider;
	}

	public static class Physics
	{
		/// <summary>
		/// Never reports a hit, unlike Unity's Raycast; hitInfo comes back empty.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public class ParticleSystem : Component
	{
		public bool loop = true;
		public float duration = 5f;
		public float startDelay;
		public void Play() { }
		public void Stop() { }
	}
}
