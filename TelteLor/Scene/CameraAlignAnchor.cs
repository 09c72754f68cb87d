/*
 * Keeps an object at a fixed screen-relative spot across aspect ratios. In edit mode, ticking
 * update_now records the world position, the normalized screen position (x measured from the right
 * edge for Right) and the camera fov. In play mode, UpdateAnchor turns that record back into a
 * world point and moves the parent by the difference. Outside the editor this runs once unless
 * realtime_update is set; inside the editor it runs every frame.
 */
using UnityEngine;
namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class CameraAlignAnchor : MonoBehaviour {
	
		public	enum	AlignType
		{
			Left,
			Right,
			Center
		}
	
		public	AlignType	align		= AlignType.Left;
		public	bool		realtime_update	= false;
	
		public	bool		update_now = false;
	
		public	float	camera_fov = 30.5f;
	
		public	Vector3		or_pos;
		public	Vector3		screen_pos;
		public	Vector3		target_pos;
	
		private	Transform	tr;
		private	bool		init;
	
		void Start () {
		
		}
	
		void Awake () {
			tr = transform;
			init = false;
		}
	
		void OnDrawGizmosSelected() {
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(transform.position , 0.01f );
		}
		void LateUpdate () {
			if(Application.isPlaying)
			{
				if ( Application.isEditor )
				{
					UpdateAnchor();
				}else
				{
					if ( init == false || realtime_update )
					{
						UpdateAnchor();
						init = true;
					}
				}
			}else
			{
				if( update_now )
				{
					// The flag is cleared first, so each tick captures the values exactly once.
					update_now = false;
				
					or_pos		= transform.position;
					screen_pos	= Camera.main.WorldToScreenPoint(transform.position);
				
					if( align == AlignType.Right )
					{
						screen_pos.x = Screen.width - screen_pos.x;
					}
				
					screen_pos.x /= Screen.width;
					screen_pos.y /= Screen.height;
				
					camera_fov	= Camera.main.fieldOfView;
				}
			}
		}
	
		void	UpdateAnchor()
		{
			Vector3	new_pos;
		
			new_pos = new Vector3();
		
			// The reference aspect is 4:3, and x is scaled by 4/3 over the current aspect. At
			// 16:9, an x of 0.3 becomes 0.3 × 0.75 = 0.225.
			float	game_width	= 4.0f/3.0f;
			float	screen_width	= (float) Screen.width / (float) Screen.height;
			float	near_add	= 0;
		
			// When the current fov differs from the captured one, depth is scaled by the ratio of
			// tangents; at an equal fov, z stays as captured.
			if( Camera.main.fieldOfView != camera_fov )
			{
				// 근평면의 fov를 결정하고 있구나!!
				float	new_w = screen_pos.z * Mathf.Tan(camera_fov*Mathf.Deg2Rad) / Mathf.Tan(Camera.main.fieldOfView*Mathf.Deg2Rad);
				near_add = (new_w - screen_pos.z);
			}
			new_pos.z = screen_pos.z + near_add;
			new_pos.x = screen_pos.x * game_width / screen_width;
		
		
			if( align == AlignType.Center )
			{
				new_pos.x = 0.5f;
			}
			new_pos.y = screen_pos.y;
		
			new_pos.x *= Screen.width;
			new_pos.y *= Screen.height;
		
			// Right alignment is mirrored back from the right edge, matching how it was captured.
			if( align == AlignType.Right )
			{
				new_pos.x = Screen.width - new_pos.x;
			}
		
		
			target_pos = Camera.main.ScreenToWorldPoint(new_pos);
		
			if(target_pos != tr.position )
			{
				Vector3	t = target_pos - transform.position;
				// The parent is moved rather than this object, so the whole parent hierarchy
				// shifts; a parent is required.
				transform.parent.position += t;
			}
		}

	}

}
