/*
 * Drives the field camera: Awake picks a starting pose from the scene-change hint (raid or
 * challenge, PVP, or the placed transform), and Update then moves the transform each frame toward
 * target_pos and target_rot. Those targets come from Process_Scroll, which tracks the player
 * character's x or returns to the stored raid or PVP pose, or from Process_FollowTarget while an
 * action camera aims from follow_pos toward follow_target. Start_FollowTarget saves the current
 * target and End_FollowTarget restores it, and Shake adds a decaying offset on top. After a move
 * the UI tracker and the scene changer are given the transform. Outside play mode, Update previews
 * the follow pose and the field offset instead.
 */
using UnityEngine;

using TelteLor.Scene;

namespace GarriNex.Field {
[RequireComponent(typeof(ModelFader))]
[ExecuteInEditMode()]
public class FieldCamera : MonoBehaviour {

    /// <summary>
    /// Set only in play mode by Awake and cleared in OnDestroy, so a second camera would replace
    /// it.
    /// </summary>
    public static FieldCamera instance;

	/// <summary>
	/// Turn applied after the look rotation in raid, PVP and editor follow poses; local_pos is then
	/// taken in that turned frame.
	/// </summary>
	public Vector3 local_rot = Vector3.zero;
    public Vector3 local_pos = Vector3.zero;

    public Transform pvp_camera_pos;
    public Transform pvp_camera_target;
    public Transform raid_camera_pos;
    public Transform raid_camera_target;

	public Transform follow_target;	//	フォロー先
	public Transform follow_pos;	//	フォロー先から見てるとき。（フォロー先の情報から見てこのポジションに来る。。
	
	/// <summary>
	/// The editor preview reduces scroll_pos modulo this value, so the camera moves within one wrap
	/// and the field root takes the rest.
	/// </summary>
	public float scroll_wrap = 10f;	//　何長離れたらスクロールするか。
	
	/// <summary>
	/// Play mode starts this at 100000; normal scrolling only ever lowers it, so the first
	/// Process_Scroll takes the player's x.
	/// </summary>
	public float 	scroll_pos;		//	プレイヤーキャラの位置から、いくら離れた位置に設定しているか。
	
	public FieldRoot field_root;		//	場のルート。フィールドの根本。
	
	public Transform start_pos;
	public Transform start_pos_for_raid;
	
	public Transform ui_root;

	protected Transform		tr;
	protected Transform		field_tr;
	protected Vector3	field_or_pos;
	/// <summary>
	/// Only x is used; Process_Scroll adds it to the player's x unless ignore_diff_scroll_pos is
	/// set.
	/// </summary>
	protected Vector3	diff_scroll_pos;		//	現在開始しているゾーンから、どの程度離れているか。
    protected bool      ignore_diff_scroll_pos;
	
	protected Quaternion	base_rot;			//	フォローしない場合などのカメラの基準の回転。
	protected Vector3		base_pos;			//	フォローしない場合などのカメラの基準の場所。

    public Vector3  base_offset_rot = Vector3.zero;                //  ユーザーが設定する、基準の位置からのオフセット。
    public Vector3  base_offset = Vector3.zero;                //  ユーザーが設定する、基準の位置からのオフセット。


	protected Quaternion	target_rot;			//	補間先の回転。
	protected Vector3		target_pos;			//	補間先の場所。
	protected Quaternion	action_start_rot;	//  アクションカメラ開始時の回転。
	protected Vector3		action_start_pos;	//  アクションカメラ開始時の場所。
	protected Vector3		shake_power = Vector3.zero;		//	カメラ揺れ用
	protected bool			scroll_enable = false;		//　スクロールするか。

	protected float		pos_interpolation_speed = 5f;
	protected float		rot_interpolation_speed = 2f;

	protected float		follow_start_time;

	protected FieldPC	cur_pc;

	protected Color		bg_color_backup;

	protected ModelFader	model_fader;
	
	protected bool	is_action_camera;

	protected Effect.Effect_ActionCamera	cur_action_camera_data;

	protected  Vector3  cur_pos;
	protected  Quaternion  cur_rot;
	

	protected Vector3 raid_pos;
	protected Quaternion raid_rot;
    
	protected Vector3 pvp_pos;
	protected Quaternion pvp_rot;
    
    /// <summary>
    /// -1 means not yet measured; it is the reference follow distance for scaling the aspect
    /// offset.
    /// </summary>
    protected float or_camera_target_dis;


	public virtual void Awake()
	{
		// Outside play mode Awake does nothing; the editor preview in Update sets tr itself.
		if (!Application.isPlaying) {
			return;
		}
		instance = this;
		
		tr = transform;
		if (field_root != null) {
			field_tr = field_root.transform;
		}
		
		if (SceneChanger.base_instance != null) {
            if(SceneChanger.base_instance.hint == SceneChangeHint.MoveToField_Raid
            || SceneChanger.base_instance.hint == SceneChangeHint.MoveToField_Challenge) {
                // The raid pose is kept in raid_pos and raid_rot, which Process_Scroll returns to
                // in co-op and challenge battles.
                if(raid_camera_pos != null && raid_camera_target != null) {
                    Vector3 diff = raid_camera_target.position - raid_camera_pos.position;
                    Quaternion target_rot = Quaternion.LookRotation(diff);
                    tr.rotation = cur_rot = target_rot * Quaternion.Euler(local_rot);
                    tr.position = cur_pos = raid_camera_pos.position + tr.rotation * local_pos;
                    raid_pos = cur_pos;
                    raid_rot = cur_rot;
                }
            }else if(SceneChanger.base_instance.hint == SceneChangeHint.MoveToField_PVP) {
                // The PVP pose is built the same way and kept for the PVP branch of
                // Process_Scroll.
                Vector3 diff = pvp_camera_target.position - pvp_camera_pos.position;
                Quaternion target_rot = Quaternion.LookRotation(diff);
                tr.rotation = cur_rot = target_rot * Quaternion.Euler(local_rot);
                tr.position = cur_pos = pvp_camera_pos.position + tr.rotation * local_pos;
                pvp_pos = cur_pos;
                pvp_rot = cur_rot;
            }
		}


		// The hint pose or the placed transform becomes the base for scroll targets and the first
		// interpolation target.
		base_pos = tr.position;
		base_rot = tr.rotation;
		target_pos = tr.position;
		target_rot = tr.rotation;
	
		// Follow transforms set in the scene are measured here before they are cleared below.
		or_camera_target_dis = -1;
		if(follow_target != null && follow_pos != null) {
			or_camera_target_dis = (follow_target.position - follow_pos.position).magnitude;
		}
	
		if (Application.isPlaying) {
			float adjust_offset = CalcAdjustOffset_For_Aspect();
			if(adjust_offset != 0) {
				target_pos = target_pos + target_rot * Vector3.forward * adjust_offset;
				tr.position = target_pos;
			}
			
			// Scene-set follow transforms only feed the editor preview and the distance above;
			// clearing them starts play in scroll mode.
			follow_target = null;
			follow_pos = null;
			if(SceneChanger.base_instance != null &&
			   (SceneChanger.base_instance.hint == SceneChangeHint.MoveToField_Raid ||
			   SceneChanger.base_instance.hint == SceneChangeHint.MoveToField_Challenge ||
			   SceneChanger.base_instance.hint == SceneChangeHint.MoveToField_PVP)
			) {
				diff_scroll_pos = Vector3.zero;
			} else {
				// Keeps the camera's x spacing from start_pos: a camera at x 12 with start_pos at
				// x 2 gives 10, so a player at x 0 scrolls as if at 10.
				diff_scroll_pos = new Vector3(tr.position.x - start_pos.position.x, 0, 0);
			}
		}
	
		model_fader = GetComponent<TelteLor.Scene.ModelFader>();
		
		if(SceneChanger.base_instance != null) {
			SceneChanger.base_instance.FollowCamera(tr);
		}

		cur_pos = tr.position;
		cur_rot = tr.rotation;
		
		if(Application.isPlaying) {
			scroll_pos = 100000;
		} else {
			scroll_pos = 0;
		}
        
        GarriNex.MainUI.MainUI_Tracker.UpdateNow(transform);
	}
    
    public virtual void OnDestroy() {
		instance = null;
    }
	

	public virtual void Start()
	{
		// Scrolling stays off until SetScrollEnable(true) or a forced Process_Scroll.
		scroll_enable = false;
	}
	
	/// <summary>
	/// Shows, in blue, the pose one full scroll_wrap along local x, with forward lines from it and
	/// from the camera.
	/// </summary>
	void OnDrawGizmos()
	{
		if(follow_target == null || follow_pos == null) {
			return;
		}
	
		tr = transform;
		Gizmos.color = Color.blue;
		Vector3 pos = follow_pos.position + tr.rotation * (local_pos + new Vector3(scroll_wrap, 0, 0));
		Gizmos.DrawSphere(pos, 1);
		Gizmos.DrawLine(tr.position, tr.position + tr.rotation * Vector3.forward * 100);
		Gizmos.DrawLine(pos, pos + tr.rotation * Vector3.forward * 100);
		Gizmos.color = Color.white;
		Gizmos.DrawLine(tr.position, pos);
	}

	public virtual void Update()
	{
		if (!Application.isPlaying) {

		
			   tr = transform;

			   if (follow_target != null && follow_pos != null)
			   {
					// C# % keeps the sign of the dividend, so negative results are moved into [0,
					// scroll_wrap): -3 with wrap 10 becomes 7.
					float temp_sp = scroll_pos % scroll_wrap;
					if (temp_sp < 0)
						temp_sp += scroll_wrap;
					
					Vector3 diff	= follow_target.position - follow_pos.position;
					Quaternion rot	= Quaternion.LookRotation(diff);
					tr.rotation = cur_rot = rot * Quaternion.Euler(local_rot);
					tr.position = cur_pos = follow_pos.position + tr.rotation * (local_pos + new Vector3(temp_sp, 0.0f, 0.0f));

					if (field_tr != null)
					{
						Vector3 fp = field_tr.localPosition;
						// The field takes the whole-wrap part, so camera offset plus field shift
						// equals scroll_pos: 23 with wrap 10 moves the camera 3 and the field 20.
						fp.x = scroll_pos - temp_sp;
						field_tr.localPosition = fp;
					}else if(field_root != null) {
						// field_tr is only set by Awake in play mode, so the preview picks it up
						// here and uses it on the next frame.
						field_tr = field_root.transform;
					}

			   }
		   
		   if(SceneChanger.base_instance != null) {
			   SceneChanger.base_instance.FollowCamera(tr);
		   }
		   return;   
		}

		bool is_update = false;


		if (follow_target != null)
		{
			  	Process_FollowTarget();
		}
		else
		{
			Process_Scroll(false);
		}

		if (follow_target != null)
		{
				Vector3 p;
				Quaternion r;
                // For 0.3 s after Start_FollowTarget the pose is blended by elapsed fraction, 0.5
                // at 0.15 s; cur_pos moves each frame, so the blend closes faster than linear.
                if(Time.time - follow_start_time < 0.3f) {
                    float per = (Time.time - follow_start_time) / 0.3f;
				   p = Vector3.Lerp(cur_pos, target_pos, per);
				   r = Quaternion.Slerp(cur_rot, target_rot, per);
				} else {
				   p = target_pos;
				   r = target_rot;
				}
				   
				   if (shake_power != Vector3.zero)
				   {
						  // Each frame the shake flips sign and shrinks by 1 - 10 × deltaTime
						  // (about 0.83 at 60 fps, 0 from 0.1 s frames) and stops below 0.001;
						  // only x and y act, along the camera's right and up.
						  float fSubPowerSpeed = 1.0f - Time.deltaTime * 10.0f;
						  if (fSubPowerSpeed < 0.0f)
								fSubPowerSpeed = 0.0f;

						  shake_power = -shake_power * fSubPowerSpeed;
						  if (shake_power.magnitude < 0.001f)
								shake_power = Vector3.zero;
						  else
								p = p + tr.right * shake_power.x + tr.up * shake_power.y;
				   }
						  

				   // The transform is written and is_update set only on a change, so idle frames
				   // do not refresh the UI tracker.
				   if (cur_pos != p)
				   {
						  tr.position = cur_pos = p;
						  is_update = true;
				   }
				   
				   
				   if (cur_rot != r)
				   {
						  tr.rotation = cur_rot = r;
						  is_update = true;
				   }

		}
		else
		{
               Vector3 tmp_diff = target_pos - cur_pos;
               
               // Speed is distance times pos_interpolation_speed with a floor of 0.01, so the move
               // eases out without overshoot: 2 units at speed 5 moves about 0.17 in a 60 fps
               // frame.
               float move_speed = tmp_diff.magnitude * pos_interpolation_speed;
               if(move_speed < 0.01f) {
                   move_speed = 0.01f;
               }
               
               Vector3 temp_pos = Vector3.MoveTowards(cur_pos, target_pos, move_speed * Time.deltaTime);
               // A fixed Slerp fraction per frame also eases out and depends on frame rate.
               Quaternion temp_rot = Quaternion.Slerp(cur_rot, target_rot, rot_interpolation_speed * Time.deltaTime);

               if (shake_power != Vector3.zero)
               {
                   float fSubPowerSpeed = 1.0f - Time.deltaTime * 10.0f;
                   if (fSubPowerSpeed < 0.0f)
                       fSubPowerSpeed = 0.0f;

                   shake_power = -shake_power * fSubPowerSpeed;
                   if (shake_power.magnitude < 0.001f)
                       shake_power = Vector3.zero;
                   else
                       temp_pos = temp_pos + tr.right * shake_power.x + tr.up * shake_power.y;
               }


               if (cur_rot != temp_rot)
               {
                   tr.rotation = cur_rot = temp_rot;
                   is_update	= true;
               }

               if (cur_pos != temp_pos)
               {
                   tr.position = cur_pos = temp_pos;
                   is_update = true;
               }
		}

		   if(is_update) {
               GarriNex.MainUI.MainUI_Tracker.UpdateNow(tr);
		   }
   

		
		if(SceneChanger.base_instance != null) {
			SceneChanger.base_instance.FollowCamera(tr);
		}
	}


	/// <summary>
	/// Forward offset from Camera.main.aspect: 0 at 3:2, rising to 2.29 at 1.775 and above, falling
	/// to -1.2 at 4:3 and below. Aspect 1.6 gives ratio about 0.636 and offset about 0.83.
	/// </summary>
	protected float CalcAdjustOffset_For_Aspect() {
		// ギャラクシーの16:10と、fold3の3:2で差異が出たので、それを押さえるようにする。
		float adjust_offset = 0.0f;
		if(Camera.main.aspect != 3/2f) {
			if(Camera.main.aspect > 3/2f) {
				float upper = 1.775f;
				float ratio = (upper - Camera.main.aspect) / (upper - 3/2f); 
				ratio = Mathf.Clamp(ratio, 0, 1);
				adjust_offset = 2.29f * (1 - ratio);
			} else {
				float lower = 4/3f;
				float ratio = (Camera.main.aspect - lower) / (3/2f - lower); 
				ratio = Mathf.Clamp(ratio, 0, 1);
				adjust_offset = -12/10f * (1 - ratio);
			}
		}
		return adjust_offset;
	}


	/// <summary>
	/// bForce bypasses scroll_enable, and nothing happens until SetPC has given a player.
	/// </summary>
	public void Process_Scroll(bool bForce)
	{
		if (cur_pc == null)
				return;

		if(!scroll_enable && !bForce) {
			return ;
		}
				
		float pc_pos_x;
		if(ignore_diff_scroll_pos) {
			pc_pos_x= cur_pc.GetPos().x;
		} else {
			pc_pos_x= cur_pc.GetPos().x + diff_scroll_pos.x;
		}
		float adjust_offset = CalcAdjustOffset_For_Aspect();

        if(FieldControl.instance.IsCoOpBattle()
        || FieldControl.instance.GetBattleMode() == SandBox.FieldBattleMode.Challenge) {
				// Co-op and challenge use the raid pose and PVP uses the PVP pose, each pushed by
				// the aspect offset; scroll_pos still tracks the player.
				scroll_pos = pc_pos_x;
				target_rot = raid_rot;
				target_pos = raid_pos + target_rot * Vector3.forward * adjust_offset;
        }else if(FieldControl.instance.GetBattleMode() == SandBox.FieldBattleMode.PVP) {
				scroll_pos = pc_pos_x;
				target_rot = pvp_rot;
				target_pos = pvp_pos + target_rot * Vector3.forward * adjust_offset;
		}else {
			   // Scroll_pos only decreases, so the camera follows the player toward lower x only:
			   // at 10, a player at 8 sets 8 and a player at 12 leaves it.
			   if(pc_pos_x < scroll_pos) {
					   scroll_pos = pc_pos_x;
			   }
			   
	
				float sc_scroll_pos_wrap = scroll_pos;
				
                // base_offset components run along the turned camera's own axes, so offsets move
                // with its orientation.
                target_rot  = Quaternion.Euler(base_offset_rot) * base_rot;
                target_pos  = new Vector3(sc_scroll_pos_wrap, base_pos.y, base_pos.z)
                            + target_rot * new Vector3(0, 0, 1) * base_offset.z
                            + target_rot * new Vector3(0, 1, 0) * base_offset.y
                            + target_rot * new Vector3(1, 0, 0) * base_offset.x
                            + target_rot * Vector3.forward * adjust_offset;

				// Since sc_scroll_pos_wrap equals scroll_pos, this sets the field root's local x
				// to 0; field_tr comes from field_root in Awake.
				Vector3 p = field_tr.localPosition;
				p.x = scroll_pos - sc_scroll_pos_wrap;
				field_tr.localPosition = p;
		}

		
	}


    public float GetDiffScrollPos() {
        return diff_scroll_pos.x;
    }
    
    /// <summary>
    /// When set, Process_Scroll uses the player's raw x without the zone offset.
    /// </summary>
    public void SetIgnoreDiffScrollPos(bool b) {
        ignore_diff_scroll_pos = b;
    }


        /// <summary>
        /// Aims from follow_pos at follow_target. A pair closer than the reference distance scales
        /// the aspect offset: none at 60% or less, full at 100%, half at 80%. After 0.5 s the
        /// interpolation speeds are raised.
        /// </summary>
        public virtual void Process_FollowTarget()
        {
			if(or_camera_target_dis == -1) {
				or_camera_target_dis = (follow_target.position - follow_pos.position).magnitude;
			}
			
			Vector3 diff = follow_target.position - follow_pos.position;
			Quaternion target_rot = Quaternion.LookRotation(diff);
			  
			float adjust_offset = CalcAdjustOffset_For_Aspect();
			if(diff.magnitude < or_camera_target_dis) {
				float p = diff.magnitude / or_camera_target_dis;
				p = (p - 0.6f) / 0.4f;
				p = Mathf.Clamp(p, 0, 1);
				adjust_offset *= p;
			}
			

			this.target_rot = target_rot;
			this.target_pos = follow_pos.position + target_rot * Vector3.forward * adjust_offset;
			
			if(Time.time >= follow_start_time + 0.5f) {
				this.pos_interpolation_speed = 1000;
				this.rot_interpolation_speed = 10;
			}
        }

		/// <summary>
		/// Jumps straight to the follow pose; moving follow_start_time back 10 s makes Update skip
		/// the 0.3 s blend and passes the 0.5 s check in Process_FollowTarget.
		/// </summary>
		public void SkipFollowTargetEaseIn()
		{
			if(follow_target == null || follow_pos == null) {
				return;
			}
			
			Vector3 diff = follow_target.position - follow_pos.position;
			Quaternion target_rot = Quaternion.LookRotation(diff);
			  
			float adjust_offset = CalcAdjustOffset_For_Aspect();
			if(diff.magnitude < or_camera_target_dis) {
				float p = diff.magnitude / or_camera_target_dis;
				p = (p - 0.6f) / 0.4f;
				p = Mathf.Clamp(p, 0, 1);
				adjust_offset *= p;
			}


			cur_rot = this.target_rot = target_rot;
			cur_pos = this.target_pos = follow_pos.position + target_rot * Vector3.forward * adjust_offset;
			tr.rotation = cur_rot;
			tr.position = cur_pos;
			
			this.follow_start_time -= 10;
			
			this.pos_interpolation_speed = 1000;
			this.rot_interpolation_speed = 10;
		}

		
        public void SetScrollEnable(bool b) {
            scroll_enable	= b;
        }


		public void Shake(Vector3 power)
		{
			// Adds to any shake still running; Update decays the total.
			shake_power	+= power;
		}




        
        public virtual void Start_ActionCamera(Effect.Effect_ActionCamera e) {

			// Effects with no callback object, or on the friend PC or friend guardian, leave the
			// camera as it is.
			if(e.basic_param.event_callback == null) {
				return;
			}
			{
				FieldPC pc = e.basic_param.event_callback.GetComponent<FieldPC>();
				if(pc != null && pc == FieldControl.instance.GetFriendPC()) {
					return ;
				}
				FieldGuardian guardian = e.basic_param.event_callback.GetComponent<FieldGuardian>();
				if(guardian != null && guardian == FieldControl.instance.GetFriendGuardian()) {
					return ;
				}
			}
			
            Transform t_pos    = e.basic_param.event_callback.transform.Find(e.camera_pos);
            Transform t_target = e.basic_param.event_callback.transform.Find(e.camera_target);
            
			// Children are first looked up by path with Find, then through the RigManager; if
			// either is still missing, an error is logged and nothing starts.
			if (t_pos==null||t_target==null) {
				RigManager rm = e.basic_param.event_callback.GetComponent<RigManager>();

				t_pos		= rm.FindChild(e.camera_pos);
				t_target	= rm.FindChild(e.camera_target);

				if(t_pos==null || t_target == null) {
					Debug.LogError("ActionCamera fail");
					return;
				}
            }

            cur_action_camera_data = e;
            Start_FollowTarget(t_pos, t_target);
            // no_ease_in skips the blend from the current pose.
            if (cur_action_camera_data.no_ease_in)
            {
                SkipFollowTargetEaseIn();
            }
            // Set only on success, so End_ActionCamera ends only a camera that started.
            is_action_camera	= true;
        }

        /// <summary>
        /// Starts the follow target.
        /// </summary>
        public virtual void Start_FollowTarget(Transform p, Transform t)
        {

            follow_pos			= p;
            follow_target 	= t;
            // Saves the current target for End_FollowTarget; a second call while following saves
            // the follow pose instead.
            action_start_rot	= target_rot;
            action_start_pos	= target_pos;
            
            pos_interpolation_speed = 10;
            rot_interpolation_speed = 10;
            
			// Drives the 0.3 s blend in Update and the 0.5 s check in Process_FollowTarget.
			follow_start_time	= Time.time;
        }


        public virtual void End_ActionCamera(Effect.Effect_ActionCamera e)
        {
            if (!is_action_camera)
                return;
            // Only the effect that started the current action camera, compared by reference, can
            // end it.
            if (cur_action_camera_data != e)
                return;

            End_FollowTarget();
        }
		

        /// <summary>
        /// Returns to the saved pose through scroll-mode interpolation; if scrolling is on, the
        /// next Process_Scroll replaces that target.
        /// </summary>
        public virtual void End_FollowTarget()
        {
            follow_target		= null;
            follow_pos			= null;
            is_action_camera	= false;

            target_rot			= action_start_rot;
            target_pos			= action_start_pos;
            
            pos_interpolation_speed = 5.0f;
            rot_interpolation_speed = 10.0f;
        }

        
        public bool IsActionCamera() {
            return is_action_camera;
        }
        
        /// <summary>
        /// Used by scroll-mode interpolation; Start_FollowTarget, End_FollowTarget and
        /// Process_FollowTarget overwrite these.
        /// </summary>
        public void SetInterpolationSpeed(float p, float r) {
            pos_interpolation_speed = p;
            rot_interpolation_speed = r;
        }

		public void SetPC(FieldPC pc) {
			// Process_Scroll does nothing while this is null.
			cur_pc = pc;
		}
		
		public void Start_BgBlackOut() {
			
			// Blackout start maps to the fader's FadeIn and blackout end to FadeOut.
			model_fader.FadeIn();
		}

		public void End_BgBlackOut() {
				
			model_fader.FadeOut();
		}
    	
        /// <summary>
        /// Only used by the normal-field branch of Process_Scroll, on its next call.
        /// </summary>
        public void SetBaseOffset(Vector3 rot, Vector3 pos) {
            base_offset_rot = rot;
            base_offset = pos;
        }
        
        
        
        
        
        
        // シーン遷移したときの処理
        private void OnLevelWasLoaded(int level) {
            GarriNex.MainUI.MainUI_Tracker.UpdateNow(transform);
        }


		void OnApplicationPause( bool pauseStatus ) {
			// Pause and resume are logged with a UTC time outside the editor.
			if ( Application.isEditor )
			return;
	
			if ( pauseStatus ) {
				Debug.Log("<<    Pause   >> : " + System.DateTime.UtcNow.ToString());
			}
			else {
				Debug.Log("<<<    Resume!!   >>>"+ System.DateTime.UtcNow.ToString());
			}
		}
}
}
