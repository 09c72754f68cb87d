using UnityEngine;
namespace TelteLor.Scene
{
	/// <summary>
	/// Plays the attached Animation delay_time seconds after every enable.
	/// </summary>
	public class DelayStartAnimation : MonoBehaviour {
	
		public	float	delay_time;
		private	float	start_time;
	
		// Use this for initialization
		void Start () {
			start_time	= Time.time + delay_time;
		}
	
		void OnEnable()
		{
			start_time	= Time.time + delay_time;
		}
	
		// Update is called once per frame
		void Update () {
			// Zero marks a finished run, so a computed start time of exactly 0 would never fire.
			if( start_time != 0 && Time.time >= start_time )
			{
				if ( animation != null )
				{
					animation.Play();
				}
			
				start_time = 0;		// Stop!
			}
		}
	}

}
