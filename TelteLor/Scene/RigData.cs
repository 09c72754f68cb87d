using UnityEngine;

namespace TelteLor.Scene
{
	// A part to attach to a rig: the bone it goes on, its local pose and its equip slot.
	public class RigData : MonoBehaviour
	{
		public string target;
		public string slot;
		public Vector3 local_position;
		public Quaternion local_rot = Quaternion.identity;
		public Vector3 local_scale = Vector3.one;
	}
}
