/*
 * Effect event that fades out the registered caption when fired.
 */
using UnityEngine;
using GarriNex.Effect;

namespace GarriNex.CinemaIntro
{
	public class CI_CaptionHide : Effect_EventBase
	{
		
		public override void FireNow()
		{
			CI_Caption.instance.Hide();
		}
	}
}
