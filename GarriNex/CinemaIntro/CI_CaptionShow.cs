/*
 * Effect event that looks up string_id in MultiLangTable and shows the result as the caption.
 */
using UnityEngine;
using GarriNex.Effect;

namespace GarriNex.CinemaIntro
{
	public class CI_CaptionShow : Effect_EventBase
	{
		public string message;
		public string string_id;
		
		public override void FireNow()
		{
			CI_Caption.instance.Show(TelteLor.UI.MultiLangTable.GetString(string_id));
		}
	}
}
