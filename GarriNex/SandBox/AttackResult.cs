/*
 * Gathers the keyed pieces of one attack's outcome, each with an optional attack part a and evade
 * part v, into summary data. Callers fill attack_results with Add. PostProcess then collects
 * attribute types, non-passive skill sequences, the battle turn and distinct targets.
 * CalcResultValue totals the damage, shield and healing amounts and the random evade and critical
 * counts. Both only read stored entries, so entries added afterwards are missed until they run
 * again.
 */
using System.Collections.Generic;
using GarriNex.Field;

using GarriNex.Effect;
using static GarriNex.Effect.Effect_Branch;

namespace GarriNex.SandBox
{
	public class AttackResult
	{
		public BattleObject attacker = null;	//Attacker
		public BattleObject[]	applied_targets = null;	//Applied targets
		/// <summary>
		/// Each key holds one entry; see Add.
		/// </summary>
		public Dictionary<string, AttackResultSub> attack_results = new Dictionary<string, AttackResultSub>();

		// Related values---------------------------------------------
		public long	ResultValue = 0;			//Sum of all of damages & healings
		public int TotalRandEvade = 0;
		public int TotalRandCritical = 0;
		// -----------------------------------------------------------
		//Reference value---------------------------------------------
		public	HashSet<int> applied_attr_types = new HashSet<int>();	//List of reference attribute type
		public	HashSet<int> applied_seqs = new HashSet<int>();			//List of reference skill sequence number
		/// <summary>
		/// Only Battle_Turn is written here, and only when PostProcess meets a qualifying skill.
		/// </summary>
		public	Dictionary<Branch_RefData, int> branch_ref_data = new Dictionary<Branch_RefData, int>();	//Reference data that is necessary for branch process
		// -----------------------------------------------------------

		public AttackResult()
		{
		}

		public AttackResultSub Get(string index)
		{
			AttackResultSub result = null;
			// A missing key yields null rather than an exception, so callers must check the
			// result.
			if(attack_results.TryGetValue(index, out result) == false)
				return null;
			return result;
		}

		public void Add(string index, AttackResultSub ars)
		{
			// Dictionary.Add throws ArgumentException when index already exists, so each index can
			// be added once.
			attack_results.Add(index, ars);
		}

		#region Compute the post execution processin action
		public void PostProcess()
		{
			// This local list hides the field and replaces it at the end, so targets are rebuilt
			// on each call. applied_attr_types and applied_seqs are never cleared, so they keep
			// growing across calls.
			List<BattleObject> applied_targets = new List<BattleObject>();

			foreach(AttackResultSub ars in attack_results.Values)
			{
				if(ars.a != null)	//attack_result
				{
					applied_attr_types.UnionWith(ars.a.AppliedAttrType);		//Add applied attribute type information
					
					foreach(SkillData skill_data in ars.a.AppliedSkillData)
					{
						// In the attack part a skill counts only if its attribute type was
						// applied; the evade part below has no such filter.
						if(ars.a.AppliedAttrType.Contains(skill_data.attr.attr_type))
						{
							if(skill_data.sa.IsPassive() == false && applied_seqs.Contains(skill_data.sequence) == false)
								applied_seqs.Add(skill_data.sequence);

							// Overwrites rather than adds, so the key keeps the turn count read at
							// the last qualifying skill.
							branch_ref_data[Branch_RefData.Battle_Turn] = FieldControl.instance.GetBattleTurnCount();
						}
					}
					
					//Add target if it is not registered in it
					if(ars.a.IsEmpty() == false && applied_targets.Contains(ars.a.target_obj) == false)
						applied_targets.Add(ars.a.target_obj);
				}
				
				if(ars.v != null)	//evade_result
				{
					applied_attr_types.UnionWith(ars.v.AppliedAttrType);		//Add applied attribute type information
					
					foreach(SkillData skill_data in ars.v.AppliedSkillData)
					{
						if(skill_data.sa.IsPassive() == false && applied_seqs.Contains(skill_data.sequence) == false)
							applied_seqs.Add(skill_data.sequence);

						branch_ref_data[Branch_RefData.Battle_Turn] = FieldControl.instance.GetBattleTurnCount();
					}
					
					//Add target if it is not registered in it
					if(ars.v.IsEmpty() == false && applied_targets.Contains(ars.v.target_obj) == false)
						applied_targets.Add(ars.v.target_obj);
				}
			}
			
			this.applied_targets = applied_targets.ToArray();
		}
		#endregion

		#region Compute each value of forecasting result
		public void CalcResultValue()
		{
			// Zeroing first lets repeat calls avoid double counting. Example: a.Damage 100,
			// a.HpGain 30 and v.Damage 20, with all else 0, gives ResultValue 150.
			ResultValue = 0;
			TotalRandEvade = 0;
			TotalRandCritical = 0;
			
			foreach(AttackResultSub ars in attack_results.Values)
			{
				if(ars.a != null)	//attack_result
				{
					ResultValue += ars.a.Damage;
					ResultValue += ars.a.GuardianShieldDamage;
					ResultValue += ars.a.HpGain;
					ResultValue += ars.a.GuardianShieldGain;
					
					TotalRandEvade += ars.a.RandEvade;
					TotalRandCritical += ars.a.RandCritical;
				}
				
				if(ars.v != null)	//evade_result
				{
					ResultValue += ars.v.Damage;
					ResultValue += ars.v.GuardianShieldDamage;
					ResultValue += ars.v.HpGain;
					ResultValue += ars.v.GuardianShieldGain;
					
					TotalRandEvade += ars.v.RandEvade;
					TotalRandCritical += ars.v.RandCritical;
				}
			}
		}
		#endregion
	}
}
