/*
 * When fired, sends Event_Hit with damage_ratio to the basic param's event callback, doing nothing
 * when there is no callback.
 */
using UnityEngine;

namespace GarriNex
{
	namespace Effect
	{
		[ExecuteInEditMode]
		public class Effect_HitEvent : Effect_EventBase
		{
			Effect_BasicParam basic_param;

			public float damage_ratio = 1.0f;

			private	void Awake() {
				basic_param = Find_BasicParam ();
			}

			override public	void	FireNow () {
				if( this.basic_param.event_callback != null ) {
					this.basic_param.event_callback.SendMessage( "Event_Hit" , this.damage_ratio );
				}
			}
		}
	}
}
