using UnityEngine;

namespace GarriNex.Effect{
	// Parents this object to a bone of the caster with the given local pose.
	public class Effect_AttachToBone : Effect_EventBase {
		public string bone_name;
		public Vector3 local_position;
		public Quaternion local_rot = Quaternion.identity;
		public Vector3 local_scale = Vector3.one;

		public override void FireNow() {
			Effect_BasicParam bp = Find_BasicParam();
			if (bp == null)
				return;

			Transform bone = bp.FindBone(bone_name);
			if (bone == null)
				return;

			Transform tr = transform;
			tr.parent = bone;
			tr.localPosition = local_position;
			tr.localRotation = local_rot;
			tr.localScale = local_scale;
		}
	}
}
