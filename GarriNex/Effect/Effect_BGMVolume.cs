/*
 * When the event fires, sets the background music volume to volume through BGMModule.
 */
using UnityEngine;
using TelteLor.Scene;
using TelteLor.Audio;

namespace GarriNex.Effect{
	public class Effect_BGMVolume : Effect_EventBase {
		public float volume = 1.0f;
		
		public override void FireNow() {
			BGMModule.SetVolume(volume);
		}
	}
}
