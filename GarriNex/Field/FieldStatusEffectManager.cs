/*
 * Keeps the status-effect visuals attached to a field character in step with a list of
 * StatusEffectResult entries, each keyed as "type:attacker_ref_id". RefreshStatusEffects compares
 * that key set with the visuals already spawned in effect_dic. Visuals whose key has gone are
 * despawned, and FireDamageEffect plays the buff's extra one-shot for each of them. New keys get a
 * visual chosen by FindBuffEffect, and then every live visual receives a remaining-turn count
 * through its Effect_Branch. Overrides registered with AddCustomEffect win over the static
 * buff_effects table in both lookups, and the monster and PC subclasses start a refresh from
 * Update whenever their watched revision changes.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using GarriNex.SandBox ;
using TelteLor.Scene ;
namespace GarriNex.Field {
	public class FieldStatusEffectManager : MonoBehaviour {
		/// <summary>
		/// Passed with transform to every FieldStatusEffect.Spawn call; the base class never
		/// assigns it, so each subclass sets it in Start.
		/// </summary>
		protected Transform status_head_dummy;
		/// <summary>
		/// Spawned visuals under the "type:attacker_ref_id" key; only RefreshStatusEffects adds or
		/// removes entries, and OnDestroy returns all of them to the pool.
		/// </summary>
		protected Dictionary< string, FieldStatusEffect > effect_dic = new Dictionary<string, FieldStatusEffect>();
		/// <summary>
		/// Per-attacker overrides under the same key format; cleared in Start and in OnDestroy.
		/// </summary>
		protected Dictionary< string, BuffEffect > dic_custom_effects = new Dictionary<string, BuffEffect>();
		
		public class BuffEffect
		{
			public int attacker_ref_id;
			public int type;
			public string path;
			public string extra_path;

			public BuffEffect( int t, string p, int attacker, string ep )
			{
				attacker_ref_id = attacker;
				extra_path = ep;
				type = t;
				path = p;
			}
		}

		/// <summary>
		/// Fallback table searched by type alone, where the first matching entry wins. path is the
		/// lasting visual and extra_path the one-shot played on removal; an empty string means no
		/// visual of that kind.
		/// </summary>
		public static BuffEffect[] buff_effects = 
		{
		new BuffEffect(119, "status_sturn", 0, ""), 
		new BuffEffect(123, "status_timebomb01_keep", 0, "status_timebomb01_hit"),
		new BuffEffect(124, "status_timebomb01_keep", 0, "status_timebomb01_hit"),
		};
		public virtual void Start()
		{
			dic_custom_effects.Clear();
		}

		public virtual void Update()
		{}

		public void OnDestroy()
		{
			foreach( var effect_inst in effect_dic.Values )
			{
				Pool.Despawn(effect_inst.transform);
			}

			dic_custom_effects.Clear();
			effect_dic.Clear();
		}
		
		/// <summary>
		/// The Remove before Add makes a later duplicate replace an earlier one instead of
		/// throwing; two entries of type 119 from attacker 5 leave only the second under "119:5".
		/// </summary>
		public virtual Dictionary< string, StatusEffectResult > MakeEffectDic( List<StatusEffectResult> effects )
		{
			Dictionary< string, StatusEffectResult > new_dic = new Dictionary<string, StatusEffectResult>();
			
			foreach( var e in effects )
			{
				string t_key = string.Format("{0}:{1}", e.type, e.attacker_ref_id);
				new_dic.Remove(t_key);
				new_dic.Add( t_key, e );
			}

			return new_dic;
		}

		public virtual void FireDamageEffect( int attacker_ref_id, int buff_type )
		{
			StartCoroutine( _FireDamageEffect(attacker_ref_id, buff_type));
		}
		
		/// <summary>
		/// Uses an override only if its extra_path is non-empty; otherwise the table is scanned,
		/// and an empty extra_path on a matching type ends the coroutine without spawning.
		/// </summary>
		public IEnumerator _FireDamageEffect( int attacker_ref_id, int buff_type )
		{
			BuffEffect buff_effect = null;
			bool custom_eff = false;

			if (dic_custom_effects.TryGetValue(string.Format("{0}:{1}", buff_type, attacker_ref_id), out buff_effect))
				if (buff_effect.type == buff_type && buff_effect.extra_path.Length > 0)
			{
					var ar = new AssetLoadResult();
					yield return StartCoroutine(FieldStatusEffect.Spawn("effect/status/" + buff_effect.extra_path, transform, status_head_dummy, ar));
					custom_eff = true;
			}

			if (!custom_eff)
			{
				foreach( var b in buff_effects )
				{
					if( b.type == buff_type )
					{
						if( b.extra_path.Length <= 0 )
							yield break;
				
						var ar = new AssetLoadResult();
						yield return StartCoroutine(FieldStatusEffect.Spawn("effect/status/" + b.extra_path, transform, status_head_dummy, ar));
					}
				}
			}
		}

		/// <summary>
		/// Only the first registration for a type and attacker is kept; later calls for the same
		/// key are ignored, and a call with both paths empty adds nothing.
		/// </summary>
		public virtual void AddCustomEffect( int attacker_ref_id, int buff_type, string effect_path, string extra_path)
		{
			var name_key = string.Format("{0}:{1}", buff_type, attacker_ref_id);

			if (!dic_custom_effects.ContainsKey(name_key))
			{
				if (effect_path.Length > 0 || extra_path.Length > 0)
				{
					var be = new BuffEffect(buff_type, effect_path, attacker_ref_id, extra_path);

					be.attacker_ref_id = attacker_ref_id;
					be.extra_path = extra_path;
					dic_custom_effects.Add(name_key, be);
				}
			}
		}
		
		/// <summary>
		/// Returns an override with a non-empty path, else the first table entry of the same type;
		/// it returns null when that entry's path is empty or when no type matches.
		/// </summary>
		public virtual BuffEffect FindBuffEffect(StatusEffectResult ser )
		{
			BuffEffect be = null;
			if (dic_custom_effects.TryGetValue(string.Format("{0}:{1}", ser.type, ser.attacker_ref_id), out be))
			{
				if (be.type == ser.type && be.path.Length > 0)
				{
					return be;
				}
			}

			foreach( var b in buff_effects )
			{
				if( b.type == ser.type )
				{
					if( b.path.Length <= 0 )
						return null ;
					
					return b ;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Runs as a coroutine, so one pass can span several frames: all removals happen before the
		/// first yield, and additions are spawned one at a time.
		/// </summary>
		public IEnumerator RefreshStatusEffects(List<StatusEffectResult> effects)
		{
			var new_dic = MakeEffectDic(effects);
			var add_list = new List<StatusEffectResult>();
			var remove_list = new List<string>();
			// Keys present in both sets keep their existing visual untouched.
			foreach( KeyValuePair<string, FieldStatusEffect> kv in effect_dic )
			{
				if( !new_dic.ContainsKey(kv.Key) )
				{
					remove_list.Add(kv.Key);
				}
			}

			foreach( KeyValuePair<string, StatusEffectResult> kv in new_dic )
			{
				if( !effect_dic.ContainsKey(kv.Key) )
				{
					add_list.Add(kv.Value);
				}
			}
			
			foreach( var str_key in remove_list )
			{
				var se = effect_dic[str_key];
				// A null entry is skipped and stays in effect_dic.
				if( se != null )
				{
					Pool.Despawn(se.transform);

					// The key is split back into its parts, so "123:7" fires the removal one-shot
					// for buff type 123 and attacker 7.
					string[] status_info = str_key.Split(':');
					byte buff_type = (byte)Convert.ToInt32(status_info[0]);
					int attacker_ref_id = Convert.ToInt32(status_info[1]);
					FireDamageEffect(attacker_ref_id, buff_type);
					
					effect_dic.Remove(str_key);
				}
			}

			// append
			foreach( var ser in add_list )
			{
				var b = FindBuffEffect( ser );
				if( b != null )
				{
					var ar = new AssetLoadResult();
					// Spawning yields, so effect_dic can change meanwhile. If another refresh
					// added the same key first, its visual is kept and this one is despawned.
					yield return StartCoroutine(FieldStatusEffect.Spawn("effect/status/" + b.path, transform, status_head_dummy, ar));
					// A failed load leaves the key absent, so a later refresh sees it as new
					// again.
					if( ar.obj_result == null ) continue ;

					var new_se = (FieldStatusEffect)ar.obj_result ;

					var eb = new_se.gameObject.GetComponent<GarriNex.Effect.Effect_Branch>();
					if (eb != null)
					{
						Dictionary<GarriNex.Effect.Effect_Branch.Branch_RefData, int> dic_ref = new Dictionary<GarriNex.Effect.Effect_Branch.Branch_RefData, int>();
						// persistence is halved and rounded up: 5 gives 3, 4 gives 2, and 0 gives
						// 0.
						var remain_count = (int)Math.Ceiling(ser.persistence / 2f);
						dic_ref[GarriNex.Effect.Effect_Branch.Branch_RefData.Skill_End_Turn] = remain_count;
						Debug.LogWarning("Skill End Turn : " + remain_count.ToString());

						var branch_info = new HashSet<int>();
						eb.ApplyBranch(branch_info, dic_ref);
					}

					Debug.LogWarning("Skill End Turn : " + ser.applied_turn_seq.ToString());				
					var str_key = string.Format("{0}:{1}", ser.type, ser.attacker_ref_id) ;
					if( effect_dic.ContainsKey(str_key) )
						Pool.Despawn(new_se.transform);
					else
						effect_dic.Add( str_key, new_se );
				}
			}

			// Every shown entry, kept or new, gets its count pushed again; for a key listed twice,
			// the last entry in the list is applied last.
			foreach( var ser in effects )
			{
				var str_key = string.Format("{0}:{1}", ser.type, ser.attacker_ref_id);
				FieldStatusEffect fse;
				if (effect_dic.TryGetValue(str_key, out fse))
				{
					var eb = fse.gameObject.GetComponent<GarriNex.Effect.Effect_Branch>();
					if (eb != null)
					{
						Dictionary<GarriNex.Effect.Effect_Branch.Branch_RefData, int> dic_ref = new Dictionary<GarriNex.Effect.Effect_Branch.Branch_RefData, int>();
						var remain_count = (int)Math.Ceiling(ser.persistence / 2f);
						dic_ref[GarriNex.Effect.Effect_Branch.Branch_RefData.Skill_End_Turn] = remain_count;
						Debug.LogWarning("Skill End Turn : " + remain_count.ToString());

						var branch_info = new HashSet<int>();
						eb.ApplyBranch(branch_info, dic_ref);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Follows the BattleMonsterInfo of the FieldMonster on the same object.
	/// </summary>
	public class FieldStatusEffectManager_Monster : FieldStatusEffectManager {

		private BattleMonsterInfo monster_info ;
		private int revision_id;

		public override void Start()
		{
			base.Start();

			var fieldmon = GetComponent<FieldMonster>();
			status_head_dummy = fieldmon.status_head_dummy ;
			monster_info = fieldmon.GetBattleMonsterInfo();
			if( monster_info == null ) return ;
			// revision_id starts equal to the current revision, so effects already present at
			// Start stay hidden until the revision next changes.
			revision_id = monster_info.revision;
		}
		public override void Update()
		{
			base.Update();
			if( monster_info == null ) return ;
			if( revision_id != monster_info.revision )
			{
				revision_id = monster_info.revision;

				// Each change starts a new coroutine without stopping the previous one, so
				// refreshes can overlap; the ContainsKey check after spawning keeps a key from
				// being added twice.
				StartCoroutine( RefreshStatusEffects(monster_info.StatusEffects.GetRawList()) );
			}
		}
	}

	public class FieldStatusEffectManager_PC : FieldStatusEffectManager {
		
		private PlayerCharacter pc_data ;
		private PcBattleContext battle_context ;
		private int revision_id;
		
		public override void Start()
		{
			base.Start();

			var fieldpc = GetComponent<FieldPC>();
			status_head_dummy = fieldpc.status_head_dummy ;
			// Without char_data, pc_data stays null and Update does nothing.
			if( fieldpc.char_data == null ) return ;
			pc_data = fieldpc.char_data ;
			// -1 makes the first Update refresh, unless the revision itself is -1.
			revision_id = -1;
		}

		public override void Update()
		{
			base.Update();
			if( pc_data == null ) return ;

			if( revision_id != pc_data.StatusEffects.revision )
			{
				revision_id = pc_data.StatusEffects.revision;
				
				StartCoroutine( RefreshStatusEffects(pc_data.StatusEffects.GetRawList()) );
			}
		}
	}
}
