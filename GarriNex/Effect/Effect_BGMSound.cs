/*
 * When the event fires, plays bgm_audio through BGMModule, looping if loop is set.
 */
using UnityEngine;
using TelteLor.Scene;
using TelteLor.Audio;

namespace GarriNex.Effect{
	public class Effect_BGMSound : Effect_EventBase {
		public AudioClip bgm_audio;
		public bool loop;
		
		public override void FireNow() {
			BGMModule.Play(bgm_audio, loop);
		}
	}
}
