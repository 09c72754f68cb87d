/*
 * Root component of a spawned effect clone. Spawn places the clone from stored actor-relative
 * offsets, prunes branches, rescales hit damage shares and aims drop and lightning children. It
 * also schedules destruction after the longest animation or particle run. Child effects reach it
 * with Find_BasicParam and resolve bone names through FindBone on the caster or FindTargetBone on
 * the target. Update holds destruction until any action-camera or blackout component here reports
 * its end event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor.Scene;

namespace GarriNex.Effect{
	/// <summary>
	/// Runs in edit mode so Start caches components in the editor; Update returns early there, so
	/// nothing is destroyed outside play.
	/// </summary>
	[ExecuteInEditMode]
	public class Effect_BasicParam : MonoBehaviour{
		/// <summary>
		/// Placement relative to the actor root, captured by UpdateDataNow and combined with the
		/// actor's transform in Spawn and LateUpdate.
		/// </summary>
		public Vector3 local_pos;
		public Quaternion local_rot;
		public Vector3 local_scale;
		/// <summary>
		/// Seconds until the longest non-looping animation or particle run ends; Spawn adds it to
		/// Time.time when destroy_at_ani_end is set.
		/// </summary>
		public float animation_length;
		
		public bool follow_target;
		public bool follow_target_y_inverse_rotate;
		/// <summary>
		/// Caster object, which Spawn sets to the actor; child effects send their event messages to
		/// it.
		/// </summary>
		[HideInInspector]
		public GameObject event_callback;
		[HideInInspector]
		public GameObject target_object;
		
		private float destroy_time;
		
		public bool destroy_at_ani_end = true;
		
		public GravityEffect[] gravity_effect;

		private Transform actor_root;
		private Transform tr;
		
		private RigManager event_callback_rig_manager;
		private Effect_ActionCamera effect_action_camera;
		private Effect_BlackOut effect_blackout;

		// Use this for initialization
		void Start () {
			effect_action_camera = GetComponent<Effect_ActionCamera>();
			effect_blackout = GetComponent<Effect_BlackOut>();
		}
		
		public void SetDestroyTime(float t) {
			destroy_time = t;
		}
	
		// Update is called once per frame
		void Update () {
			if (!Application.isPlaying)
				return;
				
			// Past destroy_time, destruction still waits while CheckCanDestroyNow is false, so a
			// camera or blackout sequence can fire its end first.
			if (destroy_time != 0.0f) {
				if (Time.time >= destroy_time && CheckCanDestroyNow()) {
					Destroy(gameObject);
				}
			}
		}
		
		public bool CheckCanDestroyNow() {
			if (effect_action_camera == null && effect_blackout == null)
				return true;
			
			if (effect_action_camera != null && !effect_action_camera.IsEndFired())
				return false;

			if (effect_blackout != null && !effect_blackout.IsEndFired())
				return false;
				
			return true;
		}
		
		/// <summary>
		/// Returns the first Effect_BasicParam on p or its nearest ancestor that has one; returns
		/// null when none does or when p is null.
		/// </summary>
		public static Effect_BasicParam Find_BasicParam(Transform p) {
			Effect_BasicParam bp = null;
			
			while (bp == null && p != null) {
				bp = p.GetComponent<Effect_BasicParam>();
				p = p.parent;
			}
			
			return bp;
		}
		
		/// <summary>
		/// actor_root is null until Spawn, so following starts only after placement; LateUpdate
		/// runs after all Update calls, so the actor's movement for the frame is already applied.
		/// </summary>
		void LateUpdate() {
			if (follow_target && actor_root != null) {
				tr.position = actor_root.TransformPoint(local_pos);
				if (follow_target_y_inverse_rotate) {
					Vector3 angle = actor_root.rotation.eulerAngles;
					// An actor at euler (0, 30, 0) yields local_rot * Euler(0, -30, 0).
					tr.rotation = local_rot * Quaternion.Euler(angle.x, -angle.y, angle.z);
				}
				else
					tr.rotation = local_rot * actor_root.rotation;
				tr.localScale = local_scale;
			}
		}
		
		/// <summary>
		/// Copies the current local transform and computed length into the serialized fields,
		/// turning the prefab's placement into the actor-relative placement Spawn uses.
		/// </summary>
		public void UpdateDataNow() {
			local_pos = transform.localPosition;
			local_rot = transform.localRotation;
			local_scale = transform.localScale;
			animation_length = CalcAnimationLength(transform);
		}
		
		/// <summary>
		/// Takes the maximum over each Animation clip length plus any DelayStart delay on its
		/// object, and each non-looping particle system's duration plus startDelay, inactive
		/// children included. Returns 0 when nothing qualifies. For example, a 1.5 s clip delayed
		/// 0.5 s beside a 1.8 s particle run gives 2.0.
		/// </summary>
		public static float CalcAnimationLength(Transform tr_root) {
			float max_len = 0.0f;
			
			Animation[] aniset = tr_root.GetComponentsInChildren<Animation>(true);
			foreach(Animation ani in aniset) {
				if (ani.clip == null)
					continue;
				
				float len = ani.clip.length;
				
				DelayStart ds = ani.GetComponent<DelayStart>();
				if (ds != null)
					len += ds.delay_time;
					
				if (len > max_len)
					max_len = len;
			}
			
			ParticleSystem[] particles = tr_root.GetComponentsInChildren<ParticleSystem>(true);
			foreach(ParticleSystem p in particles) {
				if (p.loop)
					continue;
				
				if (p.duration + p.startDelay > max_len)
					max_len = p.duration + p.startDelay;
			}
			
			return max_len;
		}

		/// <summary>
		/// Stop then Play rewinds each clip-bearing Animation and non-looping particle system,
		/// inactive ones included; looping systems keep running.
		/// </summary>
		public static void Restart_Particle_n_Anis(Transform tr_root) {
			Animation[] aniset = tr_root.GetComponentsInChildren<Animation>(true);
			foreach(Animation ani in aniset) {
				if (ani.clip == null)
					continue;
				
				ani.Stop();
				ani.Play();
			}

			ParticleSystem[] particles = tr_root.GetComponentsInChildren<ParticleSystem>(true);
			foreach(ParticleSystem p in particles) {
				if (p.loop)
					continue;
				
				p.Stop();
				p.Play();
			}
		}
		
		public void Attach_To_Bone_All() {
			Effect_AttachToBone[] attachset = GetComponentsInChildren<Effect_AttachToBone>();
			foreach(Effect_AttachToBone ab in attachset) {
				ab.FireNow();
			}
		}
		
	
		/// <summary>
		/// Uses the caster's RigManager when present, cached after the first lookup, and otherwise
		/// a Transform.Find path lookup. Before event_callback is set, only the editor falls back
		/// to a scene-wide GameObject.Find; a player build gets null.
		/// </summary>
		public Transform FindBone(string name) {
			if (event_callback == null) {
				if (Application.isEditor) {
					GameObject go = GameObject.Find(name);
					if (go != null)
						return go.transform;
				}
				return null;
			}
			
			if (event_callback_rig_manager == null) {
				event_callback_rig_manager = event_callback.GetComponent<RigManager>();
			}

			if (event_callback_rig_manager != null) {
				return event_callback_rig_manager.FindChild(name);
			}
			
			return event_callback.transform.Find(name);
		}

		public Transform FindTargetBone(string name) {
			if (target_object == null) {
				if (Application.isEditor) {
					GameObject go = GameObject.Find(name);
					if (go != null)
						return go.transform;
				}
				return null;
			}
			
			RigManager target_rig_manager = target_object.GetComponent<RigManager>();
			if (target_rig_manager) {
				return target_rig_manager.FindChild(name);
			}
			
			return target_object.transform.Find(name);
		}
		
		
		public int GetHitEventCount() {
			return GetComponentsInChildren<Effect_HitEvent>().Length;
		}
		
	
		/// <summary>
		/// Hit-event ratios are divided by their sum, so 2 and 6 become 0.25 and 0.75. With no
		/// active hit events, Grab_n_Shoot children share 1 equally instead: three get 1/3 each and
		/// a single one gets 1.
		/// </summary>
		public void NormalizeDamageRatio() {
			Effect_HitEvent[] hitset = GetComponentsInChildren<Effect_HitEvent>();
			
			if (hitset.Length >= 1) {
				float total_damage = 0.0f;
				foreach(Effect_HitEvent he in hitset) {
					total_damage += he.damage_ratio;
				}
				
				foreach(Effect_HitEvent he in hitset) {
					he.damage_ratio = he.damage_ratio / total_damage;
				}
			}
			else {
				Effect_Grab_n_Shoot[] grabset = GetComponentsInChildren<Effect_Grab_n_Shoot>();
				if (grabset.Length > 1) {
					float total_damage = 0.0f;
					total_damage += grabset.Length * 1.0f;
				
					foreach(Effect_Grab_n_Shoot grab in grabset) {
						grab.damage_ratio = 1.0f / total_damage;
					}
				}
				else if (grabset.Length == 1) {
					grabset[0].damage_ratio = 1.0f;
				}
			}
		}

		public void ApplyBranchInfo(HashSet<int> branch_info, Dictionary<Effect_Branch.Branch_RefData, int> branch_type) {
			Effect_Branch effect_branch = GetComponent<Effect_Branch>();
			if (effect_branch == null)
				return;
			
			effect_branch.ApplyBranch(branch_info, branch_type);
		}
		
		/// <summary>
		/// Places the clone in world space from actor a and the stored offsets, then reparents it
		/// beside a rather than under it. t must be non-null because its GameObject becomes
		/// target_object; a null ar skips branch pruning and drop targeting.
		/// </summary>
		public void Spawn(Transform a, Transform t, bool apply_scale, GarriNex.SandBox.AttackResult ar) {

			if (ar != null) {
				ApplyBranchInfo(ar.applied_seqs, ar.branch_ref_data);
			}
			
			// Runs after ApplyBranchInfo, which deactivated pruned branches, so their hit events
			// fall outside this active-only search.
			NormalizeDamageRatio();
			
			actor_root = a;
			target_object = t.gameObject;

			tr = transform;
			
			tr.parent = null;
			tr.position = actor_root.TransformPoint(local_pos);
			tr.rotation = local_rot * actor_root.rotation;
			tr.localScale = local_scale;
			
			// For an actor with negative X scale, rotation becomes local_rot with a fixed 270
			// degree yaw. Scale takes the actor's magnitudes with Z flipped, or X flipped when
			// local_rot is not identity, and each particle system gets an extra 180 degree yaw.
			// For example, local_scale (1,1,1), actor scale (-2,2,2) and identity local_rot give
			// (2,2,-2).
			if (actor_root.localScale.x < 0) {
				tr.rotation = local_rot * Quaternion.Euler(0.0f, 270.0f, 0.0f);
				
				Vector3 rot_scale = new Vector3(1.0f, 1.0f, -1.0f);
				if (local_rot != Quaternion.identity)
					rot_scale = new Vector3(-1.0f, 1.0f, 1.0f);
					
				Vector3 scale = local_scale;
				scale.x *= Mathf.Abs(actor_root.localScale.x);
				scale.y *= Mathf.Abs(actor_root.localScale.y);
				scale.z *= Mathf.Abs(actor_root.localScale.z);
				scale.x *= rot_scale.x;			
				scale.y *= rot_scale.y;			
				scale.z *= rot_scale.z;			

				tr.localScale = scale;
				ParticleSystem[] psset = GetComponentsInChildren<ParticleSystem>(true);
				foreach(ParticleSystem ps in psset) {
					ps.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f) * ps.transform.localRotation;
				}
			}
			else if (apply_scale) {
				// Only SpawnScale reaches this; local_scale (1,2,1) with actor scale (2,2,2) gives
				// (2,4,2).
				tr.localScale = new Vector3(
					local_scale.x * actor_root.localScale.x, 
					local_scale.y * actor_root.localScale.y, 
					local_scale.z * actor_root.localScale.z 
				);
			}
			
			// Setting parent keeps the world pose just set, so the effect moves with the actor's
			// parent, and with the actor itself only through follow_target.
			tr.parent = actor_root.parent;

			event_callback = actor_root.gameObject;

			// Otherwise destroy_time stays 0 and Update never removes the object unless
			// SetDestroyTime is called.
			if (destroy_at_ani_end)
				destroy_time = Time.time + animation_length;

			GarriNex.Field.FieldMonster fm = a.GetComponent<GarriNex.Field.FieldMonster>();
			if (fm != null) {
				tr.rotation *= Quaternion.Euler(0, 180, 0);
			}

			PostProcessDropEffect(a, t, ar);
			PostProcessLightning(a, t);
		}

		/// <summary>
		/// Points each Effect_Drop, inactive ones included, at a position and follow transform
		/// chosen by its drop_target. When several objects qualify, the original takes the first
		/// and MakeClone copies take the rest. Without a FieldControl instance or an attack result
		/// nothing changes.
		/// </summary>
		public void PostProcessDropEffect(Transform a, Transform t, GarriNex.SandBox.AttackResult ar) {
			if (GarriNex.Field.FieldControl.instance == null || ar == null)
				return;

			GarriNex.SandBox.BattleObjectManager bom = GarriNex.Field.FieldControl.instance.GetBattleObjMgr();

			GarriNex.SandBox.BattleObject[] mon_set = null;
			GarriNex.SandBox.BattleObject[] gua_set = null;
			GarriNex.SandBox.BattleObject[] mpc_set = null;
			GarriNex.SandBox.BattleObject[] epc_set = null;

			// In PVP, an attacker in group "A" faces "B" and any other group faces "A"; enemy
			// players take the place of monsters.
			if (GarriNex.Field.FieldControl.instance.GetBattleMode() == GarriNex.SandBox.FieldBattleMode.PVP) {
				string myGroup = ar.attacker.ObjGroup;
				string enyGroup = (ar.attacker.ObjGroup == "A") ? "B" : "A";
				
				gua_set = bom.GetGuardians(myGroup);
				mpc_set = bom.GetPlayerCharacters(myGroup);
				epc_set = bom.GetPlayerCharacters(enyGroup);
				mon_set = epc_set;
			}
			else {
				gua_set = bom.GetGuardians();
				mpc_set = bom.GetPlayerCharacters();
				mon_set = bom.GetMonsters(GarriNex.Field.FieldControl.instance.GetCurSequenceIndex());
			}

			Effect_Drop[] drop_set = GetComponentsInChildren<Effect_Drop>(true);
			foreach (Effect_Drop drop in drop_set) {
				if (drop.drop_target == Effect_Drop.DropTargetType.Target) {
					drop.SetTargetPos(t.position);
					drop.SetFollowTarget(t);
					continue;
				}
				if (drop.drop_target == Effect_Drop.DropTargetType.Caster) {
					drop.SetTargetPos(a.position);
					drop.SetFollowTarget(a);
					continue;
				}
				if (drop.drop_target == Effect_Drop.DropTargetType.PC) {
					drop.SetTargetPos(mpc_set[0].GetPosition());
					drop.SetFollowTarget(mpc_set[0].GetTransform());
					continue;
				}
				// The first monster keeps the original drop, which is disabled along with its
				// source if that monster is dead; later living monsters each get a clone and dead
				// ones get none.
				if (drop.drop_target == Effect_Drop.DropTargetType.All_Monster) {
					for (int i = 0; i < mon_set.Length; i++) {
						if (i == 0) {
							if (mon_set[i].IsDead()) {
								drop.enabled = false;
								drop.drop_source.gameObject.SetActive(false);
							}
							else {
								drop.SetTargetPos(mon_set[i].GetPosition());
								drop.SetFollowTarget(mon_set[i].GetTransform());
							}
						}
						else {
							if (mon_set[i].IsDead())
								continue;

							Effect_Drop cloned_drop = drop.MakeClone();
							cloned_drop.SetTargetPos(mon_set[i].GetPosition());
							cloned_drop.SetFollowTarget(mon_set[i].GetTransform());
						}
					}
					continue;
				}
				if (drop.drop_target == Effect_Drop.DropTargetType.All_Guardian) {
					for (int i = 0; i < gua_set.Length; i++) {
						if (i == 0) {
							drop.SetTargetPos(gua_set[i].GetPosition());
						}
						else {
							Effect_Drop cloned_drop = drop.MakeClone();
							cloned_drop.SetTargetPos(gua_set[i].GetPosition());
							cloned_drop.SetFollowTarget(gua_set[i].GetTransform());
						}
					}
					continue;
				}
				// Averages monster positions and zeroes Y, so (0,0,0) and (4,2,2) give (2,0,1); no
				// follow target is set.
				if (drop.drop_target == Effect_Drop.DropTargetType.Center_of_Monsters) {
					Vector3 center_pos = Vector3.zero;
					for (int i = 0; i < mon_set.Length; i++) {
						center_pos += mon_set[i].GetPosition();
					}
					center_pos /= (float)mon_set.Length;
					center_pos.y = 0;
					drop.SetTargetPos(center_pos);
					continue;
				}
				// Filters ar.applied_targets by ObjType "g", "p" or "m", by nothing, or by a group
				// other than the attacker's. An empty result cancels the drop; otherwise targets
				// are spread as in All_Monster, without the dead check.
				if (drop.drop_target == Effect_Drop.DropTargetType.AppliedTargets_Only
					|| drop.drop_target == Effect_Drop.DropTargetType.AppliedTargets_Only_Guardian
					|| drop.drop_target == Effect_Drop.DropTargetType.AppliedTargets_Only_PC
					|| drop.drop_target == Effect_Drop.DropTargetType.AppliedTargets_Only_Monster
					|| drop.drop_target == Effect_Drop.DropTargetType.AppliedTargets_Only_Enemy
				){
					if (ar == null) {
						continue;
					}

					if (ar.applied_targets.Length == 0) {
						drop.CancelFire();
						continue;
					}

					List<GarriNex.SandBox.BattleObject> ls = new List<GarriNex.SandBox.BattleObject>();

					foreach (GarriNex.SandBox.BattleObject bo in ar.applied_targets) {
						if (drop.drop_target == Effect_Drop.DropTargetType.AppliedTargets_Only_Guardian
							&& bo.ObjType == "g") {
							ls.Add(bo);
							continue;
						}
						else if (drop.drop_target == Effect_Drop.DropTargetType.AppliedTargets_Only_PC
							&& bo.ObjType == "p") {
							ls.Add(bo);
							continue;
						}
						else if (drop.drop_target == Effect_Drop.DropTargetType.AppliedTargets_Only_Monster
							&& bo.ObjType == "m") {
							ls.Add(bo);
							continue;
						}
						else if (drop.drop_target == Effect_Drop.DropTargetType.AppliedTargets_Only) {
							ls.Add(bo);
							continue;
						}
						else if (drop.drop_target == Effect_Drop.DropTargetType.AppliedTargets_Only_Enemy) {
							if (ar.attacker != null && ar.attacker.ObjGroup != bo.ObjGroup) {
								ls.Add(bo);
								continue;
							}
						}
					}
					
					GarriNex.SandBox.BattleObject[] bo_set = ls.ToArray();
					if (bo_set.Length == 0) {
						drop.CancelFire();
						continue;
					}

					for (int i = 0; i < bo_set.Length; i++) {
						if (i == 0) {
							drop.SetTargetPos(bo_set[i].GetPosition());
							drop.SetFollowTarget(bo_set[i].GetTransform());
						}
						else {
							Effect_Drop cloned_drop = drop.MakeClone();
							cloned_drop.SetTargetPos(bo_set[i].GetPosition());
							cloned_drop.SetFollowTarget(bo_set[i].GetTransform());
						}
					}
					continue;
				}
				continue;
			}
		}

		/// <summary>
		/// Aims every active Effect_Lightning at the target's hit position when the target is a
		/// FieldMonster or FieldPC, and otherwise at its transform position.
		/// </summary>
		public void PostProcessLightning(Transform a, Transform t) {
			Effect_Lightning[] lt_set = GetComponentsInChildren<Effect_Lightning>();
			if (lt_set == null)
				return;
		
			Vector3 pos = t.position;
			
			if (t.GetComponent<GarriNex.Field.FieldMonster>() != null) {
				pos = t.GetComponent<GarriNex.Field.FieldMonster>().GetHitPosition();
			}
			else if (t.GetComponent<GarriNex.Field.FieldPC>() != null) {
				pos = t.GetComponent<GarriNex.Field.FieldPC>().GetHitPosition();
			}
				
			foreach(Effect_Lightning lt in lt_set) {
				lt.SetReceiver(pos);
			}
		}

		private static Effect_BasicParam MakeOne(GameObject source) {
			GameObject new_o = GameObject.Instantiate(source) as GameObject;
			return new_o.GetComponent<Effect_BasicParam>();		
		}

		/// <summary>
		/// The synchronous factories differ only in whether actor scale is applied (SpawnScale) and
		/// whether an attack result is passed; a source without the component on its root yields
		/// null.
		/// </summary>
		static public Effect_BasicParam Spawn(GameObject source, Transform a, Transform t, GarriNex.SandBox.AttackResult ar) {
			Effect_BasicParam result = MakeOne(source);
			if (result == null) {
				return null;
			}
			result.Spawn(a, t, false, ar);
			return result;
		}

		static public Effect_BasicParam SpawnScale(GameObject source, Transform a, Transform t, GarriNex.SandBox.AttackResult ar) {
			Effect_BasicParam result = MakeOne(source);
			if (result == null) {
				return null;
			}
			result.Spawn(a, t, true, ar);
			return result;
		}

		static public Effect_BasicParam Spawn(GameObject source, Transform a, Transform t) {
			Effect_BasicParam result = MakeOne(source);
			if (result == null) {
				return null;
			}
			result.Spawn(a, t, false, null);
			return result;
		}

		static public Effect_BasicParam SpawnScale(GameObject source, Transform a, Transform t) {
			Effect_BasicParam result = MakeOne(source);
			if (result == null) {
				return null;
			}
			result.Spawn(a, t, true, null);
			return result;
		}

		public class AsyncSpawnResult {	public Effect_BasicParam effect_result; }
		/// <summary>
		/// Runs on AppControl.instance so the load continues apart from the caller; yield on the
		/// returned Coroutine before reading ar.
		/// </summary>
		static public Coroutine Spawn(string path, AssetType asset_type, Transform a, Transform t, AsyncSpawnResult ar = null) {
			return AppControl.instance.StartCoroutine(_Spawn(path, asset_type, a, t, ar));
		}

		static public IEnumerator _Spawn(string path, AssetType asset_type, Transform a, Transform t, AsyncSpawnResult ar) {
			if (ar != null)
					ar.effect_result = null;

			AssetLoadResult alr = new AssetLoadResult();
			yield return AssetManager.Load_n_Clone(path, asset_type, alr);
			
			if (alr.obj_result == null)
				yield break;
			
			GameObject new_o = (GameObject) alr.obj_result;
			
			Effect_BasicParam script = new_o.GetComponent<Effect_BasicParam>();
			if (script == null)
				yield break;
				
			script.Spawn(a, t, false, null);
			if (ar != null)
				ar.effect_result = script;
		}


		public void SetGravityEffectTarget(Transform target) {
			foreach(GravityEffect ge in gravity_effect) {
				ge.gravity_target = target;
			}
		}
		
	}
}
