/*
 * Moves its transform, a singleton camera, toward a target pose every frame, in the editor and at
 * runtime. In edit mode, with both follow transforms set, it snaps to look from follow_pos toward
 * follow_target, offset by local_pos plus scroll_pos wrapped into the range 0 to scroll_wrap. In
 * play mode, Process_FollowTarget or Process_Scroll first sets target_pos and target_rot, and
 * Update then eases cur_pos and cur_rot toward them and adds a decaying shake. Awake clears the
 * follow transforms in play mode, so following starts only through Start_FollowTarget. After each
 * update the transform is passed to SceneChanger.base_instance when there is one.
 */
using UnityEngine;
using GarriNex.Field;

namespace GarriNex.Field
{
	[ExecuteInEditMode]
	public class GraphicTeam_FieldCamera : MonoBehaviour {
		/// <summary>
		/// Holds whichever instance ran Awake last.
		/// </summary>
		public static GraphicTeam_FieldCamera instance = null;

		public Vector3 local_rot = Vector3.zero;
		public Vector3 local_pos = Vector3.zero;

		public float scroll_pos = 0f;
		public float scroll_wrap = 10f;
		
		public Vector3 base_offset_rot = Vector3.zero;
		public Vector3 base_offset = Vector3.zero;

		public Transform follow_target;
		public Transform follow_pos;

		public FieldRoot field_root = null;
		public Transform ui_root = null;

		private Transform tr;
		private Transform field_tr;

		/// <summary>
		/// Taken once in Awake; Process_Scroll builds the scroll pose from these.
		/// </summary>
		private Quaternion base_rot;
		private Vector3 base_pos;
		private Quaternion target_rot;
		private Vector3 target_pos;

		/// <summary>
		/// Start time for the 0.3 s blend in Update and the 0.5 s speed switch in
		/// Process_FollowTarget.
		/// </summary>
		private float follow_start_time = 0f;

		private Vector3 shake_power = Vector3.zero;

		private float pos_interpolation_speed = 5f;
		private float rot_interpolation_speed = 2f;

		/// <summary>
		/// Last pose written to the transform; blending starts from it, and unchanged values are
		/// not written again.
		/// </summary>
		private Vector3 cur_pos;
		private Quaternion cur_rot;
		void Awake()
		{
			instance = this;
			tr = transform;

			if( field_root != null )
			{
				field_tr = field_root.transform;
			}

			base_pos = tr.position;
			base_rot = tr.rotation;

			target_pos = tr.position;
			target_rot = tr.rotation;

			// At runtime the camera starts in scroll mode even if follow transforms were assigned
			// for the editor preview.
			if( Application.isPlaying )
			{
				follow_target = null;
				follow_pos = null;
			}

			cur_pos = tr.position;
			cur_rot = tr.rotation;
		}

		void Start()
		{
		}

		void OnDrawGizmos()
		{
			if( follow_target == null || follow_pos == null )
			{
				return;
			}

			Gizmos.color = Color.blue;

			Vector3 p = follow_target.position + tr.rotation * ( local_pos + new Vector3( scroll_wrap , 0f , 0f ) );
			Gizmos.DrawSphere( p , 1f );

			Gizmos.DrawLine( tr.position , tr.position + tr.rotation * Vector3.forward * 100f );
			Gizmos.DrawLine( p , p + tr.rotation * Vector3.forward * 100f );
		}
		
		void Update () {
			if( !Application.isPlaying )
			{
				if( follow_target != null && follow_pos != null )
				{
					// C# % keeps the dividend's sign, so scroll_pos -3 with wrap 10 gives -3,
					// which is then shifted to 7.
					float working_scroll = scroll_pos % scroll_wrap;
					if( working_scroll < 0f )
					{
						working_scroll += scroll_wrap;
					}

					Vector3 look_dir = follow_target.position - follow_pos.position;
					Quaternion look_rot = Quaternion.LookRotation( look_dir );
					
					// local_rot is applied inside the look frame, and the position offset then
					// uses the new rotation.
					cur_rot = tr.rotation = look_rot * Quaternion.Euler( local_rot );
					cur_pos = tr.position = follow_pos.position + tr.rotation * ( local_pos + new Vector3( working_scroll , 0f , 0f ) );
				}
			}
			else
			{
				if( follow_target != null )
				{
					Process_FollowTarget();
				}
				else
				{
					Process_Scroll( false );
				}

				if( follow_target != null )
				{
					Vector3 new_cur_pos;
					Quaternion new_look_rot;

					// With 0.15 s elapsed the ratio is 0.5; cur_pos moves each frame, so the blend
					// closes faster than linear and snaps once 0.3 s has passed.
					if( Time.time - follow_start_time < 0.3f )
					{
						float ratio = ( Time.time - follow_start_time ) / 0.3f;

						new_cur_pos = Vector3.Lerp( cur_pos , target_pos , ratio );
						new_look_rot = Quaternion.Slerp( cur_rot , target_rot , ratio );
					}
					else
					{
						new_cur_pos = target_pos;
						new_look_rot = target_rot;
					}
										
					if( shake_power != Vector3.zero )
					{
						// At 60 fps the factor is about 0.83, and the sign flips each frame so the
						// shake oscillates; a frame of 0.1 s or longer stops it at once.
						float magnitude_power_factor = 1f - Time.deltaTime * 10f;
						if( magnitude_power_factor < 0f )
						{
							magnitude_power_factor = 0f;
						}
						
						shake_power = -shake_power * magnitude_power_factor;
						if( shake_power.magnitude < 0.001f )
						{
							shake_power = Vector3.zero;
						}

						new_cur_pos += tr.right * shake_power.x + tr.up * shake_power.y;
					}
					
					if( cur_pos != new_cur_pos )
					{
						cur_pos = tr.position = new_cur_pos;
					}
	
					if( cur_rot != new_look_rot )
					{
						cur_rot = tr.rotation = new_look_rot;
					}
				}
				else
				{
					Vector3 new_cur_pos;
					// Speed grows with the remaining distance: 2 units at speed 5 gives 10
					// units/s, about 0.17 per frame at 60 fps; the 0.01 floor lets it still
					// arrive.
					float p = ( target_pos - cur_pos ).magnitude * pos_interpolation_speed;
					if( p < 0.01f ) { p = 0.01f; }

					new_cur_pos = Vector3.MoveTowards( cur_pos , target_pos , p * Time.deltaTime );
					
					// Slerp clamps t to 1, so a large speed times deltaTime snaps the rotation.
					Quaternion new_look_rot = Quaternion.Slerp( cur_rot , target_rot , rot_interpolation_speed * Time.deltaTime ); // interpolate_factor
										
					if( shake_power != Vector3.zero )
					{
						float magnitude_power_factor = 1f - Time.deltaTime * 10f;
						if( magnitude_power_factor < 0f )
						{
							magnitude_power_factor = 0f;
						}

						shake_power = -shake_power * magnitude_power_factor;
						if( shake_power.magnitude < 0.001f )
						{
							shake_power = Vector3.zero;
						}
						
						new_cur_pos += tr.right * shake_power.x + tr.up * shake_power.y;
					}

					if( cur_rot != new_look_rot )
					{
						cur_rot = tr.rotation = new_look_rot;
					}

					if( cur_pos != new_cur_pos )
					{
						tr.position = cur_pos = new_cur_pos;
					}
				}
			}
			
			if( SceneChanger.base_instance != null )
			{
				SceneChanger.base_instance.FollowCamera( tr );
			}
		}
		
		public void Process_Scroll( bool bForce )
		{
			// base_offset_rot is applied in world space before base_rot; x follows -scroll_pos, y
			// and z come from base_pos, and base_offset is measured along the rotated axes.
			target_rot = Quaternion.Euler( base_offset_rot ) * base_rot;

			target_pos = new Vector3( -scroll_pos , base_pos.y , base_pos.z )
			+ target_rot * new Vector3( 0f , 0f , 1f ) * base_offset.z
			+ target_rot * new Vector3( 0f , 1f , 0f ) * base_offset.y
			+ target_rot * new Vector3( 1f , 0f , 0f ) * base_offset.x;
			
			Vector3 p = field_tr.localPosition;
			field_tr.localPosition = p;
		}

		public void Process_FollowTarget()
		{
			// Needs both follow_target and follow_pos to be set.
			Vector3 look_dir = follow_target.position - follow_pos.position;
			Quaternion look_rot = Quaternion.LookRotation( look_dir );

			target_pos = follow_pos.position;
			target_rot = look_rot;

			// After 0.5 s the speeds are raised; pos_interpolation_speed is read only by the
			// scroll branch of Update.
			if( Time.time >= follow_start_time + 0.5f )
			{
				pos_interpolation_speed = 1000f;
				rot_interpolation_speed = 10f;
			}
		}

		/// <summary>
		/// p sets the camera position and t the point it looks at.
		/// </summary>
		public void Start_FollowTarget( Transform p , Transform t )
		{
			follow_pos = p;
			follow_target = t;

			pos_interpolation_speed = 10f;
			rot_interpolation_speed = 10f;

			follow_start_time = Time.time;
		}

		public void SetInterpolationSpeed( float p , float r )
		{
			pos_interpolation_speed = p;
			rot_interpolation_speed = r;
		}

		public void SetBaseOffset( Vector3 rot , Vector3 pos )
		{
			base_offset_rot = rot;
			base_offset = pos;
		}
	}
}
