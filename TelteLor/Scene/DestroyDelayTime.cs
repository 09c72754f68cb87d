/*
 * Destroys its GameObject once Time.time reaches the time set by Setup. The static overload adds
 * the component and calls Setup in one step.
 */
using UnityEngine;
namespace TelteLor.Scene
{
	public class DestroyDelayTime : MonoBehaviour {
	
		private	float	destroy_time;
		// Use this for initialization
		void Start () {
		
		}
	
		// Update is called once per frame
		void Update () {
			// Until Setup runs, destroy_time is 0, so the object is destroyed on its first Update.
			if( Time.time >= destroy_time )
			{
				GameObject.Destroy(gameObject);
			}
		}
	
		public	void	Setup( float delay_time )
		{
			destroy_time = Time.time + delay_time;
		}
	
		public	static void	Setup( GameObject	new_o , float delay_time )
		{
			new_o.AddComponent<DestroyDelayTime>().Setup(delay_time);
		}
	}
}
