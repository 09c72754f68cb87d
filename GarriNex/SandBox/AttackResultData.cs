/*
 * Holds the outcome of one attack as plain public state. This includes hit flags such as miss,
 * critical and stun, damage and shield amounts, HP and shield gains, and cool time penalties. It
 * also holds status effects and the skill, condition and attribute ids that took part. Collections
 * and reports are created with the object, so callers can add to them without null checks. The
 * damage and ignore properties wrap private fields with no checks.
 */
using UnityEngine;
using TelteLor.MiniJSON;
using System.Collections.Generic;
using GarriNex.SNS;
using TelteLor.UI;

namespace GarriNex.SandBox
{
	public class AttackResultData
	{
		public bool Invincible;
		public bool Missed;
		public bool Critical;
		public bool Stunned;
		public bool DoubleTurn;
		public bool CoolTimeReset;
		public bool Immunity;
		public long CounterAttackedDamage;
		public long HpGain;
		public long ExtraHpGain;
		public long GuardianShieldGain;
		public long ExtraShieldGain;
		public long GuardianAttackGain;
		public long CoolTimePenalty;
		public int CoolTimePenaltyConditionTurn;
		public long LeaderCoolTimePenalty;
		public int CureStatusEffect;
		public int RandEvade;
		public int RandCritical;
		public bool IgnoreDodge;
		public bool IsSeriesOverridden;
		public bool IsDeduceDamage;
		public BattleObject target_obj;
		
		public AttackerReport attacker_report = new AttackerReport();
		public VictimReport victim_report = new VictimReport();

		/// <summary>
		/// Starts at SkillAddSeries.COUNT until a value is assigned; whether an override applies is
		/// tracked separately in IsSeriesOverridden.
		/// </summary>
		public int OverriddenSeries = (int)SkillAddSeries.COUNT;
		public List<StatusEffectResult> StatusEffect = new List<StatusEffectResult>();
		
		public HashSet<int> AppliedSkillId = new HashSet<int>();
		public HashSet<int> AppliedConditionType = new HashSet<int>();
		public HashSet<int> AppliedAttrType = new HashSet<int>();
		public List<SkillData> AppliedSkillData = new List<SkillData>();

		public AttackResultDebug debug = new AttackResultDebug();
		
		bool _ignore_shield = false;
		bool _ignore_hp = false;
		
		long _damage = 0;
		long _guardian_shield_damage = 0;
		long _original_damage = 0;
		long _original_shield_damage = 0;
		long _additional_damage = 0;
		

		public long Damage
		{
			get{return _damage;}
			set{_damage = value;}
		}
		
		public long GuardianShieldDamage
		{
			get{return _guardian_shield_damage;}
			set{_guardian_shield_damage = value;}			
		}

		public long OriginalDamage
		{
			get{return _original_damage;}
			set{_original_damage = value;}			
		}

		public long OriginalShieldDamage
		{
			get{return _original_shield_damage;}
			set{_original_shield_damage = value;}			
		}
		
		public long AdditionalDamage
		{
			get{return _additional_damage;}
			set{_additional_damage = value;}			
		}
		
		public bool IgnoreShield
		{
			get{return _ignore_shield;}
			set{_ignore_shield = value;}
		}
		
		public bool IgnoreHp
		{
			get{return _ignore_hp;}
			set{_ignore_hp = value;}
		}

		/// <summary>
		/// Emptiness depends only on applied attribute types, so a result with Damage 500 but no
		/// attribute types still counts as empty.
		/// </summary>
		public bool IsEmpty()
		{
			return AppliedAttrType.Count == 0;
		}
	}

	/// <summary>
	/// Pairs two AttackResultData references and has no logic of its own.
	/// </summary>
	public class AttackResultSub
	{
		public AttackResultData a;
		public AttackResultData v;
	}
}
