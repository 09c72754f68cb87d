/*
 * Popup panel root that deactivates its GameObject once a fade-out finishes; a fade-in leaves it
 * active.
 */
using UnityEngine;

using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Quest_InfoRoot : PopupPanel
	{
		public UI_Quest_InfoRoot()
		{
		}
		
		
		void OnFadeEnd( bool is_fade_out )
		{
			if( is_fade_out )
			{
				gameObject.SetActive( false );
			}
		}
		
	}
}
