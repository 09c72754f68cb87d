/*
 * On begin and end events, messages the main camera to start and end a background blackout,
 * passing this component; a missing receiver is ignored.
 */
using UnityEngine;
using TelteLor.Scene;
using TelteLor.Audio;

namespace GarriNex.Effect{
	public class Effect_BlackOut : Effect_DoubleEventBase{
		[HideInInspector]
		public Effect_BasicParam basic_param;
		
		void Awake() {
			basic_param = Find_BasicParam();
		}

		public override void FireBegin () {
			Camera.main.SendMessage("Start_BgBlackOut", this, SendMessageOptions.DontRequireReceiver);
		}

		public override void FireEnd() {
			Camera.main.SendMessage("End_BgBlackOut", this, SendMessageOptions.DontRequireReceiver);
		}
		
	
	}
}
