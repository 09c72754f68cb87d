/*
 * One speech bubble that can expire after a lifetime and can follow a world transform. Each frame
 * it casts a ray from the origin toward the main camera against the "ui" layer and places itself
 * at the hit point plus local_pos. Its local height is capped.
 */
using UnityEngine;

using TelteLor.UI;

namespace GarriNex.MainUI
{
	public class UI_SpeechList_Icon : MonoBehaviour
	{
		public FrameBoard board;
		public Texture[]	texs;
		public TextLabel text_speech;
		
		private float end_time = 0f;
		public Transform	tr_origin;
		public BoxCollider ui_collider;
		/// <summary>
		/// -1 means the bubble never expires; SetLifeTime turns on timed removal.
		/// </summary>
		public int life_time = -1;
		public Vector3	local_pos = Vector3.zero;
		
		private RaycastHit hit = new RaycastHit();
		private Vector3	last_pos = new Vector3();
		
		public UI_SpeechList_Icon()
		{
		}
		
		public void Awake()
		{
			// Reparenting under the collider makes the local height cap below apply in the
			// collider's space.
			if( ui_collider != null ) 
				transform.parent = ui_collider.transform;
		}
		
		public void SetLifeTime( int t )
		{
			life_time = t;
			end_time = Time.time + t;
		}
		
		public void SetOriginTransformInfo( Transform origin)
		{
			if(ui_collider !=null)
			{
				// Without a collider the origin is ignored and the bubble follows nothing.
				ui_collider.collider.enabled = true;
				tr_origin = origin;
			}
		}
		
		public void Update()
		{
			if(life_time != -1 && Time.time > end_time )
			{
				if( ui_collider != null )
					ui_collider.collider.enabled = false;
				
				// On expiry the bubble is handed back through UI_SpeechList.instance, which must
				// already be set.
				UI_SpeechList.instance.DestroySpeech( this );
			}
			
			if( ui_collider != null && tr_origin != null)
			{
				int ui_layer = 1 << LayerMask.NameToLayer( "ui" );
				
				// 캐릭터로렉쏴서 맞은 곳에 배치된다.
				if( Physics.Raycast( tr_origin.position, Camera.main.transform.position - tr_origin.position, out hit, float.PositiveInfinity, ui_layer ) ) 
				{
					Debug.DrawLine( tr_origin.position, hit.point );
					transform.position = hit.point + local_pos;
					// Clamps local y to at most 0.7852208 and keeps x and z from the hit position.
					if(transform.localPosition.y >= 0.7852208f)
					{
						last_pos.x = transform.localPosition.x;
						last_pos.y = 0.7852208f;
						last_pos.z = transform.localPosition.z;
						transform.localPosition = last_pos;
					}
				}
			}
		}
		
		public void SetSpeechText( string text )
		{
			text_speech.SetText( text );
		}
	}
}
