using UnityEngine;

namespace GarriNex.Effect{
	// Action camera shot from camera_pos toward camera_target (bone names) between begin and end.
	public class Effect_ActionCamera : Effect_DoubleEventBase {
		public string camera_pos;
		public string camera_target;
		public bool no_ease_in;

		[HideInInspector]
		public Effect_BasicParam basic_param;

		void Awake() {
			basic_param = Find_BasicParam();
		}

		public override void FireBegin() {
			Camera.main.SendMessage("Start_ActionCamera", this, SendMessageOptions.DontRequireReceiver);
		}

		public override void FireEnd() {
			Camera.main.SendMessage("End_ActionCamera", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}
