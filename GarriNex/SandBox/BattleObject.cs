/*
 * Defines the shared battle state of a combatant: identity fields that make up its name, clamped
 * hit points, status-effect containers, passive skills and per-battle helpers, with shield,
 * position and rate details left to subclasses. Attacks arrive through OnAttack and turn ticks
 * through OnUpdateTurn, and both feed gains and damage into Hp, the shield, the
 * BattleSeriesManager and floating damage UI. Each identity, Hp or status-effect change increments
 * the inherited revision counter, and GetItemOptionStat compares that counter with its own stamp
 * to decide when its cached item-option bonuses must be rebuilt. InitBattle must run before a
 * battle to clear effects and caches.
 */
using UnityEngine;
using TelteLor;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
    public abstract class BattleObject : BoxedObject
    {
        public BattleObject()
        {
            // Field initializers run before this body, so status_effects already exists when the
            // petrification handlers are attached to its add and remove events.
            status_effects.AddStatusEffectResultHandler += new StatusEffectsContainer.StatusEffectResultHandler(OnAddStatusEffectResult);
            status_effects.RemoveStatusEffectResultHandler += new StatusEffectsContainer.StatusEffectResultHandler(OnRemoveStatusEffectResult);
        }

        //
        // Object name
        //
        private string _obj_group;
        private string _obj_type; // g : Guardian, m : Monster, p : Player
        private int _assoc_seq;
        private int _obj_id;
        protected Transform _obj_tr;

        public abstract string ObjType { get; }
        public string ObjGroup 
        { 
            get { return _obj_group; } 
            set { _obj_group = value; revision++; }
        }
        public string ObjName
        {
            get
            {
                // Joins group, type, sequence and id with colons; group "A", type "m", sequence 2
                // and id 5 give "A:m:2:5".
                return _obj_group + ":" + ObjType + ":" + _assoc_seq + ":" + _obj_id;
            }
        }
        public int AssocSeq
        {
            get { return _assoc_seq; }
            set { _assoc_seq = value; revision++; }
        }
        public int ObjId
        {
            get { return _obj_id; }
            set { _obj_id = value; revision++; }
        }
        //
        // Hit Point
        //
        protected sec_int _hp;
        public int Hp
        {
            get { return _hp; }
            set
            {
                // Hp is clamped between 0 and the value of GetMaxHp(), so a heal or a
                // damage overshoot never leaves it outside that range.
                _hp = System.Math.Max(0, System.Math.Min(value, GetMaxHp()));
                revision++;
            }
        }

        //
        // Shield Point
        //
        protected sec_int _shield;
        public abstract int Shield { get; set; }
        public abstract void OffsetShield(int shield_to_offset);

        //
        // Shield Max Point
        //
        public abstract int ShieldMax { get; set; }
        public abstract void OffsetShieldMax(int shield_max_to_offset);

        //
        // Status Effects
        //
        protected StatusEffectsContainer status_effects = new StatusEffectsContainer();
        protected StatusEffectsContainer status_effects_by_passive = new StatusEffectsContainer();
        public StatusEffectsContainer StatusEffects
        {
            get { return status_effects; }
        }
        public StatusEffectsContainer StatusEffectsByPassive
        {
            get { return status_effects_by_passive; }
        }


        //
        // Passive Skills
        //
        protected List<SkillActive> passive_skills = new List<SkillActive>();
        public List<SkillActive> PassiveSkills { get { return passive_skills; } }
        
        /// <summary>
        /// The temporal values are reset by InitBattle, and unlike Hp their setters leave revision
        /// unchanged.
        /// </summary>
        protected sec_int _hp_temporal;
        public int HpTemporal
        {
            get { return _hp_temporal; }
            set { _hp_temporal = value; }
        }
        protected sec_int _shield_temporal;
        public int ShieldTemporal
        {
            get { return _shield_temporal; }
            set { _shield_temporal = value; }
        }
        public abstract void Hit(int damage, int shield_damage, AttackResultData attack_result, bool last_hit);
        public abstract void FakeHit();

        public abstract SkillActive[] GetSelectedSkills();
        /// <summary>
        /// Mutates the caller's list: every result whose type equals the immune_by of an active
        /// immunity entry is removed before the rest is inserted.
        /// </summary>
        public UpdatedStatus InsertStatusEffectResult(List<StatusEffectResult> status_effect_results)
        {
            revision++;
            
            // When the container reports a match for 111, no results are inserted and only an
            // UpdatedStatus flagged immune is returned.
            if (status_effects.HasSameStatusEffect(111))
            {
                return new UpdatedStatus(){ immune = true };
            }
            
            List<StatusEffectResult> remove_list = new List<StatusEffectResult>();
            // Regular immunities are read from status_effects and passive ones from
            // status_effects_by_passive, so both sources block incoming effects.
            List<StatusEffectResult> immune_list = status_effects.GetStatusEffectList((int)SkillConstant.STATUS_EFFECT_TYPE.IMMUNITY_BUFF);
            List<StatusEffectResult> immune_passive_list = status_effects_by_passive.GetStatusEffectList((int)SkillConstant.STATUS_EFFECT_TYPE.IMMUNITY_BUFF_PASSIVE);
            immune_list.AddRange(immune_passive_list);
            if (immune_list.Count > 0)
            {
                foreach (StatusEffectResult i in immune_list)
                {
                    foreach (StatusEffectResult s in status_effect_results)
                    {
                        if (i.immune_by == s.type)
                            remove_list.Add(s);
                    }                    
                }
            }
            // Removal happens after the nested scan so the list is not changed while it is being
            // enumerated.
            foreach (StatusEffectResult r in remove_list)
            {
                status_effect_results.Remove(r);
            }
            
            return status_effects.InsertStatusEffectResult(status_effect_results, false);
        }
        public void RemoveStatusEffectResult(List<StatusEffectResult> status_effect_results)
        {
            foreach (StatusEffectResult r in status_effect_results)
            {
                status_effects.RemoveStatusEffects(r);
            }
        }
        public UpdatedStatus UpdateTurn()
        {
            revision++;
            return status_effects.UpdateStatusEffect();
        }

        public void ClearStatusEffectResults()
        {
            status_effects.Clear();
            status_effects_by_passive.Clear();
            revision++;
        }
        //
        // Revision
        //
        protected int item_option_stat_revision = -1;
        protected Dictionary<int, int> item_option_stat_cache = new Dictionary<int, int>();
        protected int item_option_skill_revision = -1;
        protected Dictionary<int, List<SkillActive>> item_option_skill_cache = new Dictionary<int, List<SkillActive>>();
        //
        // InitBattle
        //
        public virtual void InitBattle()
        {
            // Clearing effects also increments revision, and the stamps below are set to -1, the
            // value used before any cache fill, so the next item-option lookup rebuilds from
            // scratch.
            ClearStatusEffectResults();
            foreach (SkillActive sa in GetSelectedSkills())
            {
                sa.InitBattle();
            }
            item_option_stat_revision = -1;
            item_option_stat_cache.Clear();
            item_option_skill_revision = -1;
            item_option_skill_cache.Clear();
            HpTemporal = 0;
            ShieldTemporal = 0;
        }
        //
        // Damage Process
        //
        public bool IsDead()
        {
            // Guardians ("g") never count as dead, even at 0 Hp, so every caller using IsDead
            // treats them as permanently alive.
            return (Hp <= 0 && ObjType != "g");
        }

        /// <summary>
        /// Order matters: the direct HpGain is applied first, then the attack's status effects are
        /// inserted, and only then are the instant gains reported by that insertion applied,
        /// followed by shield gains, cooldown reset and cure.
        /// </summary>
        public virtual void OnAttack(AttackResultData ard)
        {
            if (ard.HpGain != 0)
            {
                Hp += (int)ard.HpGain;
                
                battle_series_manager.OffsetHp((int)ard.HpGain);
                GarriNex.Field.UI_Damage.Spawn_HealHp(GetHitPosition(), (int)ard.HpGain);
            }
            UpdatedStatus us = InsertStatusEffectResult(ard.StatusEffect);
            
            // Here any nonzero gain is applied, unlike OnUpdateTurn which only applies positive
            // values.
            if(us.temporal_hp_gain != 0)
            {
                Hp += (int)us.temporal_hp_gain;
                
                battle_series_manager.OffsetHp((int)us.temporal_hp_gain);
                GarriNex.Field.UI_Damage.Spawn_HealHp(GetHitPosition(), (int)us.temporal_hp_gain);
            }

            if (ard.GuardianShieldGain != 0)
            {
                OffsetShield((int)ard.GuardianShieldGain );
                
                battle_series_manager.OffsetShield((int)ard.GuardianShieldGain );
                GarriNex.Field.UI_Damage.Spawn_ChargeShield(GetHitPosition(), (int)ard.GuardianShieldGain);
            }
            if (us.temporal_guardian_shield_gain != 0)
            {
                OffsetShield((int)us.temporal_guardian_shield_gain);
                
                battle_series_manager.OffsetShield((int)us.temporal_guardian_shield_gain );
                GarriNex.Field.UI_Damage.Spawn_ChargeShield(GetHitPosition(), (int)us.temporal_guardian_shield_gain);
            }
            if (us.temporal_guardian_shield_max_gain != 0)
            {   
                OffsetShieldMax((int)us.temporal_guardian_shield_max_gain);
            }

            if(ard.CoolTimeReset == true)
            {
                foreach(SkillActive sa in GetSelectedSkills())
                {
                    sa.ResetCoolTime(true);
                }
            }
            if(ard.CureStatusEffect > 0)
            {
                StatusEffectResult ser = null;
                // Repeats until GetStatusEffect finds no more entries of the cured kind, so every
                // stacked instance is removed, not just the first.
                do{
                    ser = status_effects.GetStatusEffect(ard.CureStatusEffect);
                    if(ser != null)
                    {
                        status_effects.RemoveStatusEffects(ser);
                    }
                }while(ser != null);
            }
        }

        /// <summary>
        /// Damage is applied before heals within a tick, and the method stops right after damage if
        /// that killed the object, so a lethal tick gives no heal.
        /// </summary>
        public virtual void OnUpdateTurn(UpdatedStatus us)
        {
            if (IsDead()) return;

            int dot_damage = (int)us.dot_damage;
            int dot_hp_damage = (int)us.dot_hp_damage;
            int dot_guardian_shield_damage = (int)us.dot_guardian_shield_damage;

            // 몬스터의 경우 barrier 없으면 데미지 0
			if ("g" != ObjType && dot_guardian_shield_damage > 0 && this.Shield <= 0)
			{
				dot_guardian_shield_damage = 0;
				this.Spawn_UI_Damage_NoBarrier();
			}

			// 결계 사용시 dot 데메지는 방어 결계에서 나간다. 
            if (dot_damage > 0)
            {
                // Example: Shield 30 and dot_damage 50 make dot_hp_damage rise by 20 and
                // dot_damage become 30, which is then added to the shield damage.
                if (dot_damage > this.Shield)
                {
                    dot_hp_damage += dot_damage - this.Shield;
                    dot_damage = this.Shield;
                }
                dot_guardian_shield_damage += dot_damage;
            }

            if (dot_hp_damage > 0 || dot_guardian_shield_damage > 0)
            {
                // attack_result is null and last_hit is true because tick damage has no attack
                // behind it.
                this.Hit(dot_hp_damage, dot_guardian_shield_damage, null, true);
                if (dot_hp_damage > 0)
                {
                    battle_series_manager.SetHpDamage(dot_hp_damage);
                }
                if (dot_guardian_shield_damage > 0)
                {
                    battle_series_manager.SetShieldDamage(dot_guardian_shield_damage);
                }
                PostHit();

                // A single number is shown for the whole tick, the sum of Hp and shield damage.
                GarriNex.Field.UI_Damage.Spawn_Normal(GetHitPosition() , dot_hp_damage + dot_guardian_shield_damage, 0);
                if (IsDead())
                    return;
            }

            //
            // HOT : HP and Shield
            //
            if (us.temporal_hp_gain > 0)
            {
                Hp += (int)us.temporal_hp_gain;

                battle_series_manager.OffsetHp((int)us.temporal_hp_gain);
                GarriNex.Field.UI_Damage.Spawn_HealHp(GetHitPosition(), (int)us.temporal_hp_gain);
            }

            if (us.temporal_guardian_shield_gain > 0)
            {
                OffsetShield((int)us.temporal_guardian_shield_gain);
                
                battle_series_manager.OffsetShield((int)us.temporal_guardian_shield_gain );
                GarriNex.Field.UI_Damage.Spawn_ChargeShield(GetHitPosition(), (int)us.temporal_guardian_shield_gain);
            }
            
            if (us.temporal_guardian_shield_max_gain > 0)
            {
                OffsetShieldMax((int)us.temporal_guardian_shield_max_gain);
            }

            //
            // BUFF : HP and Shield
            //
            if (us.buff_hp_gain > 0)
            {
                Hp += (int)us.buff_hp_gain;

                battle_series_manager.OffsetHp((int)us.buff_hp_gain);
                GarriNex.Field.UI_Damage.Spawn_HealHp(GetHitPosition(), (int)us.buff_hp_gain);
            }

            if (us.buff_guardian_shield_gain > 0)
            {
                OffsetShield((int)us.buff_guardian_shield_gain);
                
                battle_series_manager.OffsetShield((int)us.buff_guardian_shield_gain );
                GarriNex.Field.UI_Damage.Spawn_ChargeShield(GetHitPosition(), (int)us.buff_guardian_shield_gain);
            }
        }
        // 일단 dot 데미지가 들어가고 남아있는 리스트에 post hit를 해준다.
        public void PostHit()
        {
            // Every remaining attacker-passive Hp damage-over-time entry has its persistence
            // forced to 1; other effect types are left unchanged.
            foreach (StatusEffectResult r in status_effects.GetRawList())
            {
                switch (r.type)
                {
                    case (int)SkillConstant.STATUS_EFFECT_TYPE.DOT_HP_DAMAGE_OF_ATTACKER_PASSIVE: r.persistence = 1; break;
                }                
            }
        }
        //
        // Item Option
        //
        public virtual int GetItemOptionStat(int stat_type)
        {
            // Results are cached per stat type and stamped with revision; a revision change
            // empties the whole cache, while a stat type missing at the current revision is
            // computed alone and added.
            int revised_value = 0;

            if (this.item_option_stat_revision != this.revision)
                this.item_option_stat_cache.Clear();
            if (this.item_option_stat_revision != this.revision || 
                false == this.item_option_stat_cache.ContainsKey(stat_type))
            {
                this.item_option_stat_revision = this.revision;
                // The base GetItemOptionSkills returns null, so unless a subclass overrides it the
                // bonus is 0, and that 0 is still cached.
                List<SkillActive> item_option_skill_list = this.GetItemOptionSkills((int)SkillConstant.SKILL_TYPE.ITEM_OPTION);
                if (null != item_option_skill_list)
                {
                    foreach (SkillActive sa in item_option_skill_list)
                    {
                        List<RefSkillActiveSub.RefSkillActiveSub_Record> refsk = sa.GetSkillAttr();
                        foreach (RefSkillActiveSub.RefSkillActiveSub_Record r in refsk)
                        {
                            if (r.attr_type == stat_type)
                            {
                                // Each record matching stat_type adds its value; two records with
                                // attr_param1 5 and 10 and no curve give 15.
                                int value = (int)r.attr_param1;

                                // A nonzero attr_garrinex_type replaces attr_param1 with the curve
                                // value at the skill's current level; if the curve lookup fails,
                                // the error is logged and only that record is skipped.
                                if (0 != r.attr_garrinex_type)
                                {
                                    RefSkillGarrinexCurve.RefSkillGarrinexCurve_Record rslc
                                        = RefSkillGarrinexCurve.GetInstance().FindSkillGarrinexCurve(r.attr_garrinex_type, sa.GetLevel());
                                    if (null == rslc)
                                    {
                                        Debug.LogError("reference data is invalid! - attr_type : " + r.attr_type + ", attr_garrinex_type : " + r.attr_garrinex_type);
                                        continue;
                                    }
                                    value = (int)rslc.attr_param1;                                        
                                }
                                revised_value += value;
                            }
                        }
                    }
                }
                if (false == this.item_option_stat_cache.ContainsKey(stat_type))
                {
                    this.item_option_stat_cache.Add(stat_type, revised_value);
                } else
                {
                    this.item_option_stat_cache[stat_type] = revised_value;
                }
            }
            else
            {
                revised_value = this.item_option_stat_cache[stat_type];
            }
            return revised_value;
        }

        public virtual List<SkillActive> GetItemOptionSkills(int skill_type)
        {
            return null;
        }

        //
        // Field Object
        //
        public abstract UnityEngine.Vector3 GetHitPosition();
        public abstract UnityEngine.Vector3 GetPosition();
        public abstract UnityEngine.Transform GetTransform();
        public abstract void UnlinkFieldObject();
        public abstract UnityEngine.Transform GetHitDummy();
        public abstract float GetHitAniLength();
        public abstract int GetMaxHp();
        public abstract int GetMaxShield();

        protected BattleSeriesManager battle_series_manager = new BattleSeriesManager();
        public BattleSeriesManager BattleSeriesManager
        {
            get { return battle_series_manager; }
        }

        protected BattleReporter battle_reporter = new BattleReporter();
        public BattleReporter BattleReporter
        {
            get { return battle_reporter; }
        }

        public virtual void Spawn_UI_Damage_NoBarrier()
        {
            GarriNex.Field.UI_Damage.Spawn_NoBarrier(GetHitPosition());
        }
        public virtual void Spawn_UI_Damage_Resist()
        {
            GarriNex.Field.UI_Damage.Spawn_Resist(GetHitPosition());
        }
        public virtual void Spawn_UI_Damage_Normal(int damage, int hit_index, int hit_count, byte damage_type)
        {
            GarriNex.Field.UI_Damage.Spawn_Normal(GetHitPosition(), damage, damage_type);
        }
        public virtual void Spawn_UI_Damage_Critical(int damage, int hit_index, int hit_count, byte damage_type)
        {
            GarriNex.Field.UI_Damage.Spawn_Critical(GetHitPosition(), damage, damage_type);
        }
        public virtual void Spawn_UI_Defence()
        {
            GarriNex.Field.UI_Damage.Spawn_Defence(GetHitPosition());
        }
        //
        // Common methods and variables
        //
        public virtual int BaseHp
        {
            get { return 0; }
        }
        public abstract int HpSeries { get; }
        public abstract int ShieldSeries { get; }
        public abstract int ClassType { get; }

        public abstract double CriticalRate { get; }
        public abstract double CriticalDamageRate { get; }            
        public abstract double DodgeRate { get; }

        /// <summary>
        /// Critical and dodge rolls use separate generator instances, and the GetRandom methods
        /// pass min and max straight to them.
        /// </summary>
        private DelusionPrivateRandomGen random_critical = new DelusionPrivateRandomGen();
        private DelusionPrivateRandomGen random_dodge = new DelusionPrivateRandomGen();

        public double GetRandomDodge(int min, int max)
        {
            return this.random_dodge.get(min, max);
        }

        public double GetRandomCritical(int min, int max)
        {
            return this.random_critical.get(min, max);
        }

        public virtual double GetCriticalRateForView()
        {
            // View values add the item-option bonus for the matching effect type to the base rate,
            // so they rely on the same revision-stamped cache.
            return CriticalRate + GetItemOptionStat((int)SkillConstant.STATUS_EFFECT_TYPE.INCREASE_CRITICAL_RATE);
        }

        public virtual double GetCriticalDamageRateForView()
        {
            return CriticalDamageRate + GetItemOptionStat((int)SkillConstant.STATUS_EFFECT_TYPE.INCREASE_CRITICAL_DAMAGE_RATE);
        }

        public virtual double GetDodgeRateForView()
        {
            return DodgeRate + GetItemOptionStat((int)SkillConstant.STATUS_EFFECT_TYPE.INCREASE_DODGE_RATE);
        }

        public abstract int GetRefID();
		public abstract GarriNex.Field.FieldStatusEffectManager GetEffectMgr();
        
        /// <summary>
        /// Any petrification result in the batch disables all selected skills, and removing any
        /// petrification result re-enables all of them, whether or not another petrification effect
        /// is still active.
        /// </summary>
        public void OnAddStatusEffectResult(List<StatusEffectResult> status_effect_results)
        {
            foreach (StatusEffectResult ser in status_effect_results)
            {
                if (ser.petrification)
                {
                    foreach (SkillActive sa in this.GetSelectedSkills())
                    {
                        sa.SetEnable(false);
                    }
                }
            }
        }

        public void OnRemoveStatusEffectResult(List<StatusEffectResult> status_effect_results)
        {
            foreach (StatusEffectResult ser in status_effect_results)
            {
                if (ser.petrification)
                {
                    foreach (SkillActive sa in this.GetSelectedSkills())
                    {
                        sa.SetEnable(true);
                    }
                }
            }
        }

        public virtual SkillActive GetLeaderSkill()
        {
            return null;
        }
    }
}
