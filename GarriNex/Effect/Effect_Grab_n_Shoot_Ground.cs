/*
 * Turns the single held projectile into a volley of shoot_count projectiles at release time and
 * flies each one to its own ground point. The points are spread along a line. Process_Grab fills a
 * set of parallel arrays indexed by volley slot: targets, projectile transforms, arrival flags,
 * hit effects and hit-effect end times. Process_Fly then moves every slot each frame and handles
 * each arrival once. When every slot has arrived, it advances to WaitHitEffect. Process_Fly
 * depends on Process_Grab having sized those arrays to shoot_count. OnPool_Despawn and OnDestroy
 * destroy whatever projectiles and hit effects the arrays still hold.
 */
using UnityEngine;
using System.Collections;
using TelteLor.Audio;

namespace GarriNex
{
	namespace Effect
	{
		public class Effect_Grab_n_Shoot_Ground : Effect_Grab_n_Shoot
		{
			/// <summary>
			/// Number of projectiles in the volley. Slot 0 is always the held projectile and slots
			/// 1 and up are clones of it, so at least one slot is needed.
			/// </summary>
			public int shoot_count = 0;
			/// <summary>
			/// Spacing between neighbouring ground targets, along z or x depending on whether an
			/// event callback exists.
			/// </summary>
			public float step_size = 0;

			Vector3 [] shoot_target_pos_array;
			/// <summary>
			/// These start as empty arrays so the cleanup loops in OnPool_Despawn and OnDestroy
			/// find nothing if no volley was fired.
			/// </summary>
			Transform [] projectile_instance_array = new Transform [0];
			GameObject [] projectile_hit_effects = new GameObject [0];
			bool [] projectile_fly_end;
			float [] hit_effect_end_time_array = new float [0];

			/// <summary>
			/// Waits for release_time, then builds the volley, computes its targets, aims every
			/// projectile and switches the step to Fly.
			/// </summary>
			public override	void	Process_Grab () {
				if( Time.time >= this.release_time ) {
					shoot_target_pos_array = new Vector3 [shoot_count];
					projectile_instance_array = new Transform [shoot_count];
					projectile_fly_end = new bool [shoot_count];
					projectile_hit_effects = new GameObject [shoot_count];
					hit_effect_end_time_array = new float [shoot_count];

					// The projectile is detached from its parent before cloning, so the clones
					// start at the same world pose and none of them follows the parent afterwards.
					projectile_instance.parent = null;
					projectile_instance_array [0] = projectile_instance;

					for( int i = 0; i < shoot_count; i++ ) {
						projectile_fly_end [i] = false;
					}
					for( int i = 1; i < shoot_count; i++ ) {
						GameObject newInst = (GameObject) Instantiate( projectile_instance.gameObject );
						projectile_instance_array [i] = newInst.transform;
					}

					//	Calc Target Position
					if( this.shoot_target_pos == Vector3.zero ) {
						// A zero target counts as unset, so the projectile position plus
						// test_offset_pos is used instead. A static_shoot_target, when set,
						// overrides both.
						this.shoot_target_pos = projectile_instance.position + this.test_offset_pos;
					}

					if( static_shoot_target != null ) {
						this.shoot_target_pos = static_shoot_target.position;
					}

					// Each target sits at y = 0.001 and is shifted by i*step_size -
					// shoot_count*step_size*0.5/3. For example, with shoot_count 3 and step_size 1
					// the shift is 0.5, so the offsets are -0.5, 0.5 and 1.5.
					for( int i = 0; i < shoot_count; i++ ) {
						Vector3 newTargetPos = this.shoot_target_pos;
						newTargetPos.y = 0.001f;

						if( this.basic_param.event_callback == null ) {
							newTargetPos.z += (float)i * this.step_size - (float)this.shoot_count * this.step_size * 0.5f / 3;
						} else {
							newTargetPos.x += (float)i * this.step_size - (float)this.shoot_count * this.step_size * 0.5f / 3;
						}

						shoot_target_pos_array [i] = newTargetPos;
					}

					// The step changes here, but the aiming below still runs within this same
					// call.
					this.step = Step.Fly;

					for( int i = 0; i < shoot_count; i++ ) {
						// Any BillboardRotation on the projectile is switched off before the aim
						// rotation is written.
						TelteLor.Scene.BillboardRotation billboard = projectile_instance_array [i].GetComponent<TelteLor.Scene.BillboardRotation>();
						if( billboard != null ) {
							billboard.enabled = false;
						}

						// Aims each projectile at its own target, then applies shoot_local_rot as
						// a local offset on top of that aim.
						projectile_instance_array [i].rotation = Quaternion.LookRotation( shoot_target_pos_array [i] - projectile_instance_array [i].position) * Quaternion.Euler( shoot_local_rot );
						TrailRenderer [] trail = projectile_instance_array [i].GetComponentsInChildren<TrailRenderer>( true );
						foreach( TrailRenderer trail_child in trail ) {
							trail_child.gameObject.SetActive( true );
						}

						// This runs for every slot, so shoot_effect_root ends at the pose of the
						// last slot.
						if( shoot_effect_root != null ) {
							shoot_effect_root.position = projectile_instance_array [i].position;
							shoot_effect_root.rotation = projectile_instance_array [i].rotation;
						}
					}

					// Ownership has moved to slot 0 of the array, so cleanup now goes only through
					// the arrays.
					projectile_instance = null;
				}
			}

			/// <summary>
			/// Deactivates t after d seconds. Process_Fly uses it to hide a hit effect just before
			/// its animation ends.
			/// </summary>
			IEnumerator DelayHide( Transform t , float d){
				yield return new WaitForSeconds( d );
				t.gameObject.SetActive( false );
			}

			/// <summary>
			/// Moves every remaining projectile toward its target and runs its arrival handling the
			/// first frame it sits exactly on that target.
			/// </summary>
			public override	void	Process_Fly () {
				// Any projectile still moving clears this flag. Null slots, which are projectiles
				// handed off for lodging, count as arrived.
				bool	all_projectile_fly_end = true;
				for( int i = 0; i < shoot_count; i++ ) {
				Transform p = projectile_instance_array [i];
					if( p == null ) {
						continue;
					}
					// Exact equality works because MoveTowards returns the target itself once the
					// remaining distance is no more than one frame's travel.
					if( p.position != shoot_target_pos_array [i] ) {
						p.position = Vector3.MoveTowards( p.position, shoot_target_pos_array [i], this.flying_speed * Time.deltaTime);
						all_projectile_fly_end = false;
					} else if( projectile_fly_end [i] == false ) {
						projectile_fly_end [i] = true;

						TrailRenderer [] trail = p.GetComponentsInChildren<TrailRenderer>( true );
						foreach( TrailRenderer trail_child in trail ) {
							trail_child.gameObject.SetActive( false );
						}

						if( this.hit_effect_root != null ) {
							GameObject hit_effect = (GameObject) Instantiate( this.hit_effect_root.gameObject );
							hit_effect.SetActive( true );
							hit_effect.transform.position = p.position;
							projectile_hit_effects [i] = hit_effect;

							// Multiplying by -shoot_local_rot removes the aim offset. Otherwise
							// only the yaw of that rotation is kept, so the hit effect stays
							// upright.
							if( hit_effect_rotate_to_projectile ) {
								hit_effect.transform.rotation = p.rotation * Quaternion.Euler( - shoot_local_rot );
							} else {
								Quaternion effectRot = p.rotation * Quaternion.Euler( - shoot_local_rot );
								Vector3 effectRotEuler = effectRot.eulerAngles;
								effectRotEuler.x = effectRotEuler.z = 0;
								hit_effect.transform.rotation = Quaternion.Euler( effectRotEuler );
							}

							Effect_BasicParam.Restart_Particle_n_Anis( hit_effect.transform );

							// step_end_time is overwritten on each arrival, so it ends up at the
							// end time of the latest hit effect.
							float hit_effect_total_time = Effect_BasicParam.CalcAnimationLength ( hit_effect.transform );
							hit_effect_end_time_array [i] = Time.time + hit_effect_total_time;
							this.step_end_time = Time.time + hit_effect_total_time;
							Debug.Log( "ani_length : " + hit_effect_total_time );

							// Hides the hit effect 0.1 s before its computed length runs out.
							StartCoroutine( DelayHide( hit_effect.transform , hit_effect_total_time - 0.1f ) );
						} else if( this.basic_param.event_callback != null ) {
							this.basic_param.event_callback.SendMessage( "Effect_FlyEnd" , this );
						}

						// Only slot 0 plays the hit sound, so a whole volley plays it once.
						if( hit_sound != null && i == 0 ) {
							SoundEffectModule.Play( hit_sound , 0.0f );
						}

						// With a callback, a projectile that has lodge_time and lodge_target is
						// handed to DestroyDelayTime and its slot is nulled, so despawn no longer
						// destroys it. Otherwise the projectile is simply hidden.
						if( this.basic_param != null && this.basic_param.event_callback != null ) {
							if( lodge_time > 0 && lodge_target != null ) {
								TelteLor.Scene.DestroyDelayTime.Setup( p.gameObject , lodge_time );
								projectile_instance_array [i] = null;
							} else {
								p.gameObject.SetActive( false );
							}

							// Event_Hit is sent once per volley, when slot 0 arrives, with
							// damage_ratio.
							if( i == 0 ) {
								this.basic_param.event_callback.SendMessage( "Event_Hit" , this.damage_ratio );
							}
						} else {
							p.gameObject.SetActive( false );
						}
					}
				}

				if( all_projectile_fly_end ) {
					this.step = Step.WaitHitEffect;

					return;
				}
			}

			/// <summary>
			/// Destroys the clones and hit effects the arrays still reference; lodged projectiles
			/// were already removed from the array.
			/// </summary>
			public override	void	OnPool_Despawn () {
				foreach( Transform projectile in projectile_instance_array ) {
					if( projectile != null ) {
						Destroy( projectile.gameObject );
					}
				}
				foreach( GameObject hit_effect in projectile_hit_effects ) {
					if( hit_effect != null ) {
						Destroy( hit_effect );
					}
				}
			}

			/// <summary>
			/// Does the same cleanup, but only in play mode.
			/// </summary>
			public override void OnDestroy() {
				if( Application.isPlaying ) {
					foreach( Transform projectile in projectile_instance_array ) {
						if( projectile != null ) {
							Destroy( projectile.gameObject );
						}
					}
					foreach( GameObject hit_effect in projectile_hit_effects ) {
						if( hit_effect != null ) {
							Destroy( hit_effect );
						}
					}
				}
			}
		}
	}
}
