/*
 * Fading description panel; GetHeight reports base_height unless a subclass overrides it.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
	using TelteLor.UI;

	public class UI_CharSelect_Desc_Base : AlphaFader
	{
		public float base_height;

		public virtual float GetHeight() {
			return base_height;
		}
	}
}
