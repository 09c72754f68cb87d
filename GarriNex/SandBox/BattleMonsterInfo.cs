/*
 * Holds one monster's battle state: stats scaled from its reference record and level, its skills,
 * and its choice of the next attack. Parse looks up the record and derives hp, shield and attack
 * through PrepareMonsterDataByLevel. It then builds up to five MonsterSkill entries plus an event
 * skill, and loads the AI records. ReserveNextAttackSkill first continues or picks an AI action,
 * then falls back to a weighted draw over ready skills, and sets RemainAttackTurn from the chosen
 * skill's lead turn. ProceedAttackTurn counts that value down, and position, hit and effect
 * queries go to the linked FieldMonster.
 */
using UnityEngine;
using System.Collections.Generic;
using GarriNex;
using GarriNex.Field;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class BattleMonsterInfo : BattleObject
    {
        /// <summary>
        /// Skills in slot order 1 to 5, with slots whose record id is 0 left out, so a list index
        /// can differ from slot_id; AI params and GetMonsterSkillAt index this list, not slots.
        /// </summary>
        private List<MonsterSkill> monster_skills = new List<MonsterSkill>();
        private RefMonster.RefMonster_Record ref_data = new RefMonster.RefMonster_Record();

        private sec_int _slot_id = 0;
        /// <summary>
        /// Turns left before the reserved skill fires; set from the skill's lead turn, shifted by
        /// cooldown penalties and counted down by ProceedAttackTurn.
        /// </summary>
        private sec_int _remain_attack_turn = 0;
        private sec_int _revive_count = 0;

        private bool has_ai;
        /// <summary>
        /// Records with pattern_seq below 10; each tests a condition and, when met, names an action
        /// through its param2.
        /// </summary>
        private MonsterAI[] ai_conditions;
        /// <summary>
        /// Records with pattern_seq 10 or more; chosen by exact pattern_seq or by weighted draw.
        /// </summary>
        private MonsterAI[] ai_actions;
        /// <summary>
        /// Sum of weighted_value over ai_actions, which sets the range of the weighted action draw.
        /// </summary>
        private sec_int ai_action_weight_total;
        /// <summary>
        /// Action whose skill list is being walked; kept across reservations until it completes or
        /// yields no skill.
        /// </summary>
        private MonsterAI ai_cur_action;

        private sec_int _max_hp;
        private sec_int _max_shield;
        private sec_int _level;
        private sec_int _attack_min;
        private sec_int _attack_max;
        private sec_double _critical_rate;
        private sec_double _critical_damage_rate;
        private sec_int _defense;
        private sec_double _dodge_rate;
        private sec_double _double_turn_rate;
        /// <summary>
        /// Skill picked by the last reservation; OnAttack reads its SkillActive, so a reservation
        /// must exist before a cooldown penalty arrives.
        /// </summary>
        private MonsterSkill _reserved_attack_skill;
        public BattleMonsterInfo()
        {
            
        }

        /// <summary>
        /// Rebuilds from the other monster's ref id, slot and level through Parse, so current hp,
        /// shield, turn counters and skill cooldowns are not carried over, and the copy gets new
        /// MonsterSkill objects.
        /// </summary>
        public BattleMonsterInfo(BattleMonsterInfo b)
        {
            JsonDic monster_info = new JsonDic();
            monster_info.Add("monster_ref_id", (double)b.ref_data.ref_id);
            monster_info.Add("slot_id", (double)b.SlotId);
            Parse(monster_info, b.Level);
        }

        /// <summary>
        /// Builds a level 1 monster from its reference record.
        /// </summary>
        public BattleMonsterInfo(int ref_id, int slot_id)
        {
            JsonDic monster_info = new JsonDic();
            monster_info.Add("monster_ref_id", (double)ref_id);
            monster_info.Add("slot_id", (double)slot_id);

            Parse(monster_info, 1);
        }

        public BattleMonsterInfo(int ref_id, int slot_id, int level, int max_hp, int max_shield)
        {
            JsonDic monster_info = new JsonDic();
            monster_info.Add("monster_ref_id", (double)ref_id);
            monster_info.Add("slot_id", (double)slot_id);
            Parse(monster_info, level);
            // Replaces the level-derived hp and shield; the chained assignment stores _max_shield
            // before the Shield setter clamps, so the full given shield is kept.
            _hp = _max_hp = (sec_int)max_hp;
            Shield = _max_shield = (sec_int)max_shield;
        }


        public override string ObjType
        {
            get
            {
                return "m";
            }
        }

        public override int HpSeries
        {
            get
            {
                return ref_data.attribute;
            }
        }

        public override int ShieldSeries
        {
            get
            {
                return ref_data.attribute;
            }
        }
        public override int ClassType
        {
            get
            {
                return ref_data.class_type;
            }
        }

        private MonsterSkill event_skill;
        public MonsterSkill EventSkill
        {
            get { return event_skill; }
        }

        private FieldMonster _field_monster = null;
        public FieldMonster FieldMonster
        {
            get { return _field_monster; }
        }

        public override void UnlinkFieldObject()
        {
            _field_monster = null;
        }

        public int RefId
        {
            get { return ref_data.ref_id; }
        }

        public string Resource
        {
            get { return ref_data.resource; }
        }

        public bool ShowSkillDescMob
        {
            get
            {
                return IsBossMob || IsRaidMob || IsChallengeModeMob;
            }
        }

        public bool IsBossMob
        {
            get
            {
                return ref_data.type == 11;
            }
        }

        public bool IsRaidMob
        {
            get
            {
                switch(ref_data.type)
                {
                    case 31: case 32: case 33: case 34:
                        return true;
                }

                return false;
            }
        }

        public bool IsChallengeModeMob
        {
            get
            {
                return ref_data.type == 51;
            }
        }

        public int SlotId
        {
            get { return _slot_id; }
        }

        public int MonsterType
        {
            get { return ref_data.type; }
        }

        public int AttackMin
        {
            get { return _attack_min; }
        }

        public int AttackMax
        {
            get { return _attack_max; }
        }

        public override double CriticalRate
        {
            get { return _critical_rate; }
        }

        public override double CriticalDamageRate
        {
            get { return _critical_damage_rate; }
        }

        public int Defense
        {
            get { return _defense; }
        }

        public override double DodgeRate
        {
            get { return _dodge_rate; }
        }

        public double DoubleTurnRate
        {
            get { return _double_turn_rate; }
        }

        public int Attribute
        {
            get { return ref_data.attribute; }
        }

        public int Level
        {
            get { return _level; }
        }

        public int RemainAttackTurn
        {
            get { return _remain_attack_turn; }
            set
            {
                // Negative values clamp to 0, so decrementing past zero leaves 0.
                _remain_attack_turn = System.Math.Max(0, value);
                ++revision;
            }
        }

        public int ReviveCount
        {
            get { return _revive_count; }
            set
            {
                _revive_count = value;
                ++revision;
            }
        }

        /// <summary>
        /// These field-object queries dereference _field_monster, so they need SetFieldMonster
        /// first and cannot be used after UnlinkFieldObject.
        /// </summary>
        public override Vector3 GetHitPosition()
        {
            return _field_monster.GetHitPosition();
        }

        public override Vector3 GetPosition()
        {
            return _field_monster.transform.position;
        }

        public override Transform GetTransform()
        {
            return _field_monster.transform;
        }

        public override Transform GetHitDummy()
        {
            return _field_monster.GetHitDummy();
        }

        public override float GetHitAniLength()
        {
            return _field_monster.GetHitAniLength();
        }

        public override int GetRefID()
        {
            return ref_data.ref_id;
        }

        public override FieldStatusEffectManager GetEffectMgr()
        {
            return _field_monster.GetComponent<FieldStatusEffectManager>();
        }

        public string[] GetCurAttackExpressReplaceEff()
        {
            return _field_monster.GetCurAttackExpressReplaceEff();
        }

        public override int Shield
        {
            get { return _shield; }
            set
            {
                // Shield is clamped to 0..max shield, where GetMaxShield returns _max_shield,
                // so raising max shield must come before raising shield.
                _shield = System.Math.Max(0, System.Math.Min(value, GetMaxShield()));
                ++revision;
            }
        }

        public override int ShieldMax
        {
            get { return _max_shield; }
            // Changing the max does not re-clamp the current shield; only the Shield setter
            // clamps.
            set { _max_shield = value; ++revision; }
        }

        public override void OffsetShield(int shield_to_offset)
        {
            Shield += shield_to_offset;
        }

        public override void OffsetShieldMax(int shield_to_offset)
        {
            ShieldMax += shield_to_offset;
        }

        /// <summary>
        /// Includes passives; only entries with skill id 0 are left out.
        /// </summary>
        public override SkillActive[] GetSelectedSkills()
        {
            List<SkillActive> sal = new List<SkillActive>();
            foreach (MonsterSkill ms in monster_skills)
            {
                if (ms.skill_id == 0)
                    continue;

                sal.Add(ms.skill_active);
            }

            return sal.ToArray();
        }

        public void SetFieldMonster(FieldMonster field_monster)
        {
            _field_monster = field_monster;
            // Also caches the transform in the inherited _obj_tr.
            _obj_tr = _field_monster.transform;
        }

        public override void InitBattle()
        {
            // Passives are rebuilt, then the series manager is reseeded with current shield and
            // hp; ShieldSeries and HpSeries both return the record's attribute, so both entries
            // carry the same series value.
            base.InitBattle();
            InitPassiveSkills();

            battle_series_manager.Clear();
            battle_series_manager.Add(0, ShieldSeries, Shield);
            battle_series_manager.Add(0, HpSeries, Hp);
        }

        private void InitPassiveSkills()
        {
            passive_skills.Clear();
            MonsterSkill[] skills = GetMonsterSkills();
            foreach(MonsterSkill s in skills)
            {
                if(s.IsPassive())
                {
                    passive_skills.Add(s.GetSkillActive());
                    Debug.Log("monster passive is registered! - " + s.GetSkillActive().GetSkillID());
                }
            }
        }

        public override int GetMaxHp()
        {
            return _max_hp;
        }

        public override int GetMaxShield()
        {
            return _max_shield;
        }

        public override void OnAttack(AttackResultData ard)
        {
            base.OnAttack(ard);
            // A nonzero penalty is either blocked by the reserved skill, marking the result
            // immune, or shifts the remaining turns with a floor of 1. Example: 2 turns left and a
            // penalty of -3 give -1, which the setter clamps to 0, and the next line raises it to
            // 1; a penalty of +2 on 1 turn gives 3.
            if(ard.CoolTimePenalty != 0)
            {
                if(_reserved_attack_skill.skill_active.IsAgainstCooltimePenalty())
                {
                    ard.Immunity = true;
                    return;
                }

                RemainAttackTurn += (int)ard.CoolTimePenalty;
                RemainAttackTurn = System.Math.Max(RemainAttackTurn, 1);
            }
        }

        public override void Hit(int damage, int shield_damage, AttackResultData ard, bool last_hit)
        {
            _field_monster.Hit(damage, shield_damage, last_hit);
        }

        public override void FakeHit()
        {
            _field_monster.Start_Hit();
        }

        /// <summary>
        /// Raises the level by one, rescales stats, refills hp and shield to the new maxima,
        /// reseeds the series manager as InitBattle does, and clears status effect results;
        /// passives are not rebuilt here.
        /// </summary>
        public void ReviveInChallengeMode()
        {
            ++_level;
            PrepareMonsterDataByLevel((int)_level);
            Hp = GetMaxHp();
            Shield = GetMaxShield();

            battle_series_manager.Clear();
            battle_series_manager.Add(0, ShieldSeries, Shield);
            battle_series_manager.Add(0, HpSeries, Hp);

            ClearStatusEffectResults();
        }
        public MonsterSkill GetReservedSkill()
        {
            return _reserved_attack_skill;
        }

        public void ReduceShield(int shield)
        {
            Shield -= shield;
            if(Shield < 0)
            {
                Shield = 0;
            }
        }

        public void ReduceHp(int damage)
        {
            Hp -= damage;
        }

        public float GetHpRatio()
        {
            // Returns 0 when max hp is 0 or less, which avoids dividing by zero; 750 of 1000 gives
            // 0.75. MonsterAI.CheckCondition compares this ratio to its threshold.
            if (0 >= GetMaxHp())
            {
                return 0f;
            }

            return (float)Hp / GetMaxHp();
        }

        public float GetShieldRatio()
        {
            // Same zero guard as GetHpRatio, applied to shield.
            if (0 >= GetMaxShield())
            {
                return 0f;
            }

            return (float)Shield / GetMaxShield();
        }


        public RefMonster.RefMonster_Record GetRefData()
        {
            return ref_data;
        }

        public string GetName()
        {
            return RefGameText.GetName(ref_data.ref_id);
        }

        public string GetLevelText()
        {
            return "Lv." + Level;
        }

        public MonsterSkill[] GetMonsterSkills()
        {
            List<MonsterSkill> sl = new List<MonsterSkill>();

            foreach (MonsterSkill ms in monster_skills)
            {
                if (ms.skill_id == 0)
                    continue;

                sl.Add(ms);
            }

            return sl.ToArray();
        }

        public MonsterSkill GetMonsterSkillAt(int index)
        {
            // Any index at or past the end falls back to the first skill; AI params are 1-based
            // and arrive here as param minus 1.
            if(index >= monster_skills.Count)
            {
                return monster_skills[0];
            }

            return monster_skills[index];
        }

        /// <summary>
        /// Reserves the skill at index, or the first when index is out of range, with no AI or
        /// cooldown checks.
        /// </summary>
        public void ReserveNextAttackSkill_BattleTest(int index)
        {
            _reserved_attack_skill = monster_skills[0];
            if(index < monster_skills.Count)
            {
                _reserved_attack_skill = monster_skills[index];
            }

            RemainAttackTurn = _reserved_attack_skill.skill_active.GetAttackLeadTurn();
        }

        public void ReserveNextAttackSkill()
        {
            // Clearing first lets the AI try, then the weighted cooldown-aware pick runs when AI
            // is absent or yields nothing; if still nothing is found it logs and leaves
            // RemainAttackTurn unchanged.
            _reserved_attack_skill = null;

            if (has_ai)
            {
                PickSkill_AI();
            }

            if (_reserved_attack_skill == null)
            {
                PickSkill_NoneAI();
            }

            if (_reserved_attack_skill == null)
            {
                Debug.LogError("cannot reserve skill : " + ref_data.ref_id);
                return;
            }

            RemainAttackTurn = _reserved_attack_skill.skill_active.GetAttackLeadTurn();
        }

        public bool PickAIAction_ByCondition()
        {
            ai_cur_action = null;

            // Conditions are tested in table order and the first one met decides the pattern
            // through its param2.
            foreach(MonsterAI act in ai_conditions)
            {
                if(act.CheckCondition())
                {
                    ai_cur_action = PickAIAction_ByPatternSeq(act.ref_data.param2);
                    break;
                }
            }

            if(ai_cur_action == null)
            {
                ai_cur_action = PickAIAction_ByPatternSeq(0); //if none of condition is satisfied(or no condition exist,) the default AI is executed.(patter_seq 0)
            }

            return !(ai_cur_action == null);
        }

        public MonsterAI PickAIAction_ByPatternSeq(int pattern_seq)
        {
            MonsterAI act = null;
            // A positive pattern_seq picks the first action with exactly that sequence, and
            // InitAction restarts its skill list.
            if (pattern_seq > 0)
            {
                foreach (MonsterAI a in ai_actions)
                {
                    if (a.ref_data.pattern_seq == pattern_seq)
                    {
                        act = a;
                        act.InitAction();
                        break;
                    }
                }
            }


            if (act == null)
            {
                // On 0 or no match each action owns a band as wide as its weight: weights 3, 5 and
                // 2 give bands 0-2, 3-7 and 8-9, so pos 4 picks the second. With no actions, null
                // is returned.
                int pos = Util.IntRandom(0, (int)ai_action_weight_total - 1);
                int sum = 0;
                foreach (MonsterAI a in ai_actions)
                {
                    if (pos < sum + a.ref_data.weighted_value)
                    {
                        act = a;
                        act.InitAction();
                        break;
                    }

                    sum += a.ref_data.weighted_value;
                }
            }
            return act;
        }

        public void PickSkill_Event(int battle_turn_count)
        {
        }

        public void PickSkill_AI()
        {
            // The action in progress is reused across calls, so one action spans several
            // reservations before a new one is drawn.
            if(ai_cur_action == null)
            {
                if(!PickAIAction_ByCondition())
                {
                    return;
                }
            }

            if(ai_cur_action == null)
            {
                return;
            }

            _reserved_attack_skill = ai_cur_action.GetNextSkill();
            if (_reserved_attack_skill == null)//몬스터는 늘 스킬이 있음
                ai_cur_action = null;
            else if (ai_cur_action.IsActionCompleted())//액션이 끝나면 다시 액션을 뽑음(인덱스 리셋 필요)
                ai_cur_action = null;
        }

        public void PickSkill_NoneAI()
        {
            // pick_sum covers only skills whose cooldown is over, while total_weight covers every
            // non-passive skill for the fallback. Example: weights 4 and 6 with only the second
            // ready draw within 0-5 and always pick it; with neither ready, 0-9 gives 0-3 to the
            // first and 4-9 to the second.
            int pick_sum = 0;
            int total_weight = 0;
            List<MonsterSkill> msl = new List<MonsterSkill>();
            foreach(MonsterSkill ms in monster_skills)
            {
                if (ms.IsPassive())
                    continue;

                total_weight += ms.weight;

                if (ms.skill_active.IsCoolTimeOver())
                {
                    msl.Add(ms);
                    pick_sum += ms.weight;
                }
            }

            if(msl.Count > 0)
            {
                int pos = Util.IntRandom(0, pick_sum - 1);
                int sum = 0;
                foreach (MonsterSkill ms in msl)
                {
                    if(pos < sum + ms.weight)
                    {
                        _reserved_attack_skill = ms;
                        break;
                    }

                    sum += ms.weight;
                }
            }
            else
            {
                // When no skill is ready, every non-passive weight forms the range, and passives
                // are skipped so they never take a band.
                int pos = Util.IntRandom(0, total_weight - 1);
                int sum = 0;
                foreach(MonsterSkill ms in monster_skills)
                {
                    if (ms.IsPassive())
                        continue;

                    if(pos < sum + ms.weight)
                    {
                        _reserved_attack_skill = ms;
                        break;
                    }

                    sum += ms.weight;
                }
            }
        }

        public void ProceedAttackTurn()
        {
            // The setter keeps the count at 0 or above; every listed skill, passive or not, then
            // advances its turn state.
            RemainAttackTurn--;
            foreach(MonsterSkill ms in monster_skills)
            {
                ms.skill_active.UpdateTurn();
            }
        }

        public void Parse(JsonDic monster_info, int monster_level)
        {
            int ref_id = monster_info.GetInt("monster_ref_id");

            RefMonster _ref = RefData.GetInstance().GetRefTableData("ref_monster") as RefMonster;
            // On a missing ref id it logs and returns with slot, level, stats and skills left
            // unset. Stats are derived before skills and AI are built.
            if (!_ref._table_data.TryGetValue(ref_id, out ref_data))
            {
                Debug.LogError("There is no monster data for ref_id : " + ref_id);
                return;
            }

            _slot_id = monster_info.GetInt("slot_id");
            _level = monster_level;
            PrepareMonsterDataByLevel(_level);

            // Slots 1 to 5 are added in order. The event skill exists only when slot 1 is filled,
            // and it takes slot 6 and slot 1's weight.
            if(ref_data.skill_id1 != 0)
            {
                monster_skills.Add(new MonsterSkill(this, 1, ref_data.skill_id1, ref_data.weighted_value1));
                event_skill = new MonsterSkill(this, 6, 361005, ref_data.weighted_value1);
            }

            if (ref_data.skill_id2 != 0)
            {
                monster_skills.Add(new MonsterSkill(this, 2, ref_data.skill_id2, ref_data.weighted_value2));
            }

            if (ref_data.skill_id3 != 0)
            {
                monster_skills.Add(new MonsterSkill(this, 3, ref_data.skill_id3, ref_data.weighted_value3));
            }

            if (ref_data.skill_id4 != 0)
            {
                monster_skills.Add(new MonsterSkill(this, 4, ref_data.skill_id4, ref_data.weighted_value4));
            }

            if (ref_data.skill_id5 != 0)
            {
                monster_skills.Add(new MonsterSkill(this, 5, ref_data.skill_id5, ref_data.weighted_value5));
            }

            PrepareMonsterAI();
            PrepareEventSkill();
            ++revision;
        }

        private void PrepareMonsterDataByLevel(int adjusted_level)
        {
            double d_hp = ref_data.hp;
            double d_shield = ref_data.shield;
            double d_hp_shield = d_hp + d_shield;
            double d_attack_max = ref_data.attack_max;
            double cur_perf = GetPerf(adjusted_level);
            // keyDamageAdj works out to sqrt(hp_shield / attack_max * perf) and keyDamageAdj1 to
            // sqrt(attack_max / hp_shield * perf), so their product is perf; hp plus shield 400,
            // attack 100 and perf 1 give 2 and 0.5.
            double keyDamageAdj = d_hp_shield / System.Math.Pow(d_hp_shield * d_attack_max, 0.5d) * System.Math.Pow(cur_perf, 0.5d);
            double monster_hp_shield = RefBalance.GetInstance().Get(EncryptUtil.FromXor("RkRPe01T")) + RefBalance.GetInstance().Get(EncryptUtil.FromXor("RkRPe1ZT")) + (keyDamageAdj - 1) * RefBalance.GetInstance().Get(EncryptUtil.FromXor("RkRPe01TTUtA"));

            // The pool is split in the record's hp:shield proportion: record hp 300 and shield 100
            // with a pool of 2000 give 1500 hp and 500 shield. Fields are set directly because the
            // Shield setter would clamp to the old max shield.
            _hp = (sec_int)(int)(monster_hp_shield * (d_hp / (d_hp + d_shield)));
            _shield = (sec_int)(int)(monster_hp_shield * (d_shield / (d_hp + d_shield)));

            double keyDamageAdj1 = d_attack_max / System.Math.Pow(d_hp_shield * d_attack_max, 0.5d) * System.Math.Pow(GetPerf(adjusted_level), 0.5d);
            _attack_min = (sec_int)(int)(RefBalance.GetInstance().Get(EncryptUtil.FromXor("RkRPe0RXUA=="))
                + (keyDamageAdj1 - 1) * RefBalance.GetInstance().Get(EncryptUtil.FromXor("RkRPe0RXUExNRw==")));

            _attack_max = _attack_min;

            _critical_rate = ref_data.critical_rate;
            _critical_damage_rate = ref_data.critical_damage_rate;
            _defense = ref_data.defense;
            _dodge_rate = ref_data.dodge_rate;
            _double_turn_rate = ref_data.double_turn_rate;

            // A non-positive hp is replaced by a fixed value before it becomes max hp; shield gets
            // no such floor.
            if (_hp <= 0)
                _hp = 100000;

            // Maxima follow whatever this call derived, so rescaling by level also resets them.
            _max_hp = _hp;
            _max_shield = _shield;
            ++revision;
        }

        private double GetPerf(int monster_level)
        {
            return RefPerf.GetInstance().GetMonster(monster_level, ref_data.type);
        }

        private void PrepareMonsterAI() //몬스터가 자신의 AI를 가지게 된다..
        {
            List<RefMonsterAi.RefMonsterAi_Record> ms_ai = RefMonsterAi.GetMonsterAi(ref_data.ref_id);
            // Without AI records, has_ai stays false and the AI arrays stay unset, so only the
            // weighted skill pick runs.
            if(ms_ai == null)
            {
                has_ai = false;
                return;
            }

            has_ai = true;

            List<MonsterAI> _ai_conditions = new List<MonsterAI>();
            List<MonsterAI> _ai_actions = new List<MonsterAI>();
            ai_action_weight_total = 0;
            foreach(RefMonsterAi.RefMonsterAi_Record air in ms_ai)
            {
                MonsterAI ma = new MonsterAI(this, air);
                if (air.pattern_seq < 10)
                {
                    _ai_conditions.Add(ma);
                }
                else
                {
                    _ai_actions.Add(ma);
                    ai_action_weight_total += air.weighted_value;
                }
            }

            ai_conditions = _ai_conditions.ToArray();
            ai_actions = _ai_actions.ToArray();
        }

        private void PrepareEventSkill()
        {
        }
    }
}
