/*
 * Grabs a copy of projectile onto a named bone at a timed frame, releases it later and flies it in
 * a straight line, then stops. Update drives a four-step state machine: WaitGrab, Grab, Fly and
 * FlyEnd. Awake finds the basic param, which supplies the bone lookup and the event callback. The
 * template stays hidden, and only the instance is shown and moved.
 */
using UnityEngine;

namespace GarriNex
{
	namespace Effect
	{
		public class Effect_Grab_n_Shoot_Sky : MonoBehaviour
		{
			enum Step {
				WaitGrab = 0,
				Grab = 1,
				Fly = 2,
				FlyEnd = 3,
			}

			/// <summary>
			/// These are frame counts at 30 fps and are converted to seconds in Start; for example,
			/// 15 gives 0.5 s after Start.
			/// </summary>
			public float grab_frame_30 = 0f;
			public float release_frame_30 = 0f;
			public float flying_speed = 0f;
			public float flying_time = 0f;

			/// <summary>
			/// This is the template. Each grab instantiates a copy of it into projectile_instance.
			/// </summary>
			public Transform projectile;
			public string target_bone;
			public Vector3		local_pos = Vector3.zero;
			public Vector3		local_rot = Vector3.zero;
			public Vector3		local_scale = Vector3.one;

			float grab_time = 0;
			float release_time = 0;

			Vector3 shoot_target_pos;

			Transform projectile_instance;
			Effect_BasicParam basic_param;

			Step step;

			private	void	Awake() {
				this.basic_param = Effect_BasicParam.Find_BasicParam( this.transform );
			}

			void	Start () {
				grab_time = Time.time + grab_frame_30 / 30.0f;
				release_time = Time.time + release_frame_30 / 30.0f;
				step = Step.WaitGrab;
				// Hides the template so that only instantiated copies are ever seen.
				projectile.gameObject.SetActive( false );
			}
			
			void	Update () {
				if( !Application.isPlaying ) return;

				switch( step ) {
				case Step.WaitGrab:
					if( Time.time >= grab_time ) {
						// Parents the copy to the bone and poses it with local_pos, local_rot and
						// local_scale. Its trails are switched off while it is held.
						Transform parent_bone = basic_param.FindBone( target_bone );
						GameObject newInst = (GameObject) Instantiate( projectile.gameObject );
						projectile_instance = newInst.transform;
						projectile_instance.parent = parent_bone;
						projectile_instance.localPosition = local_pos;
						projectile_instance.localRotation = Quaternion.Euler ( local_rot );
						projectile_instance.localScale = local_scale;
						TrailRenderer [] trail = projectile_instance.GetComponentsInChildren<TrailRenderer>( true );
						foreach( TrailRenderer trail_child in trail ) {
							trail_child.gameObject.SetActive( false );
						}
						projectile_instance.gameObject.SetActive( true );

						step = Step.Grab;
					}
					break;
				case Step.Grab:
					if( Time.time >= release_time ) {
						projectile_instance.parent = null;

						// The target lies along the projectile's local -X axis at distance
						// flying_speed*flying_time. For example, speed 10 and time 0.5 put it 5
						// units away.
						shoot_target_pos = projectile_instance.position + projectile_instance.rotation * new Vector3(-1,0,0)  * flying_speed * flying_time;
						step = Step.Fly;

						TrailRenderer [] trail = projectile_instance.GetComponentsInChildren<TrailRenderer>( true );
						foreach( TrailRenderer trail_child in trail ) {
							trail_child.gameObject.SetActive( true );
						}
					}
					break;
				case Step.Fly:
					// MoveTowards lands exactly on the target, so this equality test does end the
					// flight.
					if( projectile_instance.position != shoot_target_pos ) {
						projectile_instance.position = Vector3.MoveTowards( projectile_instance.position, shoot_target_pos, this.flying_speed * Time.deltaTime);
					} else {
						step = Step.FlyEnd;

						TrailRenderer [] trail = projectile_instance.GetComponentsInChildren<TrailRenderer>( true );
						foreach( TrailRenderer trail_child in trail ) {
							trail_child.gameObject.SetActive( false );
						}

						// The projectile is hidden only when an event callback exists; otherwise
						// it stays visible at the target.
						if( this.basic_param != null && this.basic_param.event_callback != null ) {
							projectile_instance.gameObject.SetActive( false );
						}
					}
					break;
				// FlyEnd is terminal, and Update does nothing more.
				case Step.FlyEnd:
					break;
				}
			}

			/// <summary>
			/// Destroys the live copy and clears the reference so OnDestroy will not destroy it
			/// again.
			/// </summary>
			void	OnPool_Despawn () {
				if( projectile_instance != null ) {
					Destroy( projectile_instance.gameObject );
					projectile_instance = null;
				}
			}

			void	OnDestroy() {
				if( Application.isPlaying ) {
					if( projectile_instance != null ) {
						Destroy( projectile_instance.gameObject );
						projectile_instance = null;
					}
				}
			}
		}
	}
}
