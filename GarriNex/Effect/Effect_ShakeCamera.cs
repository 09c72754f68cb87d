/*
 * When fired, sends Shake with the power vector to the main camera. No receiver is required, so a
 * camera without a handler ignores it.
 */
using UnityEngine;

namespace GarriNex
{
	namespace Effect
	{
		public class Effect_ShakeCamera : Effect_EventBase
		{
			public Vector3 power = new Vector3( 0 , 0.1f , 0 );

			override public	void	FireNow () {
				Camera.main.SendMessage( "Shake" , power , SendMessageOptions.DontRequireReceiver );
			}
		}
	}
}
