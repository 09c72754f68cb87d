/*
 * Debug overlay that shows the target Animation's current clip time as a frame count at 30 per
 * second, so 1.5 s shows 45. Outside debug builds the object deactivates in Awake.
 */
using UnityEngine;
using TelteLor.UI;

namespace GarriNex.CinemaIntro
{
	public class CI_CinemaFrameInfo : MonoBehaviour 
	{
		public static CI_CinemaFrameInfo instance;
		public Animation target;
		public TextLabel text;
		
		private void InitSingleton()
		{
			instance = this;
		}
		
		private void OnDestroy()
		{
			instance = null;
		}

		private void Awake () 
		{
			if(!Debug.isDebugBuild){
				gameObject.SetActive(false);
			}
		}
		
		private void Start () 
		{
		
		}
		
		private void Update () 
		{
			if(target != null && target.isPlaying){
				float f = target[target.clip.name].time;
				int n = (int)(f * 30);
				text.SetText(n.ToString("N0"));
			}
		}
	}
}
