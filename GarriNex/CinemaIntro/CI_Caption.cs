/*
 * Fading caption panel with a text label. InitSingleton registers it and hides it. Show sets the
 * text and fades in, and the object deactivates once a fade-out ends.
 */
using UnityEngine;
using TelteLor.UI;

namespace GarriNex.CinemaIntro
{
	public class CI_Caption : AlphaFader
	{
		public static CI_Caption instance;
		
		public TextLabel msg;
		
		public void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
		}
		public void OnDestroy()
		{
			instance = null;
		}
		
		public void Show(string txt)
		{
			msg.SetText(txt);
			gameObject.SetActive(true);
			FadeIn();
		}
		
		public void Hide()
		{
			FadeOut();
		}
		
		private void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out){
				gameObject.SetActive(false);
			}
		}
		
	}
}
