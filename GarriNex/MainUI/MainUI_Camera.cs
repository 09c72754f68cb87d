/*
 * Drives a camera toward a target pose each frame and keeps camera-anchored UI in step with it.
 * One of three modes sets the pose: follow a transform with a local offset, use a fixed blend
 * between two captured poses, or stand at one transform while looking at another. UpdateTransform
 * then moves the camera there, either at once or smoothly, and adds a decaying shake. It calls
 * MainUI_Tracker only when something changed. In the editor, LateUpdate skips all of this and puts
 * the camera straight onto follow_target.
 */
using UnityEngine;

namespace GarriNex.MainUI {
	[ExecuteInEditMode]
	public class MainUI_Camera : MonoBehaviour {
		/// <summary>
		/// Selects which Process_ method writes target_position and target_rotation in LateUpdate;
		/// the Set methods switch it.
		/// </summary>
		public enum Step {
			FollowTarget,
			Interpolation,
			FollowActionTarget,
		}

		public Transform   follow_target;

		// Inspector에서 편의상 Vector3 형태로 조절
		public Vector3   local_rot = Vector3.zero;
		public Vector3   local_pos = Vector3.zero;

		[HideInInspector]
		public Transform tr;

		/// <summary>
		/// Blend factor fixed when SetInterpolation is called; 0 gives the from pose and 1 the to
		/// pose.
		/// </summary>
		private float interpolation_t;
		/// <summary>
		/// Only checked for null; the poses themselves are copied into inter_poses and inter_rots
		/// when they are set, so later moves of these transforms do not change the blend.
		/// </summary>
		private Transform[] interpolation_targets = new Transform[2];
		private Vector3[] inter_poses = new Vector3[2];
		private Quaternion[] inter_rots = new Quaternion[2];

		/// <summary>
		/// Pose the current mode asks for; cur_pos and cur_rot chase it in UpdateTransform.
		/// </summary>
		private Vector3 target_position;
		private Quaternion target_rotation;

		private float inter_speed_pos = 5f;
		private float inter_speed_rot = 5f;

		/// <summary>
		/// When true the camera jumps straight to the target; SetFollow sets it from its argument
		/// and SetInterpolation clears it.
		/// </summary>
		private bool immediate_update;

		private Transform follow_action_pos;
		private Transform follow_action_target;

		/// <summary>
		/// Camera pose without shake; the shake offset is added on top of cur_pos, so it never
		/// builds up into the followed position.
		/// </summary>
		private Quaternion cur_rot;
		private Vector3 cur_pos;

		protected Vector3 shake_power = Vector3.zero;

		/// <summary>
		/// True if the last UpdateTransform moved, rotated or shook the camera.
		/// </summary>
		public bool last_changed;

		public Collider[] ui_cols;

		public Step step;

		private void Awake() {
			tr = transform;
			// Starting the current and target values at the present pose keeps the first
			// UpdateTransform from moving the camera.
			cur_pos = target_position = tr.position;
			cur_rot = target_rotation = tr.rotation;
		}

		private void Start() {}

		private void Update() {}

		public float restart_minutes = 5f;

		private void OnLevelWasLoaded(int level) {
			// Re-places the tracked UI after a scene load.
			MainUI_Tracker.UpdateNow(transform);
		}

		private void OnApplicationPause(bool pauseStatus) {
			if (Application.isEditor)
				return;
			if (pauseStatus) {
				Debug.Log("<<    Pause   >> : " + System.DateTime.UtcNow.ToString());
			} else {
				Debug.Log("<<<    Resume!!   >>>" + System.DateTime.UtcNow.ToString());
				// After a resume the tracked UI is re-placed once to the camera's current
				// transform.
				MainUI_Tracker.UpdateNow(transform);
			}
		}

		public void Shake(Vector3 power) {
			// Impulses add up; UpdateTransform flips and damps the sum every frame.
			shake_power += power;
		}

		void LateUpdate() {
			if (!Application.isPlaying) {
				if (follow_target != null) {
					Quaternion target_rot = follow_target.rotation * Quaternion.Euler(local_rot);
					Vector3 target_pos = follow_target.position + tr.rotation * local_pos;

					if (target_rot != tr.rotation)
						tr.rotation = target_rot;
					if (target_pos != tr.position)
						tr.position = target_pos;
				}

				return;
			}

			switch (step) {
				case Step.FollowTarget:
					Process_FollowTarget();
					break;
				case Step.Interpolation:
					Process_Interpolation();
					break;
				case Step.FollowActionTarget:
					Process_FollowActionTarget();
					break;
			}

			UpdateTransform();
		}

		private void Process_FollowTarget() {
			if (follow_target == null)
				return;

			target_rotation = follow_target.rotation * Quaternion.Euler(local_rot);
			target_position = follow_target.position + target_rotation * local_pos;
		}

		private void Process_Interpolation() {
			if (interpolation_targets[0] == null || interpolation_targets[1] == null)
				return;

			target_rotation = Quaternion.Slerp(inter_rots[0], inter_rots[1], interpolation_t);
			target_position = Vector3.Lerp(inter_poses[0], inter_poses[1], interpolation_t);
		}

		private void Process_FollowActionTarget() {
			// 자기 포지션에서 타겟을 바라보는 지점 계산
			Vector3 dir = follow_action_target.position - follow_action_pos.position;

			// The position is taken as it is; local_pos and local_rot play no part in this mode.
			target_rotation = Quaternion.LookRotation(dir);
			target_position = follow_action_pos.position;
		}

		public bool IsUpdateTransformEnded() {
			// Looks only at position, so the rotation may still be turning when this returns true.
			return cur_pos == target_position;
		}

		private void UpdateTransform() {
			bool need_send = false;

			if (immediate_update) {
				if (cur_pos != target_position) {
					cur_pos = tr.position = target_position;
					need_send = true;
				}
				if (cur_rot != target_rotation) {
					tr.rotation = cur_rot = target_rotation;
					need_send = true;
				}
			} else {
				if (cur_pos != target_position) {
					Vector3 direction = target_position - cur_pos;
					// Speed grows with distance, so the approach slows near the end, but it never
					// drops below 1 unit per second. At inter_speed_pos 5, a 2-unit gap gives 10
					// per second, which is 0.2 in a 0.02 s frame. A 0.1 gap gives 0.5, which is
					// raised to 1. MoveTowards does not overshoot, so cur_pos ends exactly on
					// target_position.
					float speed = direction.magnitude * inter_speed_pos;

					if (speed < 1f)
						speed = 1f;

					tr.position = cur_pos = Vector3.MoveTowards(cur_pos, target_position, speed * Time.deltaTime);

					need_send = true;
				}

				if (cur_rot != target_rotation) {
					tr.rotation = cur_rot = Quaternion.Slerp(cur_rot, target_rotation, inter_speed_rot * Time.deltaTime);
					need_send = true;
				}

				if (shake_power != Vector3.zero) {
					// Each frame the shake reverses sign and shrinks, so the offset swings back
					// and forth. At a 0.02 s frame the damper is 0.8, and a push of 1 becomes
					// -0.8, 0.64, -0.512 and so on until it falls under 0.001 and is cleared.
					// Frames of 0.1 s or longer zero it at once.
					float damper = 1f - Time.deltaTime*10f;
					if (damper < 0f)
						damper = 0f;

					shake_power = -shake_power * damper;

					if (shake_power.magnitude < 0.001f)
						shake_power = Vector3.zero;
					
					// Only x and y are used, along the camera's right and up axes.
					tr.position = cur_pos + (tr.right * shake_power.x) + (tr.up * shake_power.y);					
					need_send = true;
				}
			}

			// Called every frame, whether or not the camera moved.
			if (SceneChanger.base_instance != null)
				SceneChanger.base_instance.FollowCamera(tr);
			
			if (need_send && Application.isPlaying) {
				MainUI_Tracker.UpdateNow(tr);
			}
			last_changed = need_send;
		}

		public void SetFollowActionTarget(Transform pos, Transform target) {
			step = Step.FollowActionTarget;
			follow_action_pos = pos;
			follow_action_target = target;
		}

		public void SetFollow(Transform t, bool iu) {
			step = Step.FollowTarget;
			follow_target = t;
			immediate_update = iu;

			// With iu true the new target is applied in this call rather than at the next
			// LateUpdate. Later frames keep snapping until SetInterpolation clears the flag.
			if (iu) {
				Process_FollowTarget();
				UpdateTransform();
			}
		}

		public void SetInterpolation(Transform from, Transform to, float t) {
			step = Step.Interpolation;
			interpolation_targets[0] = from;
			interpolation_targets[1] = to;
			interpolation_t = t;

			// Both end poses are built the same way as in Process_FollowTarget.
			inter_rots[0] = from.rotation * Quaternion.Euler(local_rot);
			inter_rots[1] = to.rotation * Quaternion.Euler(local_rot);

			inter_poses[0] = from.position + inter_rots[0] * local_pos;
			inter_poses[1] = to.position + inter_rots[1] * local_pos;

			immediate_update = false;
		}

		public void SetInterSpeed(float pos, float rot) {
			inter_speed_pos = pos;
			inter_speed_rot = rot;
		}

		public float GetInterpolationRatio() {
			if (interpolation_targets[0] == null || interpolation_targets[1] == null)
				return 0;

			// Measures straight-line progress from the start pose. With start (0,0,0), end
			// (10,0,0) and the camera at (4,0,0), it returns 0.4. The camera position includes any
			// shake offset.
			float distance = (tr.position - inter_poses[0]).magnitude;
			float distance_total = (inter_poses[1] - inter_poses[0]).magnitude;

			return Mathf.Clamp(distance / distance_total, 0f, 1f);
		}

		public void GetInterpolationPoses(out Vector3 v_from, out Vector3 v_to) {
			v_from = inter_poses[0];
			v_to = inter_poses[1];
		}

		public void GetInterpolationRots(out Quaternion r_from, out Quaternion r_to) {
			r_from = inter_rots[0];
			r_to = inter_rots[1];
		}
	}
}
