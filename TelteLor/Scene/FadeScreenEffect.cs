/*
 * After StartEffect, waits start_delay_time and then fades the renderer's material colour from
 * start_color to target_color. With reverse requested, it next sends OnFadeScreenEffect to
 * callback_object, waits reverse_delay_time and fades back to start_color. The final leg ends by
 * deactivating the object.
 */
using UnityEngine;

namespace TelteLor.Scene 
{
	[ExecuteInEditMode]
	public class FadeScreenEffect : MonoBehaviour {
	
		public	float		reverse_delay_time;
		public	float		start_delay_time;
		public	float		fade_duration ;
	
		public	Color		target_color	= new Color(1.0f , 1.0f , 1.0f , 1.0f);
		public	Color		start_color	= new Color(0.0f , 0.0f , 0.0f , 0.0f);
	
		public GameObject	callback_object;
		private	string		callback_method;
	
		private Color		cur_color			= new Color(0.0f , 0.0f , 0.0f , 0.0f);
		private Color		cur_target_color	= new Color(0.0f , 0.0f , 0.0f , 0.0f);
	
		private	bool		bRun;
		private	float		fade_speed;
		private	bool		bReverse;
	
		private	float		next_time;
	
		void Awake ()
		{
			bRun	= false;
		}
		// Use this for initialization
		void Start () 
		{
			if( fade_duration > 0 )
			{
				// This is the colour step rate per second; for example, a duration of 0.5 gives 2.
				// A zero or negative duration falls back to a rate of 10.
				fade_speed = 1.0f / fade_duration;
			}else
			{
				fade_speed = 10.0f;
			}
		
			renderer.material.color = start_color;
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
			
				if ( cur_target_color != cur_color )
				{
					// The renderer is shown only once stepping begins, after the start delay.
					renderer.enabled		= true;
					cur_color		= Util.MoveTowards( cur_color ,cur_target_color , fade_speed * Time.deltaTime );
					renderer.material.color	= cur_color;
				
					if ( cur_target_color == cur_color )
					{
						if( bReverse )
						{
							next_time = Time.time + reverse_delay_time;
						
							callback_object.SendMessage("OnFadeScreenEffect");
							// Fading now heads back to start_color, and clearing bReverse makes
							// the next arrival deactivate the object.
							cur_target_color	= start_color;
							bReverse			= false;
						}else
						{
							bRun		= false;
							gameObject.SetActive(false);
						}
					}
				}
			}else
			{
				// While idle, the renderer is kept hidden.
				renderer.enabled = false;
			}
		}
	
		public	void	StartEffect( bool b )
		{
			gameObject.SetActive(true);
		
			renderer.material.color	= start_color;
			// The renderer stays hidden during the start delay, so start_color is not shown before
			// fading begins.
			renderer.enabled		= false;
			cur_color				= start_color;
			cur_target_color		= target_color;
		
			next_time				= Time.time + start_delay_time;
		
			bRun					= true;
			bReverse				= b;
		}
	
	}
}
