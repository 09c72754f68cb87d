/*
 * When the event fires, stops the background music through BGMModule.
 */
using UnityEngine;
using TelteLor.Scene;
using TelteLor.Audio;

namespace GarriNex.Effect{
	public class Effect_BGMStop : Effect_EventBase {
		public float volume = 1.0f;
		
		public override void FireNow() {
			BGMModule.Stop();
		}
	}
}
