/*
 * Deactivates hide_object once start_delay_time has passed after Awake, and then stops. This also
 * runs in edit mode.
 */
using UnityEngine;
namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class ObjHide : MonoBehaviour {
	
		public	float	start_delay_time;
		private	float	next_time;

		public GameObject	hide_object;
	
		private	bool	bRun;
	
		void Awake ()
		{
			bRun	= true;
		
			next_time = Time.time + start_delay_time;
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
			
				hide_object.SetActive(false);

				bRun = false;
			}
		}
	
	}

}
