/*
 * Spawns a copy of attach_source when the begin event fires. The copy is parented under the target
 * bone named by its RigData, or under the caster's transform when no bone is found, and RigData's
 * local placement is applied to it. The end event destroys the copy.
 */
using UnityEngine;
using TelteLor.Scene;

namespace GarriNex.Effect{
	public class Effect_AttachToTargetBone : Effect_DoubleEventBase {
		public GameObject attach_source;
		private Effect_BasicParam basic_param;
		private GameObject spawned_instance;

		private void Awake() {
			basic_param = Find_BasicParam();
		}

		public override void FireBegin () {
			// Only one copy exists at a time, so a second begin before FireEnd does nothing.
			if (spawned_instance != null)
				return;

			spawned_instance = GameObject.Instantiate(attach_source) as GameObject;

			RigData attach_data = spawned_instance.GetComponent<RigData>();
			if (attach_data == null) {
				Debug.LogError("attach_data is null");
				return;
			}
			
			Transform tr = spawned_instance.transform;
			
			Transform t = basic_param.FindTargetBone(attach_data.target);
			if (t == null && basic_param.event_callback != null)
				t = basic_param.event_callback.transform;
				
			tr.parent = t;
			tr.localPosition = attach_data.local_position;
			tr.localScale = attach_data.local_scale;
			tr.localRotation = attach_data.local_rot;
		}
		
		public override void FireEnd() {
			if (spawned_instance != null) {
				GameObject.Destroy(spawned_instance);
				spawned_instance = null;
			}			
		}
	}
}
