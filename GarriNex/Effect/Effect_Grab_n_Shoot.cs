/*
 * Runs a projectile effect as a per-frame step machine. WaitGrab spawns a copy of the projectile
 * template on a bone at grab time. Grab releases and aims it at release time. Fly moves it at
 * flying_speed until it reaches the target point. WaitHitEffect waits out the hit effect before
 * FlyEnd. Results go back through the Event_Hit and Effect_FlyEnd messages to
 * basic_param.event_callback. The spawned copy and the hit effect are destroyed on despawn or
 * destroy.
 */
using UnityEngine;
using TelteLor.Audio;

namespace GarriNex.Effect{
	// A projectile grabbed from a bone, shot at the target, then hits, lodges or hides.
	public class Effect_Grab_n_Shoot : MonoBehaviour {
		public enum Step {
			WaitGrab = 0,
			Grab = 1,
			Fly = 2,
			WaitHitEffect = 3,
			FlyEnd = 4,
		}

		public float grab_frame_30 = 0f;
		public float release_frame_30 = 0f;
		public float flying_speed = 0f;

		public Transform projectile;
		public string target_bone;
		public Vector3 local_pos = Vector3.zero;
		public Vector3 local_rot = Vector3.zero;
		public Vector3 local_scale = Vector3.one;

		public Vector3 shoot_local_rot = Vector3.zero;
		public Vector3 test_offset_pos = Vector3.zero;
		public Transform static_shoot_target;

		public Transform shoot_effect_root;
		public Transform hit_effect_root;
		public bool hit_effect_rotate_to_projectile;
		public AudioClip hit_sound;

		/// <summary>
		/// Above 0 and with a lodge target set, the projectile is left parented to that target
		/// after the hit; otherwise it is hidden.
		/// </summary>
		public float lodge_time = 0f;

		[HideInInspector]
		public float damage_ratio = 1.0f;

		protected Effect_BasicParam basic_param;
		protected float grab_time;
		protected float release_time;
		protected float step_end_time;
		protected Step step;
		/// <summary>
		/// Vector3.zero means unset. Process_Grab then aims at the projectile's own release
		/// position plus test_offset_pos.
		/// </summary>
		protected Vector3 shoot_target_pos = Vector3.zero;
		protected Transform projectile_instance;
		protected Transform lodge_target;

		GameObject hit_effect_instance;

		void Awake() {
			basic_param = Effect_BasicParam.Find_BasicParam(transform);
		}

		void Start() {
			// Frame values are counted at 30 fps.
			grab_time = Time.time + grab_frame_30 / 30.0f;
			// With release_frame_30 = 45, release comes 1.5 s after Start. If that time has
			// already passed at the grab, release follows on the next frame.
			release_time = Time.time + release_frame_30 / 30.0f;
			step = Step.WaitGrab;
			// The templates stay hidden; only the instantiated copies are shown.
			if (projectile != null)
				projectile.gameObject.SetActive(false);
			if (hit_effect_root != null)
				hit_effect_root.gameObject.SetActive(false);
		}

		void Update() {
			if (!Application.isPlaying)
				return;

			switch (step) {
			case Step.WaitGrab: Process_WaitGrab(); break;
			case Step.Grab: Process_Grab(); break;
			case Step.Fly: Process_Fly(); break;
			case Step.WaitHitEffect: Process_WaitHitEffect(); break;
			}
		}

		public void SetShootTargetPos(Vector3 pos) {
			shoot_target_pos = pos;
		}

		public void SetLodgeTarget(Transform t) {
			lodge_target = t;
		}

		public bool IsFlyEnd() {
			return step == Step.FlyEnd;
		}

		void Process_WaitGrab() {
			if (Time.time < grab_time)
				return;

			GameObject new_o = (GameObject)Instantiate(projectile.gameObject);
			projectile_instance = new_o.transform;
			// The pose values are relative to the bone, so the copy follows the bone until
			// release. Trails stay off so nothing streaks while it is carried.
			projectile_instance.parent = basic_param.FindBone(target_bone);
			projectile_instance.localPosition = local_pos;
			projectile_instance.localRotation = Quaternion.Euler(local_rot);
			projectile_instance.localScale = local_scale;
			SetTrails(projectile_instance, false);
			new_o.SetActive(true);

			step = Step.Grab;
		}

		public virtual void Process_Grab() {
			if (Time.time < release_time)
				return;

			// Unparenting keeps the world pose, so the flight starts where the bone held the
			// projectile.
			projectile_instance.parent = null;

			if (shoot_target_pos == Vector3.zero)
				shoot_target_pos = projectile_instance.position + test_offset_pos;
			// static_shoot_target overrides any point given to SetShootTargetPos.
			if (static_shoot_target != null)
				shoot_target_pos = static_shoot_target.position;

			TelteLor.Scene.BillboardRotation billboard = projectile_instance.GetComponent<TelteLor.Scene.BillboardRotation>();
			// Disabled before aiming so the projectile keeps the rotation set below.
			if (billboard != null)
				billboard.enabled = false;

			// Faces the target, then adds shoot_local_rot as a local offset; the hit effect later
			// removes that offset with its inverse.
			projectile_instance.rotation = Quaternion.LookRotation(shoot_target_pos - projectile_instance.position) * Quaternion.Euler(shoot_local_rot);
			SetTrails(projectile_instance, true);

			if (shoot_effect_root != null) {
				shoot_effect_root.position = projectile_instance.position;
				shoot_effect_root.rotation = projectile_instance.rotation;
			}

			step = Step.Fly;
		}

		public virtual void Process_Fly() {
			// MoveTowards never overshoots, so the position ends exactly on the target and this
			// check stops the flight. At flying_speed 10 and 0.02 s frames, the projectile moves
			// 0.2 units per frame.
			if (projectile_instance.position != shoot_target_pos) {
				projectile_instance.position = Vector3.MoveTowards(projectile_instance.position, shoot_target_pos, flying_speed * Time.deltaTime);
				return;
			}

			SetTrails(projectile_instance, false);
			step = Step.WaitHitEffect;
			// Without a hit effect, WaitHitEffect ends on its next frame.
			step_end_time = Time.time;

			if (hit_effect_root != null) {
				hit_effect_instance = (GameObject)Instantiate(hit_effect_root.gameObject);
				hit_effect_instance.SetActive(true);
				Transform h = hit_effect_instance.transform;
				h.position = projectile_instance.position;
				Quaternion rot = projectile_instance.rotation * Quaternion.Euler(-shoot_local_rot);
				if (!hit_effect_rotate_to_projectile) {
					// Only the yaw is kept so the hit effect stands upright.
					Vector3 euler = rot.eulerAngles;
					euler.x = euler.z = 0;
					rot = Quaternion.Euler(euler);
				}
				h.rotation = rot;
				Effect_BasicParam.Restart_Particle_n_Anis(h);
				// FlyEnd is delayed by the hit effect's computed animation length.
				step_end_time = Time.time + Effect_BasicParam.CalcAnimationLength(h);
			}
			else if (basic_param != null && basic_param.event_callback != null) {
				basic_param.event_callback.SendMessage("Effect_FlyEnd", this);
			}

			if (hit_sound != null)
				SoundEffectModule.Play(hit_sound, 0.0f);

			// Event_Hit carries damage_ratio. Lodging only happens when a callback exists.
			if (basic_param != null && basic_param.event_callback != null) {
				if (lodge_time > 0 && lodge_target != null) {
					projectile_instance.parent = lodge_target;
					TelteLor.Scene.DestroyDelayTime.Setup(projectile_instance.gameObject, lodge_time);
					// Cleared so DestroyInstances no longer owns the lodged projectile and leaves
					// it on its target.
					projectile_instance = null;
				}
				else {
					projectile_instance.gameObject.SetActive(false);
				}
				basic_param.event_callback.SendMessage("Event_Hit", damage_ratio);
			}
			else {
				projectile_instance.gameObject.SetActive(false);
			}
		}

		void Process_WaitHitEffect() {
			if (Time.time < step_end_time)
				return;

			step = Step.FlyEnd;
			if (hit_effect_instance != null)
				hit_effect_instance.SetActive(false);

			// Without a hit effect the flight end was reported on arrival.
			if (hit_effect_root != null && basic_param != null && basic_param.event_callback != null)
				basic_param.event_callback.SendMessage("Effect_FlyEnd", this);
		}

		/// <summary>
		/// Includes inactive children so that trails switched off earlier can be switched back on.
		/// </summary>
		static void SetTrails(Transform t, bool on) {
			foreach (TrailRenderer trail in t.GetComponentsInChildren<TrailRenderer>(true))
				trail.gameObject.SetActive(on);
		}

		// The projectile is unparented at release, so it must be destroyed here.
		public virtual void OnPool_Despawn() {
			DestroyInstances();
		}

		public virtual void OnDestroy() {
			// Destroy is only called in play mode.
			if (Application.isPlaying)
				DestroyInstances();
		}

		/// <summary>
		/// Both references are nulled, so a despawn followed by a destroy does nothing the second
		/// time.
		/// </summary>
		void DestroyInstances() {
			if (projectile_instance != null) {
				Destroy(projectile_instance.gameObject);
				projectile_instance = null;
			}
			if (hit_effect_instance != null) {
				Destroy(hit_effect_instance);
				hit_effect_instance = null;
			}
		}
	}
}
