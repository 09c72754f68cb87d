/*
 * Deactivates target_obj's GameObject when the event fires.
 */
using UnityEngine;

namespace GarriNex
{
	namespace Effect
	{
		public class Effect_Hide : Effect_EventBase
		{
			public Transform target_obj;

			override public	void	FireNow () {
				target_obj.gameObject.SetActive( false );
			}
		}
	}
}
