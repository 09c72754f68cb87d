/*
 * When fired, sends Event_Custom carrying this component, with its event_name and f_params, to the
 * caster in basic_param; without a caster nothing happens.
 */
using UnityEngine;
using TelteLor.Scene;

namespace GarriNex.Effect{
	public class Effect_Custom : Effect_EventBase {
		public string event_name;	
		public float[] f_params;
		public string param_comment;
		
		private Effect_BasicParam basic_param;
		
		void Awake() {
			basic_param = Find_BasicParam();
		}
		
		public override void FireNow() {
			if (basic_param.event_callback != null) {
				basic_param.event_callback.SendMessage("Event_Custom", this);
			}
		}
	}
}
