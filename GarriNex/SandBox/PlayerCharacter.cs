/*
 * Holds one player character's stats, sub-systems and battle state, and applies server responses
 * to them. Server data enters through Parse and the many On... handlers, which write the scalar
 * fields through setters and move GameItem objects between the inventory, equipment slots, shops,
 * combination, decomposition and craft holders. Setting Level looks up the level reference rows
 * that the stat getters, experience ratios and energy/RP maxima read, so Class and Level must be
 * set before those are used. Before a fight, InitBattle gathers the selected guardians, totals
 * their shields, applies passive bonuses, fills HP and shield, and builds the series entries. Most
 * setters bump revision, which also decides when GetItemOptionSkills rebuilds its cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GarriNex.Field;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class PlayerCharacter : BattleObject
	{
		///////////////////////////////////////////////////////////////////////////////////
		// Basic information
		//

		sec_string   _account_id                         = null;
		/// <summary>
		/// Like _account_id, only Parse writes this; the AccountType setter is empty.
		/// </summary>
		sec_string   _account_type                       = null;
		sec_int      _user_uid                           = 0;
		/// <summary>
		/// Starts at -1. GetLeaderGuardian compares it with the current user's PC uid to choose
		/// where the leader guardian is looked up.
		/// </summary>
		sec_int      _pc_uid                             = -1;
		sec_string   _name                               = "-";
		sec_byte     _class_type                         = 0;
		/// <summary>
		/// Starts at -1, so the first Level assignment of any real level differs from it and runs
		/// the reference lookup.
		/// </summary>
		sec_short    _level                              = -1;
		sec_long     _exp                                = -1;
		sec_int      _passive_skill_point                = -1;
		sec_int      _energy                             = -1;
		sec_DateTime _last_energy_charged_time           = DateTime.UtcNow;
		sec_int      _rp                                 = -1;
		sec_DateTime _last_rp_charged_time               = DateTime.UtcNow;
		sec_short    _inventory_size                     = -1;
		sec_bool     _can_send_energy                    = false;
		sec_bool     _can_send_kakao_message             = false;
		sec_int      _last_map_ref_id_normal             = 0;	// normal
		sec_int      _last_map_ref_id_train              = 0;	// train

		/// <summary>
		/// Set to true by OnLoadEquipSlot and OnLoadPcSkillActiveReq, respectively. Clear does not
		/// reset either flag.
		/// </summary>
		bool loaded_equip = false;
		bool loaded_skill = false;

		/// <summary>
		/// Filled by the Level setter from the "ref_pc_level" table, keyed as "class:level". Both
		/// are null until Level is first set. A null next-level row marks max level for
		/// GetNextLevelExp and GetRemainExpToNextLevel.
		/// </summary>
		RefPcLevel.RefPcLevel_Record _ref_pc_level_data      = null;
		RefPcLevel.RefPcLevel_Record _ref_pc_next_level_data = null;
		public bool IsLoadedEquipInfo() { return loaded_equip; }
		public bool IsLoadedSkillInfo() { return loaded_skill; }

		/// <summary>
		/// Only stored and returned here, through SetRefHero and GetRefHero.
		/// </summary>
		RefHeroes.RefHeroes_Record _ref_hero = null;

		///////////////////////////////////////////////////////////////////////////////////
		// Sub info.
		//

		PcInventory            _pc_inventory            = new PcInventory();
		/// <summary>
		/// Each sub-object holds one part of the character's server data and is filled by the
		/// matching On... handler below. They are created once and reused; Clear empties some of
		/// them.
		/// </summary>
		PcEquipSlot            _pc_equipslot            = new PcEquipSlot();
		PcPrivateShop          _pc_private_shop         = new PcPrivateShop();
		PcPrivateShopBuyback   _pc_private_shop_buyback = new PcPrivateShopBuyback();
		PcSkillTrainingDummy   _pc_skill_training_dummy = new PcSkillTrainingDummy();
		PcSkillActive          _pc_skill_active         = new PcSkillActive();
		PcSkillPassive         _pc_skill_passive        = new PcSkillPassive();
		PcCraft                _pc_craft                = new PcCraft();
		PcCombination          _pc_combination          = new PcCombination();
		PcReforging            _pc_reforging            = new PcReforging();
		PcDecomposition        _pc_decomposition        = new PcDecomposition();
		PcSkillSelected        _pc_skill_selected       = new PcSkillSelected();
		PcGoblinShop           _pc_goblin_shop          = new PcGoblinShop();

		/// <summary>
		/// Gives the equipment slots and active skills a back-reference to this character, which
		/// they need as their owner.
		/// </summary>
		public PlayerCharacter()
		{
			_pc_equipslot.owner      = this;
			_pc_skill_active.owner   = this;
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Battle related variables
		//
		public List<long>          guardian_uid_in_battle = new List<long>();
		/// <summary>
		/// Built by InitGuardians. guardian_uid_in_battle keeps one entry per slot, with 0 for an
		/// empty slot. guardian_in_battle holds only non-null guardians, so the two lists can
		/// differ in length and index.
		/// </summary>
		public List<Guardian>      guardian_in_battle     = new List<Guardian>();
		/// <summary>
		/// Shield pool built from the guardians in battle. The property setters clamp both values
		/// at 0.
		/// </summary>
		sec_int                    _guardian_shield       = 0;
		sec_int                    _guardian_shield_max   = 0;

		public override string ObjType
		{
			// This tag is passed as friend.ObjType to BattleManager.IdentifyFriendPassive when
			// passive targets are chosen.
			get { return "p"; }
		}

		public override int BaseHp
		{
			get
			{
				// Level base HP plus the equipment HP sum. It throws if Level has not been set,
				// because GetLevelData is still null.
				return GetLevelData().hp + (int)GetEquips().GetSum_Hp();
			}
		}

		public override int HpSeries
		{
			get
			{
				// Falls back to series 5 when there is no leader guardian. InitSeries uses this
				// value for the character's own HP entry.
				Guardian guardian = GetLeaderGuardian();
				if(null != guardian)
					return guardian.HpSeries;
				return 5;
			}
		}

		public override int ShieldSeries
		{
			// Read from battle_series_manager, which InitSeries rebuilds from the guardian shields
			// and the character HP.
			get { return battle_series_manager.Series; }
		}

		public override int ClassType
		{
			// Always reports 0, whatever the stored Class value; GetRefID returns Class instead.
			get { return 0; }
		}

		public override double CriticalRate
		{
			// Each of these combat rates adds the level table value and the equipment sum.
			get { return GetLevelData().critical_rate + GetEquips().GetSum_CriticalRate(); }
		}

		public override double CriticalDamageRate
		{
			get { return GetLevelData().critical_damage_rate + GetEquips().GetSum_CriticalDamageRate(); }
		}

		public override double DodgeRate
		{
			get { return GetLevelData().dodge_rate + GetEquips().GetSum_DodgeRate(); }
		}

		public int GuardianShield
		{
			set
			{
				_guardian_shield = Math.Max(0, value);
				++revision;
			}
			// The read is capped at the maximum. For example, a stored 150 with a max of 100 reads
			// as 100.
			get { return Math.Min(_guardian_shield, GuardianShieldMax); }
		}

		public int GuardianShieldMax
		{
			set
			{
				_guardian_shield_max = Math.Max(0, value);
				++revision;
			}
			get { return _guardian_shield_max; }
		} 

		public long EquipGuardianAttack
		{
			get
			{
				// Only the equipment part; no level or guardian term is added here.
				return GetEquips().GetSum_GuardianAttack();
			}
		}

		public bool CanSendEnergy
		{
			get { return _can_send_energy; }
			set
			{
				_can_send_energy = value;
				++revision;
			}
		}

		public bool CanSendKakaoMessage
		{
			get { return _can_send_kakao_message; }
			set
			{
				_can_send_kakao_message = value;
				++revision;
			}
		}

		public int LastMapRefIdNormal
		{
			get { return _last_map_ref_id_normal; }
			set
			{
				_last_map_ref_id_normal = value;
				++revision;
			}
		}

		public int LastMapRefIdTrain
		{
			get { return _last_map_ref_id_train; }
			set
			{
				_last_map_ref_id_train = value;
				++revision;
			}
		}

		public float GetShieldRatio ()
		{
			if(0 >= GuardianShieldMax)
				return 0f;
			// Example: a shield of 30 against a max of 120 gives 0.25. A max of 0 or less returns
			// 0 instead of dividing.
			return (float)GuardianShield / (float)GuardianShieldMax;
		}

		public long[] GetGuardians()
		{
			// The copy includes the 0 placeholders for empty guardian slots, so positions match
			// the selection order.
			return guardian_uid_in_battle.ToArray();
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Clear
		public void Clear()
		{
			// Only these eight sub-objects and the battle guardian lists are reset. Scalar fields,
			// the load flags and the other sub-objects keep their values.
			_pc_inventory.Clear();
			_pc_equipslot.Clear();
			_pc_private_shop.Clear();
			_pc_private_shop_buyback.Clear();
			_pc_skill_active.Clear();
			_pc_reforging.Clear();
			_pc_skill_selected.Clear();
			_pc_goblin_shop.Clear();

			guardian_uid_in_battle.Clear();
			guardian_in_battle.Clear();
		}

		public void ClearBattleInfo()
		{
			
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Properties

		public int UserUid
		{
			set
			{
				_user_uid = value;
				++revision;
			}
			get
			{
				return _user_uid;
			}
		}

		public int PcUid
		{
			set
			{
				_pc_uid = value;
				++revision;
			}
			get
			{
				return _pc_uid;
			}
		}

		public string Name
		{
			set
			{
				_name = value;
				++revision;
			}
			get
			{
				return _name;
			}
		}

		public byte Class
		{
			set
			{
				_class_type = value;
				++revision;
			}
			get
			{
				return _class_type;
			}
		}

		public short Level
		{
			set
			{
				// The revision is bumped even when the level is unchanged; the table lookups only
				// run when the value changes.
				++revision;

				if(_level != value)
				{
					_level = value;

					// The key uses Class, so Class must be set first, as Parse does. If the
					// current-level row is missing, the method logs and returns before the
					// next-level row is read.
					RefPcLevel RefPcLevel = RefData.GetInstance().GetRefTableData("ref_pc_level") as RefPcLevel;
					if(false == RefPcLevel._table_data.TryGetValue(Class + ":" + Level , out _ref_pc_level_data))
					{
						Debug.LogError("reference data (RefPcLevel) is invalid! : key - " + Class + ":" + Level);
						return;
					}

					// At max level there is no row for level+1. That leaves the next-level data
					// without a row, and later code treats that as max level.
					if(false == RefPcLevel._table_data.TryGetValue(Class + ":" + (Level + 1) , out _ref_pc_next_level_data))
					{
						Debug.LogError("reference data (RefPcLevel) is invalid! : key - " + Class + ":" + (Level + 1));
						return;
					}
				}
			}
			get
			{
				return _level;
			}
		}

		public long Exp
		{
			set
			{
				_exp = value;
				++revision;
			}
			get
			{
				return _exp;
			}
		}

		public int PassiveSkillPoint
		{
			set
			{
				_passive_skill_point = value;
				++revision;
			}
			get
			{
				return _passive_skill_point;
			}
		}

		public int Energy
		{
			set
			{
				_energy = value;
				++revision;
			}
			get
			{
				return _energy;
			}
		}

		public DateTime LastEnergyChargedTime
		{
			set
			{
				_last_energy_charged_time = value;
				++revision;
			}
			get
			{
				return _last_energy_charged_time;
			}
		}

		public int Rp
		{
			set
			{
				_rp = value;
				++revision;
			}
			get
			{
				return _rp;
			}
		}

		public DateTime LastRpChargedTime
		{
			set
			{
				_last_rp_charged_time = value;
				++revision;
			}
			get
			{
				return _last_rp_charged_time;
			}
		}

		public short InventorySize
		{
			set
			{
				this._inventory_size = value;
				++revision;
			}
			get
			{
				return _inventory_size;
			}
		}

		public string AccountId
		{
			// The setter is empty on purpose, so assignments are ignored; only Parse writes this
			// field.
			set
			{ }
			get
			{
				return _account_id;
			}
		}

		public string AccountType
		{
			set
			{ }
			get
			{
				return _account_type;
			}
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Binding for battle object
		//
		GarriNex.Field.FieldPC _field_pc = null;

		public override Vector3 GetHitPosition()
		{
			return _field_pc.GetHitPosition();
		}

		public override Vector3 GetPosition()
		{
			return _field_pc.transform.position;
		}
		
		public override Transform GetTransform()
		{
			return _field_pc.transform;
		}

		public override Transform GetHitDummy()
		{
			return _field_pc.GetHitDummy();
		}

		public override float GetHitAniLength()
		{
			return _field_pc.GetHitAniLength();
		}

		public void SetFieldPc(GarriNex.Field.FieldPC field_pc)
		{
			_field_pc = field_pc;
			// Also sets _obj_tr, so code on the base class that reads the transform sees the same
			// scene object.
			_obj_tr = _field_pc.transform;
		}

		public override void UnlinkFieldObject()
		{
			_field_pc = null;
		}

		/// <summary>
		/// The base-class shield API is mapped onto the guardian shield pool, so the clamping of
		/// GuardianShield and GuardianShieldMax applies here too.
		/// </summary>
		public override int Shield
		{
			set
			{
				GuardianShield = value;
			}
			get
			{
				return GuardianShield;
			}
		}

		public override int ShieldMax
		{
			set
			{
				GuardianShieldMax = value;
			}
			get
			{
				return GuardianShieldMax;
			}
		}

		public override void OffsetShield(int shield_to_offset)
		{
			// Goes through the clamping setter. For example, a shield of 50 offset by -80 becomes
			// 0, not -30.
			GuardianShield += shield_to_offset;
		}

		public override void OffsetShieldMax(int shield_max_to_offset)
		{
			GuardianShieldMax += shield_max_to_offset;
		}

		public override int GetRefID()
		{
			// The character's class number is used as its reference id.
			return Class;
		}

		public override FieldStatusEffectManager GetEffectMgr()
		{
			return _field_pc.GetComponent<FieldStatusEffectManager>();
		}

		public string[] GetCurAttackExpressReplaceEff()
		{
			return _field_pc.GetCurAttackExpressReplaceEff();
		}

		///////////////////////////////////////////////////////////////////////////////////
		// BattleInfo
		//
		public override void InitBattle()
		{
			// Equipment sums are invalidated first, so the stat getters that InitBattleParam reads
			// recompute them from the current gear.
			GetEquips().Invalidate();

			base.InitBattle();
			// Guardians come from the current skill selection and are looked up in the user's own
			// guardian slots.
			InitBattleParam(GetGuardians_From_SkillSelected());

			++revision;
		}

		public Guardian[] GetGuardians_From_SkillSelected()
		{
			// init skills from skill_selected
			long[] leader_guardian_and_skill_guardians = GetSkillSelected().GetGuardians().ToArray();
			Guardian[] ret = new Guardian[leader_guardian_and_skill_guardians.Length];
			for(int idx = 0; idx < leader_guardian_and_skill_guardians.Length; ++idx)
				ret[idx] = UserGuardianSlot.instance.FindByUid(leader_guardian_and_skill_guardians[idx]);
			return ret;
		}

		/// <summary>
		/// Takes an explicit guardian array instead of reading the selection, for callers that
		/// supply their own lineup.
		/// </summary>
		public virtual void InitBattleWithoutBuildSeries(Guardian[] gs)
		{
			GetEquips().Invalidate();

			base.InitBattle();
			InitBattleParam(gs);

			++revision;
		}
		
		public void InitBattleWithGuardians(Guardian[] gs)
		{
			InitBattleWithoutBuildSeries(gs);

			// InitBattleParam built the series already; InitSeries builds it again from a clear
			// list, so the Hp entry keyed 0 is there once.
			InitSeries();
		}

		public void InitBattleParam(Guardian[] gs)
		{
			// All battle accumulators are reset first, because InitGuardians and ApplyPassiveSkill
			// only add to them; running init twice without this would double the shields and
			// bonuses.
			GuardianShield = 0;
			GuardianShieldMax = 0;

			HpTemporal = 0;
			ShieldTemporal = 0;

			passive_skills.Clear();

			InitGuardians(gs);
			InitSelectedSkills();
			InitPassiveSkills();

			// GetMaxHp is BaseHp + HpTemporal, so this must run after InitPassiveSkills
			// or the passive HP bonus is lost.
			Hp = GetMaxHp();
			// The shield pool starts full. It is set after passives because ApplyPassiveSkill can
			// raise GuardianShieldMax.
			GuardianShield = GuardianShieldMax;

			InitSeries();
			
			++revision;
		}

		public string[] GetSkillResList()
		{
			List<string> res = new List<string>();
			
			// init skills from skill_selected
			int[] skills = null;
			// Collects resource names for the selected skills that the character owns. Ids with no
			// learned skill are skipped without a log.
			skills = GetSkillSelected().GetSkills().ToArray();	

			for(int ii = 0; ii < skills.Length; ++ii)
			{
				SkillActive skill = GetSkillActive().FindSkill(skills[ii]);
				if(skill != null)
					res.Add (skill.GetResObj());
			}

			//add default skill
			int default_skill_ref_id = SkillConst.GetDefaultSkills()[Class - 1];
			SkillActive default_skill = GetSkillActive().FindSkill(default_skill_ref_id);
			if(default_skill != null)
				res.Add (default_skill.GetResObj());

			return res.ToArray();
		}

		/// <summary>
		/// Adds selected passive skills to passive_skills and resets the cooldown penalty of every
		/// selected skill that is found. It depends on InitBattleParam having cleared
		/// passive_skills first.
		/// </summary>
		void InitSelectedSkills ()
		{
			PcSkillActive pc_skill_active = GetSkillActive();
			List<int> skills = GetSkillSelected().GetSkills();
			
			//update cooltime penalty
			foreach(int skill_ref_id in skills)
			{
				SkillActive found_skill = pc_skill_active.FindSkill(skill_ref_id);
				
				if(found_skill == null)
					continue;
					
				if(found_skill.IsPassive())
				{
					passive_skills.Add(found_skill);
				}
				found_skill.ResetCoolTimePenalty();
			}
		}

		/// <summary>
		/// Rebuilds both guardian lists, starts each guardian's battle state, adds each guardian's
		/// shield plus the equipment guardian-shield bonus to the pool, and resets the penalties of
		/// the skills in its later slots.
		/// </summary>
		void InitGuardians(Guardian[] gs)
		{
			guardian_uid_in_battle.Clear();
			guardian_in_battle.Clear();
			
			for(int ii = 0; ii < gs.Length; ++ii)
			{
				Guardian g = gs[ii];

				if(null == g)
				{
					guardian_uid_in_battle.Add(0);
					continue;
				}
				
				g.InitBattle();
				
				guardian_uid_in_battle.Add(g.GuardianUid);
				guardian_in_battle.Add(g);

				// series 측정을 위해 편성 보호막을 추가.
				int shield = g.GetGuardianShield() + (int)GetEquips().GetSum_GuardianShield();
				    
				GuardianShield += shield;
				GuardianShieldMax += shield;

				// skill_selected 에서 leader 가 어떤 스킬을 제외시켰는가에 대한 조치 코드
				int start_idx = ii == 0 ? 1 : 2;
				
				for(int jj = start_idx; jj < 4; ++jj)
				{
					SkillActive active_skill = g.GetSkill (jj);
					if(null == active_skill)
						continue;

					if (active_skill.IsPassive())
						passive_skills.Add(active_skill);
					active_skill.ResetCoolTimePenalty ();
				}
			}
		}

		/// <summary>
		/// Runs only when the "renewal_passive_skill" patch is applied. The character and every
		/// guardian in battle can be both a source and a target.
		/// </summary>
		void InitPassiveSkills()
		{
			if(!VersionConfig.IsPatchApplied("renewal_passive_skill"))
				return;

			Guardian leader_guardian = GetLeaderGuardian();
			if(null == leader_guardian)
			{
				Debug.LogError("leader guardian not found.");
				return;
			}

			List<BattleObject> friends = new List<BattleObject>();
			friends.Add (this);
			// The character comes first, then the guardians, so a passive reaches the character as
			// well as the guardians.
			friends.AddRange(guardian_in_battle.ToArray());

			// passive skill을 가진 battle object 에 대해서 아군 패시브 속성을 가졌는지 체크하고 대상이 되는 배틀 오브젝트를 찾아 적용.
			foreach(BattleObject source_obj in friends)
			{
				foreach(SkillActive skill in source_obj.GetSelectedSkills())
				{
					if(false == skill.IsPassive())
						continue;

					// 가디언의 리더 스킬이 있는 경우를 제외한 모든 경우에 대해서, 패시브 효과를 계산한다.
					if(source_obj != leader_guardian && source_obj.GetLeaderSkill() == skill)
						continue;

					foreach(RefSkillActiveSub.RefSkillActiveSub_Record skill_attr in skill.GetSkillAttr())
					{
						// Only these two attribute types are applied before battle;
						// ApplyPassiveSkill handles exactly the same two.
						if(1178 != skill_attr.attr_type && 1180 != skill_attr.attr_type)
							continue;

						foreach(BattleObject friend in friends)
						{
							// The rule for which friends a passive reaches comes from its
							// attr_target_type; the check receives the source and the candidate's
							// id, type, HP series and class.
							if(false == BattleManager.IdentifyFriendPassive(skill_attr.attr_target_type, source_obj.ObjId, friend.ObjId, friend.ObjType, friend.HpSeries, friend.ClassType))
								continue;

							ApplyPassiveSkill(friend, skill_attr, skill.GetLevel());
						}
					}
				}
			}
		}

		void ApplyPassiveSkill(BattleObject battle_object, RefSkillActiveSub.RefSkillActiveSub_Record ref_skill, int skill_level)
		{
			// Copies the reference row into a SkillAttr together with the current skill level.
			SkillAttr skill_attr = new SkillAttr(ref_skill.ref_id, skill_level, ref_skill.attr_type, ref_skill.attr_target_type, ref_skill.attr_rate, ref_skill.attr_persistence, ref_skill.attr_garrinex_type, ref_skill.attr_param1, ref_skill.attr_param2, ref_skill.attr_param3);
			
			switch(skill_attr.attr_type)
			{
				case 1178:
				{
					// The 1178 case adds a percent of the target's ShieldMax. For example, 200 at
					// param 15 adds 30; the cast truncates, so 333 at 15 adds 49. The same amount
					// also raises this character's pool max, whichever friend is the target.
					int shield_add = (int)(battle_object.ShieldMax * (skill_attr.attr_param1 / 100.0));

					battle_object.ShieldTemporal += shield_add;
					GuardianShieldMax += shield_add;
					
					break;
				}
				
				case 1180:
				{
					// The 1180 case adds a percent of BaseHp to HpTemporal. For example, 1000 at
					// param 10 adds 100. GetMaxHp then includes it.
					int hp_add = (int)(battle_object.BaseHp * (skill_attr.attr_param1 / 100.0));
					
					battle_object.HpTemporal += hp_add;
					
					break;
				}
			}
		}

		void InitSeries()
		{			
			// Rebuilt from empty: one entry per guardian, keyed by its uid with its shield series
			// and shield amount, then one entry keyed 0 for the character's current HP.
			battle_series_manager.Clear();

			foreach(Guardian g in guardian_in_battle)
			{
				int shield = g.GetGuardianShield() + (int)GetEquips().GetSum_GuardianShield();
				battle_series_manager.Add(g.GuardianUid, g.ShieldSeries, shield);
			}

			battle_series_manager.Add(0, HpSeries, Hp);
		}

		public override int GetMaxHp()
		{
			return BaseHp + HpTemporal;
		}

		public override int GetMaxShield()
		{
			return 0;
		}

		public override void OnAttack (AttackResultData ard)
		{
			base.OnAttack(ard);

			// With no condition turn, the penalty is applied to every selected skill, default and
			// passive ones included. With a condition turn, only skills that are neither default
			// nor passive get the conditional penalty.
			if(0 != ard.CoolTimePenalty)
			{
				foreach(SkillActive active_skill in GetSelectedSkills())
				{
					if(0 >= ard.CoolTimePenaltyConditionTurn)
						active_skill.OffsetCoolTime((int)ard.CoolTimePenalty);
					else
					{
						if(false == active_skill.IsDefaultSkill() && false == active_skill.IsPassive())
							active_skill.ApplyCoolTimePenaltyConditionTurn((int)ard.CoolTimePenalty, ard.CoolTimePenaltyConditionTurn);
					}
				}
			}

			// A separate penalty hits only the leader guardian's leader skill, unless that skill
			// resists cooldown penalties or is passive.
			if(0 != ard.LeaderCoolTimePenalty)
			{
				Guardian guardian = GetLeaderGuardian();
				if(null != guardian)
				{
					SkillActive active_skill = guardian.GetLeaderSkill();
					if(false == active_skill.IsAgainstCooltimePenalty () && false == active_skill.IsPassive())
						active_skill.OffsetCoolTime((int)ard.LeaderCoolTimePenalty);
				}
			}
		}

		public override void Hit(int damage, int shield_damage, AttackResultData ard, bool last_hit)
		{
			// Damage is handed to the scene object, which handles the hit and its presentation.
			_field_pc.Hit(damage, shield_damage, ard);
		}

		public override void FakeHit()
		{
			_field_pc.Start_Hit();
		}

		public override SkillActive[] GetSelectedSkills()
		{
			List<SkillActive> ret = new List<SkillActive>();

			// init skills from skill_selected
			List<int> skills = null;
			// Only learned skills are returned. Id 0 marks an empty selection slot and is skipped
			// without logging; other missing ids are logged.
			skills = GetSkillSelected().GetSkills();

			foreach(int skill_ref_id in skills)
			{
				SkillActive active_skill = GetSkillActive().FindSkill(skill_ref_id);

				if(active_skill == null)
				{
					if(skill_ref_id != 0)
						Debug.LogError("OnAttack - invalid skill id : " + skill_ref_id);

					continue;
				}

				ret.Add (active_skill);

			}

			return ret.ToArray();
		}

		public long GetMinAttack()
		{
			// Attack range is the level table value plus the equipment sums, as with the other
			// stat getters.
			return GetLevelData().min_attack + GetEquips().GetSum_MinAttack();
		}

		public long GetMaxAttack()
		{
			return GetLevelData().max_attack + GetEquips().GetSum_MaxAttack();
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Parsing from server
		//
		public void Parse(JsonDic dic)
		{
			if(null == dic)
				return;

			// The account fields and the user uid are written directly, bypassing the setters; the
			// account setters are empty. The single revision bump at the end covers them.
			_account_id       = dic.GetString("account_id");
			_account_type     = dic.GetString("account_type");

			_user_uid         = dic.GetInt("user_uid");
			PcUid             = dic.GetInt("pc_uid");
			// Class is set before Level because the Level setter builds its reference key from
			// Class.
			Class             = (byte)dic.GetInt("class_type");
			Name              = dic.GetString("name");
			Level             = (short)dic.GetInt("level");
			Exp               = dic.GetLong("exp");
			PassiveSkillPoint = dic.GetInt("passive_skill_point");
			Energy            = dic.GetInt("energy");
			// DateTime.Parse throws FormatException if the server string is missing or malformed,
			// which stops parsing partway through.
			LastEnergyChargedTime = DateTime.Parse (dic.GetString ("last_energy_charged_time"));
			Rp                = dic.GetInt("rp");
			LastRpChargedTime = DateTime.Parse (dic.GetString ("last_rp_charged_time"));
			InventorySize     = (short)dic.GetInt("inventory_size");

			++revision;

		}

		public RefPcLevel.RefPcLevel_Record GetLevelData()
		{
			// Null until Level has been set to a level that exists in the table.
			return _ref_pc_level_data;
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Sub data
		
		public PcInventory GetInventory()
		{
			return _pc_inventory;
		}

		public PcEquipSlot GetEquips()
		{
			return _pc_equipslot;
		}

		public PcPrivateShop GetPrivateShop()
		{
			return _pc_private_shop;
		}

		public PcPrivateShopBuyback GetPrivateShopBuyback()
		{
			return _pc_private_shop_buyback;
		}

		public PcSkillTrainingDummy GetSkillTrainingDummy()
		{
			return _pc_skill_training_dummy;
		}

		public PcCraft GetCraft()
		{
			return _pc_craft;
		}

		public PcSkillActive GetSkillActive()
		{
			return _pc_skill_active;
		}

		public PcSkillPassive GetSkillPassive()
		{
			return _pc_skill_passive;
		}

		public PcCombination GetCombination()
		{
			return _pc_combination;
		}

		public PcReforging GetReforging()
		{
			return _pc_reforging;
		}
		
		public PcDecomposition GetDecomposition()
		{
			return _pc_decomposition;
		}

		public PcSkillSelected GetSkillSelected()
		{
			return _pc_skill_selected;
		}

		public PcGoblinShop GetGoblinShop()
		{
			return _pc_goblin_shop;
		}

		public Guardian GetLeaderGuardian()
		{
			// A uid of 0 means no leader is selected.
			long guardian_uid = _pc_skill_selected.GetLeaderGuardianUid();
			if (guardian_uid == 0)
				return null;

			Guardian guardian = null;

			// The character is either the current user's own PC, whose guardians are in the user's
			// guardian slots, or a PvP opponent, whose leader comes from the battle context.
			// Outside such a battle the result stays null.
			if (_pc_uid == GarriNexSandBox.instance.GetGameUserInfo().CurrentPcUid)
			{
				guardian = UserGuardianSlot.instance.FindByUid(guardian_uid);
			}
			else
			{
				if (FieldControl.instance != null &&
					FieldControl.instance.GetBattleContext() != null &&
					FieldControl.instance.GetBattleContext().pvp_opponent_pc_data != null)
				{
					guardian = FieldControl.instance.GetBattleContext().GetOpponentLeaderGuardian();
				}
			}

			return guardian;
		}

		public bool CanEquip(GameItem game_item)
		{
			// Equip rules are checked by the item against this character's class.
			return game_item.CanEquip(Class);

		}

		public float GetHpRatio()
		{
			// Divides by GetMaxHp with no zero check, unlike GetShieldRatio.
			return (float)(Hp) / (float)(GetMaxHp());
		}

		public float GetExpRatio(long cur_exp)
		{
			// check the character has max level already.
			long cur_level_exp = _ref_pc_level_data.exp;
			long next_level_exp = GetNextLevelExp();

			if (cur_level_exp == next_level_exp)
				return 1.0f;

			// The record's exp is used as the threshold of its level. Example: threshold 1000,
			// next 1500, cur_exp 1200 gives 200/500 = 0.4. At max level both thresholds are equal
			// and the method returns 1 earlier.
			float ratio = (float)(cur_exp - _ref_pc_level_data.exp) / (float)(next_level_exp - cur_level_exp);

			ratio = Mathf.Clamp(ratio, 0.0f, 1.0f);

			return ratio;
		}

		public float GetExpRatio_PrevLevel(long cur_exp)
		{
			// Need to calc previous level
			long prev_level_exp = GetPrevLevelExp();
			long needed_level_exp = _ref_pc_level_data.exp;

			if (prev_level_exp == needed_level_exp)
				return 1.0f;
			
			// At level 1 there is no previous row, so the previous threshold is 0 and the ratio is
			// 0.
			if (prev_level_exp == 0)
				return 0f;
			
			// Example: previous threshold 600, current 1000, cur_exp 800 gives 200/400 = 0.5,
			// clamped to 0-1.
			float ratio = (float)(cur_exp - prev_level_exp) / (float)(needed_level_exp - prev_level_exp);

			ratio = Mathf.Clamp (ratio, 0.0f, 1.0f);

			return ratio;
		}

		public float GetExpRatio()
		{
			return GetExpRatio(Exp);
		}

		public float GetEnergyRatio()
		{
			return (float)(Energy) / (float)(_ref_pc_level_data.max_energy);
		}

		public long GetPrevLevelExp()
		{
			RefPcLevel RefPcLevel = RefData.GetInstance().GetRefTableData("ref_pc_level") as RefPcLevel;
			RefPcLevel.RefPcLevel_Record prev_pc_level_data = null;
			// Levels at 1 or below, and missing rows, both give 0.
			if(Level > 1 && true == RefPcLevel._table_data.TryGetValue(Class + ":" + (Level - 1) , out prev_pc_level_data))
			{
				return prev_pc_level_data.exp;
			}

			return 0;
		}

		public long GetNextLevelExp()
		{
			// check it has max level already.
			if(_ref_pc_next_level_data == null)
				return _ref_pc_level_data.exp;

			return _ref_pc_next_level_data.exp;
		}

		public long GetRemainExpToNextLevel()
		{
			// check it has max level already.
			if(_ref_pc_next_level_data == null)
				return 0;

			long next_level_exp = GetNextLevelExp();
			
			// Example: a next threshold of 1500 with Exp 1200 leaves 300. At max level the method
			// returns 0 before this.
			return next_level_exp - Exp;
		}

		public float GetRpRatio()
		{
			return (float)(Rp) / (float)(_ref_pc_level_data.max_rp);
		}

		public int GetMaxRP()
		{
			return _ref_pc_level_data.max_rp;
		}

		public int GetMaxEnergy()
		{
			return _ref_pc_level_data.max_energy;
		}

		public RefHeroes.RefHeroes_Record GetRefHero()
		{
			return _ref_hero;
		}

		public void SetRefHero(RefHeroes.RefHeroes_Record ref_hero)
		{
			_ref_hero = ref_hero;
		}

		public void OnLoadInventory(List<object> inventory, List<object> items)
		{
			_pc_inventory.Parse(inventory, items);
		}

		public void OnLoadPrivateShop(List<object> private_shop, List<object> items)
		{
			_pc_private_shop.Parse(private_shop, items);
		}

		public void OnLoadPrivateShopBuyback(List<object> private_shop_buyback, List<object> items)
		{
			_pc_private_shop_buyback.Parse(private_shop_buyback, items);
		}

		public void OnBreakItem(long item_uid)
		{
			GameItem item = _pc_inventory.FindItemByUid(item_uid);
			if (item == null)
			{
				Debug.LogError("OnBreakItem - there is no item, item_uid : " + item_uid);
				return;
			}

			_pc_inventory.EraseItem(item);
		}
		
		public void OnLoadEquipSlot(List<object> equipslot, List<object> items)
		{
			_pc_equipslot.Parse(equipslot, items);
			// Marks the equipment as loaded for IsLoadedEquipInfo.
			loaded_equip = true;
		}

		public void OnLoadPcSkillTrainingDummyReq(List<object> training_dummy, List<object> pc_skill_active)
		{
			_pc_skill_training_dummy.Parse(training_dummy, pc_skill_active);
		}

		public void OnLoadPcSkillSelectedReq(List<object> skill_selected_data)
		{
			_pc_skill_selected.Parse(skill_selected_data);
		}

		public void OnLoadPcSkillActiveReq(List<object> pc_skill_active)
		{
			_pc_skill_active.Parse(pc_skill_active);
			// Only the full parse sets the loaded flag; the Update-based handlers below leave it
			// as it is.
			loaded_skill = true;
		}

		public void OnPcSkillActiveSelectReq(List<object> pc_skill_active)
		{
			_pc_skill_active.Update(pc_skill_active);
		}

		public void OnPcSkillActiveLearnReq(List<object> pc_skill_active, int passive_skill_point)
		{
			_pc_skill_active.Update(pc_skill_active);
			PassiveSkillPoint = passive_skill_point;
		}

		public void OnPcSkillActiveResetReq(List<object> pc_skill_active, int passive_skill_point)
		{
			_pc_skill_active.Update(pc_skill_active);
			PassiveSkillPoint = passive_skill_point;
		}

		public void OnBuyRefShopItem(List<object> bought_item, int product_ref_id)
		{
			RefShopInfo RefShopInfo = RefData.GetInstance().GetRefTableData("ref_shop_info") as RefShopInfo;
			RefShopInfo.RefShopInfo_Record product_data = null;
			if (!RefShopInfo._table_data.TryGetValue(product_ref_id, out product_data))
			{
				Debug.LogError("invalid product ref id! - " + product_ref_id);
				return;
			}

			// A type-0 product must come back as exactly one item, which is merged into the
			// inventory.
			if (product_data.product_type == 0 && bought_item.Count != 1)
			{
				Debug.LogError("invalid item count! - " + bought_item.Count);
				return;
			}

			switch (product_data.product_type)
			{
				case 0:
					{
						GameItem item = new GameItem();
						item.Parse((JsonDic)(bought_item[0]));
						_pc_inventory.UpdateItem(item);
						break;
					}

				// These product types are accepted with no local item change; any type not listed
				// is logged.
				case 20:
					break;

				case 30:
					break;

				case 50:
					break;
				
				default:
					Debug.LogError("invalid product type! - " + product_data.product_type);
					break;
			}
		}

		public void OnLoadAdditioanlItem(List<object> bought_item)
		{
			// Each entry is cast to JsonDic by the foreach, so a non-dictionary entry throws
			// InvalidCastException.
			foreach(JsonDic jdic in bought_item)
			{
				GameItem item = new GameItem();
				item.Parse(jdic);
				_pc_inventory.UpdateItem(item);
			} 
		}

		public void OnBuyPrivateShopItem(long bought_item_uid)
		{
			GameItem bought_item = _pc_private_shop.FindItemByUid(bought_item_uid);
			// The lookup result is not null-checked before it is moved from the shop to the
			// inventory.
			_pc_private_shop.EraseItem(bought_item);
			_pc_inventory.UpdateItem(bought_item);
		}

		public void OnBuybackItem(long bought_item_uid)
		{
			GameItem bought_item = _pc_private_shop_buyback.FindItemByUid(bought_item_uid);

			Debug.LogError ("OnBuyBackItem - item_uid : " + bought_item.ItemUid);

			_pc_private_shop_buyback.EraseItem(bought_item);
			_pc_inventory.UpdateItem(bought_item);
		}

		public void OnSellPrivateShopItem(List<object> items, long selected_item_uid)
		{
			if (items.Count != 1)
			{
				Debug.LogError("invalid item count!");
				return;
			}

			GameItem selected_item = _pc_inventory.FindItemByUid(selected_item_uid);
			if (selected_item == null)
			{
				Debug.LogError("invalid selected item uid!");
				return;
			}

			GameItem sell_item = new GameItem();
			sell_item.Parse((JsonDic)(items[0]));

			// The server item carries the sold count. For example, a stack of 10 selling 3 leaves
			// 7 and is updated; selling all 10 leaves 0 and the item is erased.
			selected_item.Count -= sell_item.Count;

			// item must be erased from inventory because count is '0'.
			if (selected_item.Count == 0)
			{
				_pc_inventory.EraseItem(selected_item);
			}
			else
			{
				_pc_inventory.UpdateItem(selected_item);
			}

			// The sold item, as returned by the server, goes to the buyback list.
			_pc_private_shop_buyback.AddItem(sell_item);
		}

		public void OnSellPrivateShopItemV1(List<object> items, long selected_item_uid)
		{
			if (items.Count != 1)
			{
				Debug.LogError("invalid item count!");
				return;
			}

			GameItem sell_item = new GameItem();
			sell_item.Parse((JsonDic)(items[0]));

			// Here the server item is taken as the remaining inventory stack itself: a count of 0
			// erases it, otherwise it is merged. The same object is then added to the buyback
			// list.
			if (sell_item.Count == 0)
			{
				_pc_inventory.EraseItem(sell_item);
			}
			else
			{
				_pc_inventory.UpdateItem(sell_item);
			}

			_pc_private_shop_buyback.AddItem(sell_item);
		}
		
		public void OnLoadPcDecomposition(List<object> decomposition, List<object> items)
		{
			if (decomposition.Count == 0)
			{
				Debug.LogError("invalid decomposition data!");
				return;
			}

			_pc_decomposition.Parse(decomposition, items);
		}

		public void OnStartDecomposingItem(List<object> decomposition, List<object> items, long item_uid_to_decompose)
		{
			if (decomposition.Count == 0)
			{
				Debug.LogError("invalid decomposition data!");
				return;
			}

			// The decomposition state is parsed before the item checks, so it is applied even if
			// the method later returns early.
			_pc_decomposition.Parse(decomposition, items);

			if (items.Count <= 0)
			{
				Debug.LogError("invalid item count!");
				return;
			}

			GameItem selected_item = _pc_inventory.FindItemByUid(item_uid_to_decompose);
			if (selected_item == null)
			{
				Debug.LogError("decomposing item info is invalid! - item_uid_to_decompose : " + item_uid_to_decompose);
				return;
			}

			// The item being decomposed leaves the inventory when decomposition starts.
			_pc_inventory.EraseItem(selected_item);
		}

		public void OnCompleteDecomposingReq(List<object> decomposition, List<object> items)
		{
			if (decomposition.Count == 0)
			{
				Debug.LogError("invalid decomposition data!");
				return;
			}

			// Reads the item being decomposed before Parse applies the new server data, so the
			// item removed is the one recorded before this response.
			_pc_inventory.EraseItem(_pc_decomposition.GetItemToDecompose());

			_pc_decomposition.Parse(decomposition, items);

			if (items.Count <= 0)
			{
				Debug.LogError("invalid item count!");
				return;
			}
			
			GameItem changed_item = new GameItem();
			changed_item.Parse((JsonDic)(items[0]));
			// Only the first returned item is merged into the inventory.
			_pc_inventory.UpdateItem(changed_item);
		}

		public void OnFinishNowDecomposingReq(List<object> decomposition, List<object> items)
		{
			if (decomposition.Count == 0)
			{
				Debug.LogError("invalid decomposition data!");
				return;
			}

			// Same order as OnCompleteDecomposingReq: remove the pending item, then apply the
			// server state, then merge the first returned item.
			_pc_inventory.EraseItem(_pc_decomposition.GetItemToDecompose());

			_pc_decomposition.Parse(decomposition, items);
			
			if (items.Count <= 0)
			{
				Debug.LogError("invalid item count!");
				return;
			}
			
			GameItem changed_item = new GameItem();
			changed_item.Parse((JsonDic)(items[0]));
			_pc_inventory.UpdateItem(changed_item);
		}

		// storage_type 
		// 1 : inventory, 2 : equipslot, 3 : private shop, 4 : private shop buyback
		public void OnEnchantItem(List<object> items, List<long> item_uid_melted_list, byte storage_type)
		{
			if (items.Count != 1)
			{
				Debug.LogError("invalid item count!");
				return;
			}

			GameItem enchanted_item = new GameItem();
			enchanted_item.Parse((JsonDic)(items[0]));

			switch (storage_type)
			{
				// Storage types 3 and 4 from the table above are not handled here and fall to the
				// error log.
				case 1:		// inventory
					_pc_inventory.UpdateItem(enchanted_item);
					break;

				case 2:		// equipslot
					_pc_equipslot.SetItem(enchanted_item.GetItemType(), enchanted_item);
					break;

				default:
					Debug.LogError("invalid storage type!");
					break;
			}

			foreach (long melted_item_uid in item_uid_melted_list)
			{
				GameItem melted_item = _pc_inventory.FindItemByUid(melted_item_uid);
				if (melted_item == null)
					continue;

				// With the "guardian_evolve" patch, each listed uid consumes one unit from its
				// stack, so a stack of 3 becomes 2. Without the patch the whole stack is erased.
				if (VersionConfig.IsPatchApplied("guardian_evolve"))
				{
					melted_item.Count--;

					if (melted_item.Count > 0)
					{
						// The inventory revision is bumped by hand, since the count is changed in
						// place without an UpdateItem call.
						_pc_inventory.revision++;
					}
					else
					{
						_pc_inventory.EraseItem(melted_item);
					}
				}
				else
				{
					_pc_inventory.EraseItem(melted_item);
				}
			}
		}

		public void OnTransferItem(List<object> items, long item_uid_melted, byte storage_type)
		{
			if (items.Count != 1)
			{
				Debug.LogError("invalid item count!");
				return;
			}
			
			// Same routing as OnEnchantItem, but the item_uid_melted argument is not used here.
			GameItem enchanted_item = new GameItem();
			enchanted_item.Parse((JsonDic)(items[0]));
			
			switch (storage_type)
			{
				case 1:		// inventory
					_pc_inventory.UpdateItem(enchanted_item);
					break;
					
				case 2:		// equipslot
					_pc_equipslot.SetItem(enchanted_item.GetItemType(), enchanted_item);
					break;
					
				default:
					Debug.LogError("invalid storage type!");
					break;
			}
		}

		public void OnLoadPcCraftReq(List<object> pc_craft_array)
		{
			_pc_craft.Parse(pc_craft_array);
		}

		public void OnProduceItemReq(List<object> pc_craft_array, long requirement_item_uid, int requirement_item_count)
		{
			GameItem requirement_item = _pc_inventory.FindItemByUid(requirement_item_uid);
			if (requirement_item != null)
			{
				// The material count is cut locally, for example 5 - 2 = 3, before the server's
				// craft state is applied.
				requirement_item.Count -= requirement_item_count;
				_pc_inventory.UpdateItem(requirement_item);
			}

			_pc_craft.Update(pc_craft_array);
		}

		public void OnProduceItemCompleteReq(List<object> pc_craft_array, List<object> items, byte slot_id)
		{
			if (pc_craft_array != null)
				_pc_craft.Update(pc_craft_array);

			if (items != null)
			{
				if (items.Count != 1)
				{
					Debug.LogError("invalid item count!");
					return;
				}

				GameItem produced_item = new GameItem();
				produced_item.Parse((JsonDic)(items[0]));
				_pc_inventory.UpdateItem(produced_item);

				CraftSlot craft_slot = _pc_craft.GetCraftSlot(slot_id);
				// After its product is collected, the slot is reset to empty values.
				craft_slot.Parse(slot_id, string.Empty, 0);
			}
		}

		public void OnProduceItemExtendSlotReq(List<object> pc_craft_array)
		{
			if (pc_craft_array != null)
				_pc_craft.Update(pc_craft_array);
		}

		public void OnUsePotionReq(List<object> items)
		{
			if (items != null)
			{
				if (items.Count != 1)
				{
					Debug.LogError("invalid item count!");
					return;
				}

				GameItem used_item = new GameItem();
				used_item.Parse((JsonDic)(items[0]));

				RefItems.RefItems_Record ref_item_data = RefItems.GetRefItem(used_item.RefId);

				switch (ref_item_data.property)
				{
					case (int)ConsumType.HP_POTION:
						// The flat heal is capped at max HP. For example, 800 + 500 with a max of
						// 1000 gives 1000.
						Hp = System.Math.Min(Hp + ref_item_data.property_value, GetMaxHp());
						break;

					case (int)ConsumType.HP_POTION_PERCENT:
						// The percent heal uses integer math with the multiplication first. For
						// example, a max of 2000 at 25 adds 500.
						Hp = System.Math.Min(Hp + GetMaxHp() * ref_item_data.property_value / 100, GetMaxHp());
						break;
						
					case (int)ConsumType.REVIVE_POTION:
						// Revive sets HP to a percent of max rather than adding to it.
						Hp = Mathf.Min(GetMaxHp(), GetMaxHp() * ref_item_data.property_value / 100);
						break;
				}


				// The server item carries the potion's remaining count and is merged back.
				_pc_inventory.UpdateItem(used_item);
			}
		}

		public void OnOpenChest(List<object> items, long item_uid_chest, long item_uid_key)
		{
			if (items.Count != 1)
			{
				Debug.LogError("invalid item count!");
				return;
			}

			GameItem item = new GameItem();
			item.Parse((JsonDic)(items[0]));
			_pc_inventory.UpdateItem(item);

			// The key and the chest each lose one unit, and a stack that reaches 0 is erased. The
			// uids are looked up after the reward is merged.
			GameItem key = _pc_inventory.FindItemByUid(item_uid_key);
			if (key != null)
			{
				key.Count--;

				if (key.Count == 0)
				{
					_pc_inventory.EraseItem(key);
				}
				else
				{
					_pc_inventory.UpdateItem(key);
				}
			}

			GameItem chest = _pc_inventory.FindItemByUid(item_uid_chest);
			if (chest != null)
			{
				chest.Count--;

				if (chest.Count == 0)
				{
					_pc_inventory.EraseItem(chest);
				}
				else
				{
					_pc_inventory.UpdateItem(chest);
				}
			}
		}

		public void OnOpenChestV1(List<object> items, long item_uid_chest, long item_uid_key)
		{
			foreach(JsonDic jdic in items)
			{
				GameItem item = new GameItem();
				item.Parse(jdic);
				// Unlike OnOpenChest, every returned item is added, with AddItem rather than
				// UpdateItem.
				_pc_inventory.AddItem(item);
			}

			GameItem key = _pc_inventory.FindItemByUid(item_uid_key);
			if (null != key)
			{
				key.Count--;
				if (0 == key.Count)
				{
					_pc_inventory.EraseItem(key);
				}
				else
				{
					_pc_inventory.UpdateItem(key);
				}
			}

			GameItem chest = _pc_inventory.FindItemByUid(item_uid_chest);
			if (null != chest)
			{
				chest.Count--;
				if (0 == chest.Count)
				{
					_pc_inventory.EraseItem(chest);
				}
				else
				{
					_pc_inventory.UpdateItem(chest);
				}
			}
		}

		public void OnOpenChestV2(List<object> items, long item_uid_chest)
		{
			// Chests opened without a key go through V1 with 0 as the key uid.
			OnOpenChestV1(items, item_uid_chest, 0L);
		}

		public void OnLoadPcCombination(List<object> combination, List<object> items)
		{
			if (combination.Count == 0)
			{
				Debug.LogError("invalid combination data!");
				return;
			}
			
			_pc_combination.Parse(combination, items);
		}

		public void OnSelectItemToCombine(List<object> combination, List<object> items, long item_uid)
		{
			if (combination.Count == 0)
			{
				Debug.LogError("invalid combination data!");
				return;
			}
			
			GameItem selected_item = _pc_inventory.FindItemByUid(item_uid);
			if (selected_item == null)
			{
				Debug.LogError("there is no item in inventory!");
				return;
			}
			
			_pc_combination.Parse(combination, items);
			// The selected item moves out of the inventory into the combination data that the
			// server returned.
			_pc_inventory.EraseItem(selected_item);
		}

		public void OnCancelItemToCombine(List<object> combination, List<object> items, long item_uid)
		{
			if (combination.Count == 0)
			{
				Debug.LogError("invalid combination data!");
				return;
			}

			GameItem selected_item = _pc_combination.FindItemByUid(item_uid);
			if (selected_item == null)
			{
				Debug.LogError("there is no item in combination slot!");
				return;
			}

			_pc_combination.Parse(combination, items);
			// The reverse move: the item is taken from the combination slot before the reparse and
			// put back in the inventory.
			_pc_inventory.UpdateItem(selected_item);
		}

		public void OnCancelWholeItemsToCombine()
		{
			// Every displayed item is returned to the inventory before the combination state is
			// cleared.
			GameItem[] displayed_items = _pc_combination.GetDisplayList();
			foreach(GameItem display_item in displayed_items)
			{
				_pc_inventory.UpdateItem(display_item);
			}

			_pc_combination.Clear();
		}

		public void OnStartCombineReq(List<object> combination, List<object> items)
		{
			if (combination.Count == 0)
			{
				Debug.LogError("invalid combination data!");
				return;
			}
			
			_pc_combination.Parse(combination, items);
		}

		public void OnCompleteCombineReq(List<object> items)
		{
			if (items.Count != 1)
			{
				Debug.LogError("invalid item count!");
				return;
			}
			
			// The combination is cleared before the new item is added, so the inputs are dropped
			// and only the result remains.
			_pc_combination.Clear();

			GameItem combined_new_item = new GameItem();
			combined_new_item.Parse((JsonDic)(items[0]));
			_pc_inventory.UpdateItem(combined_new_item);
		}

		public void OnFinishNowCombineReq(JsonDic finish_now_combine)
		{
			_pc_combination.LastStartCombineTime = finish_now_combine.GetString("last_start_combine_time");
		}

		public void OnReforgingItemReq(List<object> items)
		{
			// Each item is updated in place from its server data. An unknown uid stops the loop,
			// and items before it stay updated.
			foreach(JsonDic item_data in items)
			{
				long item_uid = item_data.GetLong("item_uid");
				GameItem changed_item = _pc_inventory.FindItemByUid(item_uid);
				if (changed_item == null)
				{
					Debug.LogError("invalid reforging data!");
					return;
				}

				changed_item.Parse(item_data);
				_pc_inventory.UpdateItem(changed_item);
			}
		}

		public void OnFieldBattleFinishedReq(List<object> dropped_item_list)
		{
			if (dropped_item_list == null)
				return;

			foreach (JsonDic n in dropped_item_list)
			{
				long item_uid = n.GetLong("item_uid");
				// Entries with uid 0 are skipped and do not become items.
				if (item_uid == 0)
					continue;

				GameItem new_item = new GameItem();
				new_item.Parse(n);

				_pc_inventory.UpdateItem(new_item);
			}
		}

		public void OnReceiveRaidRewardReq(List<object> items)
		{
			if (items == null)
				return;

			foreach (JsonDic n in items)
			{
				long item_uid = n.GetLong("item_uid");
				if (item_uid == 0)
					continue;

				GameItem new_item = new GameItem();
				new_item.Parse(n);

				// Raid rewards are added with AddItem, while battle drops and quest rewards above
				// and below are merged with UpdateItem.
				_pc_inventory.AddItem(new_item);
			}
		}

		public void OnUserQuestReward(List<object> dropped_item_list)
		{
			foreach (JsonDic n in dropped_item_list)
			{
				long item_uid = n.GetLong("item_uid");
				if (item_uid == 0)
					continue;
				
				GameItem new_item = new GameItem();
				new_item.Parse(n);
				
				_pc_inventory.UpdateItem(new_item);
			}
		}

		public void OnConfirmUserMessage(List<object> items)
		{
			if (items == null)
			{
				Debug.LogError("item is null");
				return;
			}

			if (items.Count != 1)  // max one
			{
				Debug.LogError("invalid item count!");
				return;
			}
			
			GameItem returned_item = new GameItem();
			returned_item.Parse((JsonDic)(items[0]));
			_pc_inventory.UpdateItem(returned_item);
		}

		public void OnEquipItem(long item_uid)
		{
			GameItem equip_item = _pc_inventory.FindItemByUid(item_uid);
			// The slot is keyed by the item's type. Any item already there goes back to the
			// inventory before the new one takes its place.
			GameItem prev_equip_item = _pc_equipslot.FindItemBySlotId(equip_item.GetItemType());
			
			if (prev_equip_item != null)
				_pc_inventory.AddItem(prev_equip_item);
			
			_pc_equipslot.SetItem(equip_item.GetItemType(), equip_item);
			_pc_inventory.EraseItem(equip_item);
		}

		public void OnUnequipItem(short slot_id)
		{
			GameItem equipped_item = _pc_equipslot.FindItemBySlotId(slot_id);
			// The slot's item returns to the inventory and the slot is set to null.
			_pc_inventory.AddItem(equipped_item);
			_pc_equipslot.SetItem(slot_id, null);
		}

		public override List<SkillActive> GetItemOptionSkills(int skill_type)
		{
			List<SkillActive> skills;
			// The cache is dropped whenever revision has moved since it was filled, so setter
			// bumps invalidate the cached skill lists.
			if (item_option_skill_revision != revision)
			{
				item_option_skill_cache.Clear();
				item_option_skill_revision = revision;
			}

			// A list is rebuilt on a miss and on every call while MainUI.MainControl.instance
			// exists; otherwise the cached list object is returned and shared between callers.
			if (item_option_skill_revision != revision || 
			    false == item_option_skill_cache.ContainsKey(skill_type) ||
			    MainUI.MainControl.instance != null) 
			{
				item_option_skill_revision = revision;
				skills = _pc_equipslot.GetItemOptionSkills(skill_type);

				if (item_option_skill_cache.ContainsKey(skill_type))
					item_option_skill_cache.Remove(skill_type);
				
				item_option_skill_cache.Add(skill_type, skills);
			}
			else
			{
				skills = item_option_skill_cache[skill_type];
			}

			return skills;
		}

		public void OnRewardItems(List<object> items)
		{
			foreach(JsonDic jdic in items)
			{
				GameItem item = new GameItem();
				item.Parse(jdic);
				// Each reward entry is merged into the inventory by UpdateItem.
				_pc_inventory.UpdateItem(item);
			} 
		}
	}
}
