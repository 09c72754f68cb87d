/*
 * Holds inspector references to a DelayStartAnimation, a Transform and a Collider, and has no
 * behavior.
 */
using UnityEngine;
using TelteLor.Scene;

namespace GarriNex.Effect{
	public class Effect_Control : MonoBehaviour {
		public DelayStartAnimation ctrl_ani_delay_start;
		public Transform real_obj;
		public Collider obj_collider;

		void Start () {
		}
		
		void Update () {
		}
		
	}
}
