/*
 * Drives the cinema intro camera. Awake places it at the raid camera anchor, records a base pose,
 * pushes it along its view axis for the screen aspect and registers it as the field camera. Each
 * frame, Update runs in one of two modes. With a follow target, it snaps to a pose recomputed by
 * Process_FollowTarget. Without one, it eases toward target_pos and target_rot at the
 * interpolation speeds. Action camera effects switch into follow mode, and End_ActionCamera and
 * StartBattleMode switch back. Field of view is eased toward target_fov independently of either
 * mode.
 */
using UnityEngine;
using GarriNex.Field;
using GarriNex.MainUI;
using GarriNex.Effect;

namespace GarriNex.CinemaIntro
{
	public class CI_Camera : FieldCamera
	{
		/// <summary>
		/// Set in Awake and cleared in OnDestroy, alongside FieldCamera.instance.
		/// </summary>
		public static CI_Camera ci_instance;
		
		/// <summary>
		/// Update moves Camera.main.fieldOfView toward this value at 5 degrees per second.
		/// </summary>
		private float target_fov = 43;
		
		public override void OnDestroy ()
		{
			base.OnDestroy();
			ci_instance = null;
		}
		
		public override void Awake ()
		{
			// In edit mode none of the setup below runs.
			if (!Application.isPlaying) return;
			
			FieldCamera.instance = this;
			ci_instance = this;
			
			tr = transform;
			if (field_root != null) {
				field_tr = field_root.transform;
			}
			
			// The raid pose looks from raid_camera_pos toward raid_camera_target, then applies
			// local_rot and the local_pos offset in that rotated frame; raid_pos and raid_rot keep
			// the result.
			if (raid_camera_pos != null && raid_camera_target != null) {
				Vector3 diff = raid_camera_target.position - raid_camera_pos.position;
				Quaternion rot = Quaternion.LookRotation(diff);
				cur_rot = rot * Quaternion.Euler(local_rot);
				tr.rotation = cur_rot;
				cur_pos = raid_camera_pos.position + tr.rotation * local_pos;
				tr.position = cur_pos;
				raid_pos = cur_pos;
				raid_rot = cur_rot;
			}
			
			// The base pose is taken before the aspect offset is applied, so StartBattleMode later
			// returns to the unadjusted pose.
			base_pos = tr.position;
			base_rot = tr.rotation;
			
			target_pos = tr.position;
			target_rot = tr.rotation;
			
			// -1 marks the distance as unknown; Process_FollowTarget measures it the first time it
			// runs.
			or_camera_target_dis = -1;
			if (follow_target != null && follow_pos != null) {
				or_camera_target_dis = (follow_target.position - follow_pos.position).magnitude;
			}
			
			if (Application.isPlaying) {
				float offset = CalcAdjustOffset_For_Aspect();
				if (offset != 0) {
					target_pos = target_pos + target_rot * Vector3.forward * offset;
					tr.position = target_pos;
				}
				
				// Clearing these after measuring the distance makes Update start in scroll mode.
				follow_target = null;
				follow_pos = null;
				
				if (SceneChanger.base_instance != null
					&& (SceneChanger.base_instance.hint == SceneChangeHint.MoveToField_Raid 
						|| SceneChanger.base_instance.hint == SceneChangeHint.MoveToField_Challenge)) {
					// Raid and Challenge entries get no scroll offset; otherwise the offset is the
					// x distance from start_pos.
					diff_scroll_pos=Vector3.zero;
				} else {
					diff_scroll_pos = new Vector3(tr.position.x - start_pos.position.x,0,0);
				}
				
			}
			
			model_fader = GetComponent<TelteLor.Scene.ModelFader>();
			
			if (SceneChanger.base_instance != null) {
				SceneChanger.base_instance.FollowCamera(tr);
			}
			
			cur_pos = tr.position;
			cur_rot = tr.rotation;
			
			if (Application.isPlaying) {
				scroll_pos = 100000;
			} else {
				scroll_pos = 0;
			}
			
			target_fov = 43;
		}
		
		public override void Start ()
		{
			scroll_enable = false;
			
			tr = transform;
		}
		
		public override void Update ()
		{
			if (!Application.isPlaying) return;
			
			// Set only when the transform actually changes, so the UI tracker is refreshed only on
			// movement.
			bool is_tracker_update = false;
			
			// 우선적으로 대상을 따라 움직인다
			if (follow_target != null) {
				Process_FollowTarget();
			}
			
			if (follow_target != null) {
				// 우선권은 followtarget이다
				Vector3 target_pos = this.target_pos;
				Quaternion target_rot = this.target_rot;
				// 흔들림
				if (shake_power != Vector3.zero) {
					// The shake flips sign each frame and shrinks by 1 - 10·dt; at 60 fps that
					// factor is about 0.83, so a power of 1 falls under 0.001 after about 38
					// frames, and a frame of 0.1 s or longer ends it at once.
					float per = 1 - Time.deltaTime * 10;
					if (per < 0) per = 0;
					shake_power = -shake_power * per;
					if (shake_power.magnitude < 0.001f){
						shake_power = Vector3.zero;
					}
					target_pos += tr.right * shake_power.x + tr.up * shake_power.y;
				}
				
				// Follow mode uses no interpolation; any smoothing comes from how the followed
				// transforms move.
				if (cur_pos != target_pos) {
					tr.position = cur_pos = target_pos;
					is_tracker_update = true;
				}
				
				if (cur_rot != target_rot) {
					tr.rotation = cur_rot = target_rot;
					is_tracker_update = true;
				}
				
			} else {
				// target_pos등으로 scroll 방식 이동
				Vector3 diff = target_pos - cur_pos;
				// Speed is proportional to the remaining distance, giving an ease-out; for
				// example, distance 2 at speed 5 moves 10 units per second. The 0.01 floor lets
				// the last small gap close.
				float move_speed = diff.magnitude * pos_interpolation_speed;
				if (move_speed < 0.01f) move_speed = 0.01f;
				
				Vector3 pos = Vector3.MoveTowards(cur_pos,target_pos,move_speed * Time.deltaTime);
				
				Quaternion rot = Quaternion.Slerp(cur_rot,target_rot,rot_interpolation_speed * Time.deltaTime);
				
				if (shake_power != Vector3.zero) {
					float per = 1 - Time.deltaTime * 10;
					if (per < 0) per = 0;
					shake_power = -shake_power * per;
					
					if (shake_power.magnitude < 0.001f){
						shake_power = Vector3.zero;
					}
					// Here the shake offset is written into cur_pos, so the next frame eases back
					// from the shaken position.
					pos += tr.right * shake_power.x + tr.up * shake_power.y;
					
				}
				
				if (cur_rot != rot) {
					tr.rotation = cur_rot = rot;
					is_tracker_update = true;
				}
				
				if (cur_pos != pos) {
					tr.position = cur_pos = pos;
					is_tracker_update = true;
				}
				
			}
			
			if (is_tracker_update) {
				MainUI_Tracker.UpdateNow(tr);
			}
			
			if (SceneChanger.base_instance != null) {
				SceneChanger.base_instance.FollowCamera(tr);
			}
			
			// For example, going from 43 to 46 takes 0.6 seconds.
			if (Camera.main.fieldOfView != target_fov) {
				float fov = Camera.main.fieldOfView;
				fov = Mathf.MoveTowards(fov,target_fov,5 * Time.deltaTime);
				Camera.main.fieldOfView = fov;
			}
			
		}		
		
		// action_camera 효과. FieldScroll Extension
		public override void Start_ActionCamera(Effect_ActionCamera e)
		{
			if (e.basic_param.event_callback == null){
				return;
			}
			// Action cameras raised by the friend PC or friend guardian are ignored.
			FieldPC action_callback_pc = e.basic_param.event_callback.GetComponent<FieldPC>(); 
			if (action_callback_pc != null && action_callback_pc == FieldControl.instance.GetFriendPC()) {
				// friend reject
				return;
			}
			
			FieldGuardian action_callback_guardian = e.basic_param.event_callback.GetComponent<FieldGuardian>(); 
			if (action_callback_guardian != null && action_callback_guardian == FieldControl.instance.GetFriendGuardian()) {
				// friend reject
				return;
			}
			
			// action_callback의 하위에서 target,pos를 찾는다...
			Transform pos = e.basic_param.event_callback.transform.Find(e.camera_pos);
			Transform target = e.basic_param.event_callback.transform.Find(e.camera_target);
			// If either child is not found directly, both are looked up again through the
			// RigManager. If that also fails the error is logged and the action camera does not
			// start.
			if (pos == null || target == null) {
				// rigmanager?
				TelteLor.Scene.RigManager rm = e.basic_param.event_callback.GetComponent<TelteLor.Scene.RigManager>();
				if (rm == null) {
					return;
				}
				pos = rm.FindChild(e.camera_pos);
				target = rm.FindChild(e.camera_target);
				if(pos == null || target == null){
					Debug.LogError("ActionCamera fail");
					return;
				}
			}
			
			// Kept so that End_ActionCamera only ends the effect that started it.
			cur_action_camera_data = e;
			Start_FollowTarget(pos,target);
			if (cur_action_camera_data.no_ease_in) {
				SkipFollowTargetEaseIn();
			}
			is_action_camera = true;
		}
		
		// action camera 종료.
		public override void End_ActionCamera(Effect_ActionCamera e)
		{
			// Ends are ignored when no action camera is running or when a different effect started
			// it.
			if (!is_action_camera) return;
			
			if (cur_action_camera_data != e) return;
			
			follow_target = null;
			follow_pos = null;
			is_action_camera = false;
			
			// With no_ease_in, the target stays at the last follow pose, so the camera stays where
			// the action camera left it.
			if (!e.no_ease_in) {
				target_rot = action_start_rot;
				target_pos = action_start_pos;
			}
			pos_interpolation_speed = 5;
			rot_interpolation_speed = 10;
		}
		
		public override void Process_FollowTarget()
		{
			// Lazily records the starting target distance, which later frames compare against.
			if (or_camera_target_dis == -1) {
				or_camera_target_dis = (follow_target.position - follow_pos.position).magnitude;
			}
			
			Vector3 diff = follow_target.position - follow_pos.position;
			Quaternion rot = Quaternion.LookRotation(diff);
			float offset = CalcAdjustOffset_For_Aspect();
			
			// The offset shrinks as the pair moves closer. A ratio of 0.8 gives (0.8 - 0.6) / 0.4
			// = 0.5, half the offset. A ratio of 0.6 or less gives none.
			if (diff.magnitude < or_camera_target_dis) {
				float per = diff.magnitude / or_camera_target_dis;
				per = (per - 0.6f) / 0.4f;
				per = Mathf.Clamp(per,0,1);
				offset *= per;
			}
			
			target_rot = rot;
			target_pos = follow_pos.position + target_rot * Vector3.forward * offset;
			
			if (Time.time >= follow_start_time + 0.5f) {
				pos_interpolation_speed = 1000;
				rot_interpolation_speed = 10;
			}
		}
		
		/// <summary>
		/// Leaves follow mode and eases slowly back to the base pose while widening the field of
		/// view to 46.
		/// </summary>
		public void StartBattleMode()
		{
			follow_target = null;
			is_action_camera = false;
			target_rot = base_rot;
			target_pos = base_pos;
			pos_interpolation_speed = 1 + 0;
			rot_interpolation_speed = 2 + 0;
			target_fov = 46;
		}
		
		/// <summary>
		/// Only sets the goal; Update moves the actual field of view toward it.
		/// </summary>
		public void ChangeFov(float f) 
		{
			target_fov = f;
		}
	}
}
