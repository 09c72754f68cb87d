/*
 * Runs a wizard character's skill attacks by matching each active skill to a data-loaded
 * AttackExpression and running one of six per-type start and process routines. LoadSkillDatas must
 * run first: it reads a JSON text asset, parses one expression per requested resource name,
 * registers its animation clip and fills attack_expressions. Start_Attack stores the matched
 * expression in ae_data and calls the matching Start_ routine, which queues the cast clip, spawns
 * the effect and sets the expected hit count. Process_Attack then dispatches to the matching
 * Process_ routine, and each attack finishes through Start_AttackEnd, reached from timers,
 * projectile flight end, custom events or an early end after the last hit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor.Scene;
using GarriNex.SandBox;
using GarriNex.Effect;

namespace GarriNex
{
	namespace Field
	{
		public class FieldPC_Wizard : FieldPC
		{
			/// <summary>
			/// Chooses the Start_/Process_ pair used for an attack; Parse reads it by member name
			/// from the JSON "attack_type" string, so renaming a member breaks data that still uses
			/// the old name.
			/// </summary>
			public enum AttackType
			{
				Grab_n_Shoot,
				Drop,
				ContinuouslyRising,
				ChainLightning,
				UseBuff,
				UseDebuff,
			}
			
			[System.Serializable]
			public class AttackExpression
			{
				public string ani_name;
				
				public int ref_skill_id;
				public int combo_level;
				
				public string eff_replace_keep;
				public string eff_replace_hit;
				
				public AttackType attack_type;
				public GameObject effect_data = null;
				
				/// <summary>
				/// True for the types that a "turn_jongryo" custom event ends at once; Grab_n_Shoot
				/// and ContinuouslyRising are left out and end only by their own paths.
				/// </summary>
				public bool CanEarlyAttackEnd()
				{
					return (attack_type == AttackType.Drop ||
						attack_type == AttackType.UseBuff ||
						attack_type == AttackType.ChainLightning ||
						attack_type == AttackType.UseDebuff);
				}
				
				/// <summary>
				/// Coroutine, because the effect prefab loads asynchronously; the caller must run
				/// it to completion before effect_data or the eff_replace fields are read.
				/// </summary>
				public IEnumerator Parse(JsonDic dic)
				{
					ani_name = dic.GetString("ani_name");
					
					ref_skill_id = dic.GetInt("ref_skill_id");
					combo_level = dic.GetInt("combo_level");
					// Enum.Parse is case-sensitive and throws on a name that is not an AttackType
					// member.
					attack_type = (AttackType)System.Enum.Parse(typeof(AttackType), dic.GetString("attack_type"));
					
					string es = dic.GetString("effect_data");
					
					// The literal text "null" marks an expression with no effect, and effect_data
					// then stays null.
					if ( es != "null" )
					{
						AssetLoadResult ar = new AssetLoadResult();
						// The ".prefab" suffix is stripped before loading, so "fx.prefab" is
						// requested as "fx".
						yield return AssetManager.LoadCharEffectData(es.Replace(".prefab", string.Empty), 3, ar);
						
						if ( ar.obj_result != null )
						{
							effect_data = ar.obj_result as GameObject;
						}
						else
						{
							Debug.LogError("can't load effect data : " + es);
						}
					}
					// These are assigned only after the effect load resumes, so they are not set
					// while the load is pending.
					eff_replace_keep = dic.GetString("eff_replace_keep");
					eff_replace_hit = dic.GetString("eff_replace_hit");
				}
			}
			
			/// <summary>
			/// Filled in skill_res_list order by LoadSkillDatas; FindAttackExpression falls back to
			/// index 0, so it must not be empty when an attack starts.
			/// </summary>
			public AttackExpression[] attack_expressions;
			
			/// <summary>
			/// When the cast clip is treated as finished; the second field marks when the spawned
			/// effect ends and is used only by Drop and UseDebuff.
			/// </summary>
			float attack_step_end_time;
			float attack_step_end_time2;
			
			/// <summary>
			/// Set by Start_Attack and read by Process_Attack and the event handlers; it is null
			/// until the first attack, which Event_Custom and GetCurAttackExpressReplaceEff check
			/// for.
			/// </summary>
			AttackExpression ae_data;
			
			/// <summary>
			/// Root effect and projectiles for Grab_n_Shoot only; the root is destroyed once every
			/// projectile has landed.
			/// </summary>
			Effect_BasicParam effect_root;
			Effect_Grab_n_Shoot[] projectiles;
			/// <summary>
			/// Matches only on the animation name equal to the skill's resource name; skill id and
			/// combo_level appear only in the error log. The first match wins, and with no match it
			/// logs and returns the first entry.
			/// </summary>
			public AttackExpression FindAttackExpression(SkillActive s, int combo_level)
			{
				foreach ( AttackExpression i in attack_expressions )
				{
					if ( i.ani_name == s.GetResObj() )
					{
						return i;
					}
				}
				
				Debug.LogError("can't find attack expression : id[" + s.GetSkillID().ToString() + "] combo[" + combo_level + "]ani[" + s.GetResObj() + "]");
				return attack_expressions[0];
			}
			
			/// <summary>
			/// Returns a fixed one second and sets step_end_time the same way whatever the type;
			/// the attack actually ends only when Start_AttackEnd runs.
			/// </summary>
			public override float Start_Attack(SkillActive s, BattleObject tbo)
			{
				base.Start_Attack(s, tbo);
				
				ae_data = FindAttackExpression(s, 1);
				
				switch ( ae_data.attack_type )
				{
				case AttackType.Grab_n_Shoot: Start_Grab_n_Shoot(); break;
				case AttackType.Drop: Start_Drop(); break;
				case AttackType.ContinuouslyRising: Start_ContinuouslyRising(); break;
				case AttackType.ChainLightning: Start_ChainLightning(); break;
				case AttackType.UseBuff: Start_UseBuff(); break;
				case AttackType.UseDebuff: Start_UseDebuff(); break;
				}
				
				step_end_time = Time.time + 1f;
				return 1f;
			}
			/// <summary>
			/// Reads ae_data without a null check, so it must only run after Start_Attack.
			/// </summary>
			public override void Process_Attack()
			{
				switch ( ae_data.attack_type )
				{
				case AttackType.Grab_n_Shoot: Process_Grab_n_Shoot(); break;
				case AttackType.Drop: Process_Drop(); break;
				case AttackType.ContinuouslyRising: Process_ContinuouslyRising(); break;
				case AttackType.ChainLightning: Process_ChainLightning(); break;
				case AttackType.UseBuff: Process_UseBuff(); break;
				case AttackType.UseDebuff: Process_UseDebuff(); break;
				}
			}
			
			/// <summary>
			/// CrossFadeQueued's returned length sets the cast end, 0.05 s early: at Time.time 10
			/// with a 1.2 s clip, the end time is 11.15.
			/// </summary>
			private void Start_Grab_n_Shoot()
			{
				// 준비모션 시간 확인
				attack_step_end_time = Time.time + this.ds_ani.CrossFadeQueued(ae_data.ani_name) - 0.05f;
				
				// set skill effect obj & find projectiles objects
				Effect_BasicParam ebp = Effect_BasicParam.Spawn(ae_data.effect_data, this.transform, target_battle_object.GetTransform(), attack_result);
				// Every Effect_Grab_n_Shoot under the spawned effect is aimed at the target's hit
				// dummy, and the hit count equals their number, so three projectiles expect three
				// hits.
				projectiles = ebp.GetComponentsInChildren<Effect_Grab_n_Shoot>();
				foreach ( Effect_Grab_n_Shoot i in projectiles )
				{
					i.SetShootTargetPos(target_battle_object.GetHitDummy().position);
				}
				effect_root = ebp;
				
				// setup
				SetHitEventCount(projectiles.Length);
			}
			
			/// <summary>
			/// Waits for the cast clip, then polls the projectiles until all report flight end.
			/// </summary>
			private void Process_Grab_n_Shoot()
			{
				if ( Time.time < attack_step_end_time )
				{
					return;
				}
				
				// With zero projectiles the flag stays true, so the attack ends on the first pass
				// after the cast.
				bool is_flyend = true;
				
				foreach ( Effect_Grab_n_Shoot i in projectiles )
				{
					if ( i.IsFlyEnd() == false )
					{
						is_flyend = false;
						break;
					}
				}
				
				// The ready-pose crossfade below runs on every pass after the cast time, including
				// the pass that ends the attack.
				if ( is_flyend )
				{
					if ( effect_root != null )
					{
						GameObject.Destroy(effect_root.gameObject);
						effect_root = null;
					}
					
					Start_AttackEnd();
				}
				
				// set ending motion
				ani.CrossFade(GetAttackReadyAni());
			}
			
			private void Effect_FlyEnd(Effect_Grab_n_Shoot e)
			{
			}
			
			/// <summary>
			/// Two timers: the cast clip end switches to the ready pose, and the effect's
			/// animation_length ends the attack.
			/// </summary>
			private void Start_Drop()
			{
				// 준비모션 시간 확인
				attack_step_end_time = Time.time + this.ds_ani.CrossFadeQueued(ae_data.ani_name) - 0.05f;
				
				if ( ae_data.effect_data == null )
				{
					Debug.LogError("effect is null : " + ae_data.ani_name);
					return;
				}
				
				// set skill effect obj
				Effect_BasicParam ebp = Effect_BasicParam.Spawn(ae_data.effect_data, this.transform, target_battle_object.GetTransform(), attack_result);
				attack_step_end_time2 = Time.time + ebp.animation_length;
				
				// An effect without hit events gets a single hit raised directly through
				// FieldControl instead of waiting for effect events.
				if ( ebp.GetHitEventCount() > 0 )
				{
					SetHitEventCount(ebp.GetHitEventCount());
				}
				else
				{
					// direct event
					FieldControl.instance.OnEvent_Hit(1, 1, 1f, attack_result);
				}
			}
			
			/// <summary>
			/// The two timer checks are independent, so the attack can end before or after the pose
			/// switch.
			/// </summary>
			private void Process_Drop()
			{
				if ( Time.time >= attack_step_end_time )
				{
					// set ending motion
					ani.CrossFade(GetAttackReadyAni());
				}
				
				if ( Time.time >= attack_step_end_time2 )
				{
					Start_AttackEnd();
				}
			}
			
			
			/// <summary>
			/// Uses a 0.5 s lead on the cast clip, unlike the 0.05 s of Grab_n_Shoot and Drop.
			/// </summary>
			private void Start_ContinuouslyRising()
			{
				// 준비모션 시간 확인
				attack_step_end_time = Time.time + this.ds_ani.CrossFadeQueued(ae_data.ani_name) - 0.5f;
				
				// setup
				Effect_BasicParam ebp = Effect_BasicParam.Spawn(ae_data.effect_data, this.transform, target_battle_object.GetTransform(), attack_result);
				Effect_ContinuouslyRising ecr = ebp.GetComponent<Effect_ContinuouslyRising>();
				ecr.Setup(target_battle_object.GetTransform().position);
				// The count is set even when it is zero or less; the direct hit below then stands
				// in for effect events.
				SetHitEventCount(ebp.GetHitEventCount());
				
				if ( ebp.GetHitEventCount() <= 0 )
				{
					// direct event
					FieldControl.instance.OnEvent_Hit(1, 1, 1f, attack_result);
				}
			}
			
			/// <summary>
			/// Only switches the pose; this type never ends here, but through Event_RisingEnd or
			/// the early end set in Event_Hit.
			/// </summary>
			private void Process_ContinuouslyRising()
			{
				if ( Time.time >= attack_step_end_time )
				{
					// 준비 모션이 끝나면 시전자의 공격준비모션으로 바꿈, 이와 무관하게 이펙트와 데미지는 자체적으로 돈다
					ani.CrossFade(GetAttackReadyAni());
				}
			}
			
			/// <summary>
			/// Ends the attack when the rising effect reports it has finished.
			/// </summary>
			private void Event_RisingEnd(Effect_ContinuouslyRising e)
			{
				Debug.Log("rise end");
				Start_AttackEnd();
			}
			
			
			private void Start_ChainLightning()
			{
				// 준비모션 시간 확인
				attack_step_end_time = Time.time + this.ds_ani.CrossFadeQueued(ae_data.ani_name) - 0.5f;
				
				// set skill effect obj
				Effect_BasicParam ebp = Effect_BasicParam.Spawn(ae_data.effect_data, this.transform, target_battle_object.GetTransform(), attack_result);
				SetHitEventCount(ebp.GetHitEventCount());
				
				if ( ebp.GetHitEventCount() <= 0 )
				{
					// direct event
					FieldControl.instance.OnEvent_Hit(1, 1, 1f, attack_result);
				}
			}
			
			/// <summary>
			/// Ends as soon as the cast time passes, without waiting for the effect and without a
			/// ready-pose crossfade.
			/// </summary>
			private void Process_ChainLightning()
			{
				if ( Time.time >= attack_step_end_time )
				{
					Start_AttackEnd();
				}
			}
			
			
			private void Start_UseBuff()
			{
				// 준비모션 시간 확인
				attack_step_end_time = Time.time + this.ds_ani.CrossFadeQueued(ae_data.ani_name) - 0.5f;
				
				// setup
				Effect_BasicParam ebp = Effect_BasicParam.Spawn(ae_data.effect_data, this.transform, target_battle_object.GetTransform(), attack_result);
				
				if ( ebp.GetHitEventCount() > 0 )
				{
					SetHitEventCount(ebp.GetHitEventCount());
				}
				else
				{
					// direct event
					FieldControl.instance.OnEvent_Hit(1, 1, 1f, attack_result);
				}
			}
			
			/// <summary>
			/// Same timing as ChainLightning: the attack ends when the cast time passes.
			/// </summary>
			private void Process_UseBuff()
			{
				if ( Time.time >= attack_step_end_time )
				{
					Start_AttackEnd();
				}
			}
			
			
			/// <summary>
			/// Expects an Effect_Drop on the effect's root, aimed at the target's position, and
			/// times the end by the effect's animation_length like Drop.
			/// </summary>
			private void Start_UseDebuff()
			{
				// 준비모션 시간 확인
				attack_step_end_time = Time.time + this.ds_ani.CrossFadeQueued(ae_data.ani_name) - 0.5f;
				
				// set skill effect obj
				Effect_BasicParam ebp = Effect_BasicParam.Spawn(ae_data.effect_data, this.transform, target_battle_object.GetTransform(), attack_result);
				attack_step_end_time2 = Time.time + ebp.animation_length;
				
				Effect_Drop drop = ebp.GetComponent<Effect_Drop>();
				drop.SetTargetPos(target_battle_object.GetTransform().position);
				
				if ( ebp.GetHitEventCount() > 0 )
				{
					SetHitEventCount(ebp.GetHitEventCount());
				}
				else
				{
					// direct event
					FieldControl.instance.OnEvent_Hit(1, 1, 1f, attack_result);
				}
			}
			
			/// <summary>
			/// Same two independent timers as Process_Drop.
			/// </summary>
			private void Process_UseDebuff()
			{
				if ( Time.time >= attack_step_end_time )
				{
					// set ending motion
					ani.CrossFade(GetAttackReadyAni());
				}
				
				if ( Time.time >= attack_step_end_time2 )
				{
					Start_AttackEnd();
				}
			}
			
			
			// Common Events
			public override void Event_Hit(float damage_ratio)
			{
				base.Event_Hit(damage_ratio);
				
				// Once the index reaches the expected count, the last hit has landed; four types
				// then schedule an early end timed by the target's hit animation, while UseBuff
				// and UseDebuff stay on their timers.
				if ( hit_event_index >= hit_event_count )
				{
					if ( ae_data.attack_type == AttackType.Grab_n_Shoot ||
						ae_data.attack_type == AttackType.Drop ||
						ae_data.attack_type == AttackType.ContinuouslyRising ||
						ae_data.attack_type == AttackType.ChainLightning )
					{
						SetEarlyAttackEnd(target_battle_object.GetHitAniLength());
					}
				}
			}
			/// <summary>
			/// The three event names are checked separately; only "turn_jongryo" depends on the
			/// current attack.
			/// </summary>
			public override void Event_Custom(Effect_Custom e)
			{
				if ( ae_data != null && e.event_name == "turn_jongryo" )
				{
					if ( ae_data.CanEarlyAttackEnd() )
					{
						Start_AttackEnd();
					}
				}
				
				if ( e.event_name == "PVP_SpawnGuardians" )
				{
					FieldControl.instance.OnEvent_PVP_SpawnGuardians(this);
				}
				
				if ( e.event_name == "PVP_SpawnUI" )
				{
					// A negative x scale, a mirrored character, selects the opponent's
					// presentation panel instead of the player's.
					if ( this.transform.localScale.x < 0f )
					{
						UI_PvP_Present_OpponentPC.instance.Show();
					}
					else
					{
						UI_PvP_Present.instance.Show();
					}
				}
			}
			
			/// <summary>
			/// Loads the JSON once, then parses each requested name in order, awaiting each Parse
			/// coroutine on AppControl. If the text asset fails to load, it stops and leaves
			/// attack_expressions unchanged.
			/// </summary>
			public override IEnumerator LoadSkillDatas(string[] skill_res_list)
			{
				AssetLoadResult ar = new AssetLoadResult();
				yield return AssetManager.LoadCharData("wizard_skill_data", 3, typeof(TextAsset), ar);
				
				if ( ar.obj_result == null )
				{
					Debug.LogError("can't load wizard_skill_data.txt");
					yield break;
				}
				
				TextAsset ta = (TextAsset)ar.obj_result;
				JsonDic e_list = (JsonDic)Json.Deserialize(ta.text);
				List<AttackExpression> ae_list = new List<AttackExpression>();
				
				foreach ( string i in skill_res_list )
				{
					JsonDic e_data = e_list.GetDic(i);
					AttackExpression ae = new AttackExpression();
					
					yield return AppControl.instance.StartCoroutine(ae.Parse(e_data));
					
					// add animation
					ar.obj_result = null;
					yield return AssetManager.LoadCharAnimationData(ae.ani_name, 3, ar);
					
					// A missing clip is skipped, but the expression is still added.
					if ( ar.obj_result != null )
					{
						// Registered under ani_name, which Start_ routines play and
						// FindAttackExpression matches.
						this.animation.AddClip((AnimationClip)ar.obj_result, ae.ani_name);
					}
					
					ae_list.Add(ae);
				}
				
				attack_expressions = ae_list.ToArray();
			}
			
			/// <summary>
			/// Returns {keep, hit} when either is non-empty, so keep "" and hit "x" give {"", "x"};
			/// otherwise, and before any attack, returns null.
			/// </summary>
			public override string[] GetCurAttackExpressReplaceEff()
			{
				if ( ae_data != null )
				{
					if ( (ae_data.eff_replace_keep != null && ae_data.eff_replace_keep.Length > 0) ||
						(ae_data.eff_replace_hit != null && ae_data.eff_replace_hit.Length > 0) )
					{
						return new string[2]{ae_data.eff_replace_keep, ae_data.eff_replace_hit};
					}
				}
				
				return null;
			}
		}
	}
}
