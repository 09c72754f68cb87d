/*
 * After StartAction, waits start_delay_time and then sends OnOneTimeCallback to callback_object
 * once. bRun starts false, so nothing happens until StartAction is called.
 */
using UnityEngine;
namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class OneTimeCallback : MonoBehaviour {
	
		public	float	start_delay_time;
		private	float	next_time;

		public GameObject	callback_object;
		private	string		callback_method;
	
		private	bool	bRun;

		void Awake ()
		{
		}
	
		// Use this for initialization
		void Start () 
		{
		}
	
		// Update is called once per frame
		void Update () 
		{
			if ( bRun == true )
			{
				if ( Time.time < next_time )
				{
					return;
				}
				callback_object.SendMessage("OnOneTimeCallback");
				gameObject.SetActive(true);
			
				bRun = false;
			}
		}
	
		public	void	StartAction()
		{
			// The object activates itself first so that its Update can run and check the delay.
			gameObject.SetActive(true);
			next_time = Time.time + start_delay_time;
			bRun = true;
		}
	
	}
}
