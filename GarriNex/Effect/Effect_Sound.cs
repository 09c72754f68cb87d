/*
 * Plays the assigned audio clip through SoundEffectModule whenever FireNow is called on this event
 * component.
 */
using UnityEngine;
using TelteLor.Audio;

namespace GarriNex
{
	namespace Effect
	{
		/// <summary>
		/// Unity callbacks of this component also run in edit mode.
		/// </summary>
		[ExecuteInEditMode]
		public class Effect_Sound : Effect_EventBase
		{
			public AudioClip		audio_data;

			/// <summary>
			/// A missing clip plays nothing.
			/// </summary>
			override public	void	FireNow () {
				if( this.audio_data != null ) {
					SoundEffectModule.Play( this.audio_data , 0.0f );
				}
			}
		}
	}
}
