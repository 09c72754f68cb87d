/*
 * Models one guardian as a battle object: it holds server-supplied progress values (level, exp,
 * enchant state), looks them up in reference tables, and derives its stats, cost, skills and rune
 * slots from the rows it finds. Parse or one of the Make helpers fills the state. RefId must be
 * set before Level and SetSkillActive, because both read the guardian row that RefId loads. Every
 * setter and slot change bumps revision, and GetItemOptionSkills uses revision to drop its
 * per-type cache. Battle position and effect calls go through the FieldGuardian linked by
 * SetFieldGuardian, and static helpers at the end map numbers to text keys and icons and decide
 * which growth actions are allowed.
 */
namespace GarriNex.SandBox
{
    using TelteLor;
    using TelteLor.MiniJSON;
    using TelteLor.UI;
    using GarriNex.Field;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class Guardian : BattleObject
    {
        // Guardian usage types, as RefGuardian.UsageType.
        public static class GuardianUsageType { public const int Event = RefGuardian.UsageType.Event, RuneShared = RefGuardian.UsageType.RuneShared; }
        /// <summary>
        /// Mirrors the selling usage value from RefGuardian.UsageType under a second name.
        /// </summary>
        public static class USE_TYPE { public const int SELLING = RefGuardian.UsageType.SELLING; }

        /// <summary>
        /// Highest grade; CanEvolution and CanFusion allow their action only below it.
        /// </summary>
        public const int LastGuardianGrade = 6;
        /// <summary>
        /// Level ceiling before the exceed levels: GetCost charges exceed cost only above it, and
        /// CanGarrinexBy refuses from it upward when the guardian_evolve patch is on.
        /// </summary>
        public const int Guardian_Common_MaxLevel = 20;
        private sec_long _guardian_uid = 0L;
        /// <summary>
        /// Not read or written anywhere else in this class.
        /// </summary>
        public bool confirmed_guardian = false;
        private sec_int _ref_id = 0;
        private sec_int _level = 0;
        private sec_int _max_level = 0;
        private sec_long _exp = 0L;
        private sec_int _enchanted_level = 0;
        private sec_int _max_enchantable_level = 0;
        private sec_int _enchant_point = 0;
        /// <summary>
        /// Row loaded by the RefId setter; most getters dereference it, so they need RefId to have
        /// been set first.
        /// </summary>
        private RefGuardian.RefGuardian_Record _ref_guardian_data;
        private RefGuardianGradeInfo.RefGuardianGradeInfo_Record _ref_guardian_grade_info_data;
        /// <summary>
        /// Curve row for the current level; the Level setter replaces it, and it supplies
        /// perf_level and the current level's require_exp.
        /// </summary>
        private RefGuardianGarrinexCurve.RefGuardianGarrinexCurve_Record _ref_guardian_garrinex_curve_data;
        /// <summary>
        /// Curve row for the next level, or null when none exists; GetNextLevelExp and
        /// GetRemainExpToNextLevel treat null as being at the top of the curve.
        /// </summary>
        private RefGuardianGarrinexCurve.RefGuardianGarrinexCurve_Record _ref_guardian_garrinex_curve_data_next;
        private FieldGuardian _field_guardian;
        private PlayerCharacter _owner_pc;
        /// <summary>
        /// The five keys are decoded from their stored form on first use and then cached in these
        /// statics, which all instances share; they name RefBalance entries read by the
        /// level-increment formulas.
        /// </summary>
        private static string static_key_1;
        private static string static_key_2;
        private static string static_key_3;
        private static string static_key_4;
        private static string static_key_5;
        /// <summary>
        /// Skills keyed by slot 1 to 4, one per non-zero skill_id in the guardian row; slot 1 is
        /// the leader skill.
        /// </summary>
        private Dictionary<int, SkillActive> _guardian_skills = new Dictionary<int, SkillActive>();
        /// <summary>
        /// A slot key with a null value is an open but empty slot, and a missing key is a slot that
        /// is not open; GetFirstEmptyEquipSlot, IsLockEquipItemSlot and IsRemainLockedSlot all rely
        /// on this difference.
        /// </summary>
        private Dictionary<short, GameItem> _guardian_equip_slot = new Dictionary<short, GameItem>();

        public override string ObjType
        {
            // Short type tag this battle object reports to the base class.
            get { return "g"; }
        }

        public override int HpSeries
        {
            // Both HP and shield series use the guardian's type value from its row.
            get { return GetGuardianType(); }
        }
        public override int ShieldSeries
        {
            get { return GetGuardianType(); }
        }

        public override int ClassType
        {
            get { return GetGuardianClassType(); }
        }

        /// <summary>
        /// Each setter below stores the value and bumps revision, so any change invalidates the
        /// item option skill cache.
        /// </summary>
        public long GuardianUid
        {
            set
            {
                _guardian_uid = value;
                revision++;
            }
            get
            {
                return _guardian_uid;
            }
        }
        public int MaxLevel
        {
            set
            {
                _max_level = value;
                revision++;
            }
            get
            {
                return _max_level;
            }
        }
        public long Exp
        {
            set
            {
                _exp = value;
                revision++;
            }
            get
            {
                return _exp;
            }
        }
        public int EnchantedLevel
        {
            set
            {
                _enchanted_level = value;
                revision++;
            }
            get
            {
                return _enchanted_level;
            }
        }
        public int MaxEnchantableLevel
        {
            set
            {
                _max_enchantable_level = value;
                revision++;
            }
            get
            {
                return _max_enchantable_level;
            }
        }
        public int EnchantPoint
        {
            set
            {
                _enchant_point = value;
                revision++;
            }
            get
            {
                return _enchant_point;
            }
        }
        public int UsageType { get { return _ref_guardian_data.usage_type; } }
        public override double CriticalRate { get { return _ref_guardian_data.critical_rate; } }
        public override double CriticalDamageRate { get { return _ref_guardian_data.critical_damage_rate; } }
        public override double DodgeRate { get { return 0; } }

        public int RefId
        {
            set
            {
                _ref_id = value;
                // Dictionary.TryGetValue writes null into the out field when the key is missing,
                // so a bad id clears any row loaded earlier before the error is logged.
                if (RefGuardian.GetInstance()._table_data.TryGetValue(_ref_id, out _ref_guardian_data) == false)
                {
                    Debug.LogError("reference data is invalid! : ref_id - " + _ref_id + ", guardian_uid - " + GuardianUid);
                    return;
                }
                // The grade info table is keyed by byte, so the grade goes through int and then
                // byte.
                if (RefGuardianGradeInfo.GetInstance()._table_data.TryGetValue((byte)(int)_ref_guardian_data.grade, out _ref_guardian_grade_info_data) == false)
                {
                    Debug.LogError("reference(grade) data is invalid! - ref_id : " + _ref_id + ", grade : " + _ref_guardian_data.grade + ", guardian_uid : " + GuardianUid);
                    return;
                }

                revision++;
            }
            get
            {
                return _ref_id;
            }
        }
        public int Level
        {
            set
            {
                _level = value;
                // The curve row is found by "garrinex_type:level". RefId must be set first, because
                // the key reads _ref_guardian_data. On a miss the previous row stays and revision
                // is not bumped.
                if (RefGuardianGarrinexCurve.GetInstance()._table_data.TryGetValue(_ref_guardian_data.garrinex_type + ":" + _level, out _ref_guardian_garrinex_curve_data) == false)
                {
                    Debug.LogError("reference data is invalid! : ref_id - " + _ref_id + ", garrinex_type - " + _ref_guardian_data.garrinex_type + ", level - " + _level + ", guardian_uid - " + GuardianUid);
                    return;
                }
                // Cleared first so that a level with no following row ends up with null here,
                // which marks the top of the curve.
                _ref_guardian_garrinex_curve_data_next = null;
                if (RefGuardianGarrinexCurve.GetInstance()._table_data.TryGetValue(_ref_guardian_data.garrinex_type + ":" + (_level + 1), out _ref_guardian_garrinex_curve_data_next) == false)
                {//최대레벨일 수 있다.
                }

                revision++;
            }
            get
            {
                return _level;
            }
        }

        public void SetFieldGuardian(FieldGuardian field_guardian)
        {
            _field_guardian = field_guardian;
            // Also stores the field object's transform in the base class's _obj_tr.
            _obj_tr = field_guardian.transform;
        }

        public override void UnlinkFieldObject()
        {
            _field_guardian = null;
        }

        /// <summary>
        /// This and the following position getters need a linked field guardian; after
        /// UnlinkFieldObject the field is null.
        /// </summary>
        public override Vector3 GetHitPosition()
        {
            return _field_guardian.GetHitPosition();
        }

        public override Vector3 GetPosition()
        {
            return _field_guardian.transform.position;
        }

        public override Transform GetTransform()
        {
            return _field_guardian.transform;
        }

        public override Transform GetHitDummy()
        {
            return _field_guardian.transform;
        }

        public override float GetHitAniLength()
        {
            return 0;
        }

        /// <summary>
        /// The setters here and in ShieldMax are empty, so shield is always recomputed from stats,
        /// enchant gain, rune options and ShieldTemporal, and damage never lowers it.
        /// </summary>
        public override int Shield
        {
            get
            {
                return GetGuardianShield();
            }
            set
            {

            }
        }
        public override int ShieldMax
        {
            get
            {
                return GetGuardianShield();
            }
            set
            {

            }
        }

        public override void OffsetShield(int shield_to_offset)
        {

        }

        public override void OffsetShieldMax(int shield_to_offset)
        {

        }

        /// <summary>
        /// Resets the temporary shield bonus that GetGuardianShield adds, so a new battle starts
        /// from the stat-derived value.
        /// </summary>
        public override void InitBattle()
        {
            base.InitBattle();
            ShieldTemporal = 0;
        }

        public override int GetMaxHp()
        {
            // Guardians report no HP; only the computed shield stands in for durability.
            return 0;
        }

        public override int GetMaxShield()
        {
            return GetGuardianShield();
        }

        public override void OnAttack(AttackResultData ard)
        {
            base.OnAttack(ard);

            //쿨타임 패널티 처리
            if (ard.CoolTimePenalty != 0)
            {
                foreach (var skill in GetSelectedSkills())
                {
                    if (ard.CoolTimePenaltyConditionTurn <= 0)
                    {
                        skill.OffsetCoolTime((int)(ard.CoolTimePenalty));
                    }
                    else
                    {
                        if (skill.IsPassive())
                        {
                            //해당사항없음
                        }
                        else
                        {
                            skill.ApplyCoolTimePenaltyConditionTurn((int)ard.CoolTimePenalty, ard.CoolTimePenaltyConditionTurn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Incoming hits change nothing on the guardian itself.
        /// </summary>
        public override void Hit(int damage, int shield_damage, AttackResultData ard, bool last_hit)
        {
        }

        public override void FakeHit()
        {

        }

        public override int GetRefID()
        {
            return _ref_guardian_data.ref_id;
        }

        public override FieldStatusEffectManager GetEffectMgr()
        {
            // The effect manager is a component on the linked field object, fetched on each call.
            return _field_guardian.GetComponent<FieldStatusEffectManager>();
        }


        public string[] GetCurAttackExpressReplaceEff()
        {
            return _field_guardian.GetCurAttackExpressReplaceEff();
        }

        public PlayerCharacter GetOwner() { return _owner_pc; }
        public void SetOwner(PlayerCharacter pc)
        {
            _owner_pc = pc;
        }


        /// <summary>
        /// perf_level comes from the current level's curve row, not from the guardian row;
        /// GetGuardianBaseAttack and GetGuardianBaseShield scale by it.
        /// </summary>
        public int GetPerfLevel()
        {
            return _ref_guardian_garrinex_curve_data.perf_level;
        }

        /// <summary>
        /// Returns 0 at level 1 or when the previous level's row is missing; GetExpRatio_PrevLevel
        /// reads 0 as "no previous level".
        /// </summary>
        public long GetPrevLevelExp()
        {
            RefGuardianGarrinexCurve.RefGuardianGarrinexCurve_Record data = null;
            if (Level > 1 && RefGuardianGarrinexCurve.GetInstance()._table_data.TryGetValue(_ref_guardian_data.garrinex_type + ":" + (Level - 1), out data))
            {
                return data.require_exp;
            }
            return 0;
        }

        public long GetNextLevelExp()
        {
            // At the top of the curve the current row's require_exp is returned, so GetExpRatio
            // sees equal bounds and reports 1.
            if (_ref_guardian_garrinex_curve_data_next == null)
            {
                return _ref_guardian_garrinex_curve_data.require_exp;
            }
            else
            {
                return _ref_guardian_garrinex_curve_data_next.require_exp;
            }
        }

        //다음 레벨까지 남은 경험치
        public long GetRemainExpToNextLevel()
        {
            // Returns 0 at the top of the curve; otherwise the target is the next row's cumulative
            // require_exp, so Exp is treated as a running total and not as progress within the
            // level.
            if (_ref_guardian_garrinex_curve_data_next == null)
            {
                return 0;
            }
            else
            {
                long next_level_exp = GetNextLevelExp();
                return next_level_exp - Exp;
            }
        }

        //현재 레벨에서 다음 레벨까지의 비율
        public float GetExpRatio(long cur_exp)
        {
            // A guardian at its cap shows a full bar even when the curve has further rows.
            if(MaxLevel == Level)
            {
                return 1.0f;
            }

            long cur_level_exp = _ref_guardian_garrinex_curve_data.require_exp;
            long next_level_exp = GetNextLevelExp();

            //보유경험치: 110, cur_level_exp: 100, next_level_exp: 300
            //비율: (110-100)/(300-100) => 10 / 200 => 5%

            if (cur_level_exp == next_level_exp)
            {
                return 1.0f;
            }
            // Clamping keeps the result in 0 to 1 even when cur_exp lies outside the level's
            // range, for example a preview exp above the next threshold.
            float ratio = (float)(cur_exp - _ref_guardian_garrinex_curve_data.require_exp) / (float)(next_level_exp - cur_level_exp);
            ratio = Mathf.Clamp(ratio, 0, 1);
            return ratio;
        }
        /// <summary>
        /// Progress from the previous level's threshold to the current one. Example: prev 100,
        /// current 300, cur_exp 250 gives 150 / 200 = 0.75. Equal thresholds give 1, and a previous
        /// value of 0 (level 1 or a missing row) gives 0.
        /// </summary>
        public float GetExpRatio_PrevLevel(long cur_exp)
        {
            long prev_level_exp = GetPrevLevelExp();
            long cur_level_exp = _ref_guardian_garrinex_curve_data.require_exp;

            if (prev_level_exp == cur_level_exp)
            {
                return 1.0f;
            }
            if (prev_level_exp == 0)
            {
                return 0;
            }
            float ratio = (float)(cur_exp - prev_level_exp) / (float)(cur_level_exp - prev_level_exp);
            ratio = Mathf.Clamp(ratio, 0, 1);
            return ratio;
        }
        public float GetExpRatio()
        {
            return GetExpRatio(Exp);
        }


        /// <summary>
        /// Builds a display guardian through Parse with uid 1, fixed level 20, max level 20 and
        /// enchanted level 5, whatever level and enchanted_level are passed.
        /// </summary>
        public void MakeForBook(int ref_id, int level, int enchanted_level)
        {
            JsonDic dic = new JsonDic();
            dic.Add("guardian_uid", 1.0);
            dic.Add("ref_id", (double)ref_id);
            dic.Add("level", 20.0);
            dic.Add("max_level", 20.0);
            dic.Add("exp", 0.0);
            dic.Add("enchanted_level", 5.0);
            dic.Add("max_enchantable_level", 0.0);
            dic.Add("enchant_point", 0.0);

            Parse(dic);
        }


        /// <summary>
        /// Builds a fresh level 1 guardian with a 1-level cap, no exp and no enchant, through the
        /// same Parse path.
        /// </summary>
        public void MakeForGhacha(int ref_id)
        {
            JsonDic dic = new JsonDic();
            dic.Add("guardian_uid", 1.0);
            dic.Add("ref_id", (double)ref_id);
            dic.Add("level", 1.0);
            dic.Add("max_level", 1.0);
            dic.Add("exp", 0.0);
            dic.Add("enchanted_level", 0.0);
            dic.Add("max_enchantable_level", 0.0);
            dic.Add("enchant_point", 0.0);

            Parse(dic);
        }

        /// <summary>
        /// Same as the other builders, except that the enchant cap is set equal to the passed
        /// enchanted_level, so CanEnchant in its non-patch branch reports false.
        /// </summary>
        public void MakeForTemp(int ref_id, int level, int max_level, int enchanted_level)
        {
            JsonDic dic = new JsonDic();
            dic.Add("guardian_uid", 1.0);
            dic.Add("ref_id", (double)ref_id);
            dic.Add("level", (double)level);
            dic.Add("max_level", (double)max_level);
            dic.Add("exp", 0.0);
            dic.Add("enchanted_level", (double)enchanted_level);
            dic.Add("max_enchantable_level", (double)enchanted_level);
            dic.Add("enchant_point", 0.0);

            Parse(dic);
        }

        /// <summary>
        /// The order matters: RefId loads the guardian row that the Level key and SetSkillActive
        /// both read, and SetSkillActive runs again on each Parse, rebuilding skills from the
        /// current row.
        /// </summary>
        public virtual void Parse(JsonDic dic)
        {
            if (dic == null)
            {
                Debug.LogError("item dic is null");
                return;
            }

            GuardianUid = dic.GetLong("guardian_uid");
            RefId = dic.GetInt("ref_id");
            Level = dic.GetInt("level");
            MaxLevel = dic.GetInt("max_level");
            Exp = dic.GetLong("exp");
            EnchantedLevel = dic.GetInt("enchanted_level");
            MaxEnchantableLevel = dic.GetInt("max_enchantable_level");
            EnchantPoint = dic.GetInt("enchant_point");

            SetSkillActive();
            // Equip slots are not cleared here; parsed slots overwrite matching keys through
            // AddItem, and when either array is absent the existing slots stay as they were.
            ParseEquipItem(dic);

            revision++;
        }

        private void ParseEquipItem(JsonDic dic)
        {
            var _guardians_equipslot_node_list = dic.GetArray("_guardians_equipslot");
            var _items_node_list = dic.GetArray("_items");
            if (_guardians_equipslot_node_list != null && _items_node_list != null)
            {
                // Items are indexed by uid first so the slot list can resolve them; two items with
                // the same uid make Dictionary.Add throw.
                Dictionary<long, GameItem> dic_equipItems = new Dictionary<long, GameItem>();
                foreach (JsonDic item_data in _items_node_list)
                {
                    if (item_data.GetLong("item_uid") == 0)
                    {//잠금해제된 슬롯
                        continue;
                    }

                    GameItem equipItem = new GameItem();
                    equipItem.ConfirmedItem = true;
                    equipItem.Parse(item_data);
                    dic_equipItems.Add(equipItem.ItemUid, equipItem);
                }

                // A slot whose item_uid is 0 is added with a null item, giving an open empty slot.
                // A non-zero uid with no matching item is logged and the slot is not added at all,
                // so it reads as not open.
                foreach (JsonDic item_data in _guardians_equipslot_node_list)
                {
                    short slot_index = (short)item_data.GetInt("slot_id");

                    GameItem equipItem = null;

                    long item_uid = item_data.GetLong("item_uid");
                    if (item_uid != 0 && dic_equipItems.TryGetValue(item_uid, out equipItem) == false)
                    {
                        Debug.LogError("can't find item!! item_uid : " + item_uid);
                        continue;
                    }
                    AddItem(slot_index, equipItem);
                }
            }
        }

        /// <summary>
        /// Does nothing when no guardian row is loaded. Zero skill ids leave their slot key out, so
        /// GetSkill returns null for that slot.
        /// </summary>
        public void SetSkillActive()
        {
            if (_ref_guardian_data != null)
            {
                _guardian_skills.Clear();
                if (_ref_guardian_data.skill_id1 != 0)
                {
                    _guardian_skills.Add(1, new SkillActive(this).MakeGuardianSkill((int)_ref_guardian_data.skill_id1));
                }
                if (_ref_guardian_data.skill_id2 != 0)
                {
                    _guardian_skills.Add(2, new SkillActive(this).MakeGuardianSkill((int)_ref_guardian_data.skill_id2));
                }
                if (_ref_guardian_data.skill_id3 != 0)
                {
                    _guardian_skills.Add(3, new SkillActive(this).MakeGuardianSkill((int)_ref_guardian_data.skill_id3));
                }
                if (_ref_guardian_data.skill_id4 != 0)
                {
                    _guardian_skills.Add(4, new SkillActive(this).MakeGuardianSkill((int)_ref_guardian_data.skill_id4));
                }
            }
        }

        public SkillActive GetSkill(int skill_slot_id)
        {
            SkillActive skill = null;
            if (_guardian_skills.TryGetValue(skill_slot_id, out skill) == false)
            {
                return null;
            }

            return skill;
        }

        /// <summary>
        /// The leader skill is always the one in slot 1, from skill_id1.
        /// </summary>
        public override SkillActive GetLeaderSkill()
        {
            return GetSkill(1);
        }

        public bool IsLeaderSkill(int ref_skill_id)
        {
            if (GetSkill(1) == null)
            {
                return false;
            }

            return GetSkill(1).GetSkillID() == ref_skill_id;
        }

        /// <summary>
        /// For a grade other than the current one, the row for that grade in the same evolution
        /// group is looked up and its skill_id1 is compared. A missing group or grade gives false.
        /// </summary>
        public bool IsEvolveLeaderSkill(int ref_skill_id, int grade)
        {
            if (grade != _ref_guardian_data.grade)
            {
                RefGuardian.RefGuardian_Record ref_guardian;
                Dictionary<int, RefGuardian.RefGuardian_Record> grade_origins;
                if (RefGuardian.GetInstance()._table_data_by_evolution_group.TryGetValue(_ref_guardian_data.evolution_group_id, out grade_origins) &&
                   grade_origins.TryGetValue(grade, out ref_guardian))
                {
                    return ref_guardian.skill_id1 == ref_skill_id;
                }
                return false;
            }
            else
            {
                return IsLeaderSkill(ref_skill_id);
            }
        }

        /// <summary>
        /// Returns a fresh array in the dictionary's enumeration order, so callers may change it
        /// freely.
        /// </summary>
        public override SkillActive[] GetSelectedSkills()
        {
            List<SkillActive> skillList = new List<SkillActive>(_guardian_skills.Values);
            return skillList.ToArray();
        }

        /// <summary>
        /// A change in revision clears the whole cache. Otherwise a type is built only on its first
        /// request, by making a skill from each option that every equipped rune returns for
        /// GetItemOptions(11) and keeping those whose first skill type matches. Empty slots are
        /// skipped.
        /// </summary>
        public override List<SkillActive> GetItemOptionSkills(int skill_type)
        {
            List<SkillActive> skills;
            if (item_option_skill_revision != revision || !item_option_skill_cache.ContainsKey(skill_type))
            {
                if (item_option_skill_revision != revision)
                {
                    item_option_skill_cache.Clear();
                }
                item_option_skill_revision = revision;
                skills = new List<SkillActive>();

                foreach (var skdata in _guardian_equip_slot)
                {
                    if (skdata.Value == null)
                    {
                        continue;
                    }
                    List<BattleItemOption> random_options = skdata.Value.GetItemOptions(11);
                    foreach (BattleItemOption option in random_options)
                    {
                        SkillActive sk = new SkillActive(this).MakeItemOptionSkill(option.value, option.level);
                        if (sk.GetSkillType1() == skill_type)
                        {
                            skills.Add(sk);
                        }
                    }
                }

                // The key can already be present here only when the cache was not cleared, so this
                // keeps the Add below from throwing on a duplicate key.
                if (item_option_skill_cache.ContainsKey(skill_type))
                {
                    item_option_skill_cache.Remove(skill_type);
                }
                item_option_skill_cache.Add(skill_type, skills);
            }
            else
            {
                skills = item_option_skill_cache[skill_type];
            }
            return skills;
        }

        /// <summary>
        /// Field 1 gives the final attack and field 2 the final shield; any other id is logged and
        /// gives -1.
        /// </summary>
        public int GetValueByField(int field_id)
        {
            int ret_val = -1;
            switch (field_id)
            {
                case 1: ret_val = GetGuardianAttack(); break;
                case 2: ret_val = GetGuardianShield(); break;
                default:
                    {
                        Debug.LogError("invalid field id : " + field_id);
                        break;
                    }
            }
            return ret_val;
        }

        public int GetGuardianType()
        {
            return _ref_guardian_data.type;
        }

        public int GetGuardianClassType()
        {
            return _ref_guardian_data.class_type;
        }

        public int GetGrade()
        {
            return _ref_guardian_data.grade;
        }

        /// <summary>
        /// The base cost is the row's cost. With guardian_evolve applied, the enchant cost for
        /// grade and enchanted level is added, and then above level 20 the exceed cost row replaces
        /// the running total. Example: base 10 plus enchant 5 gives 15, and at level 23 the row for
        /// exceed 3 sets the final value.
        /// </summary>
        public int GetCost()
        {
            int original_cost = (int)_ref_guardian_data.cost;
            if (VersionConfig.IsPatchApplied("guardian_evolve"))
            {
                if(EnchantedLevel > 0)
                {
                    //초월 비용 추가
                    var enchant_cost_ref = RefGuardianEnchantCost.GetInstance().Get(GetGrade(), EnchantedLevel);
                    if(enchant_cost_ref != null)
                    {
                        original_cost += enchant_cost_ref.cost;
                    }
                }
                int exceed_level = Level - Guardian_Common_MaxLevel;
                if(exceed_level > 0)
                {
                    //초월레벨 비용 추가
                    var exceed_cost_info = RefGuardianExceedCost.GetInstance().Get(exceed_level);
                    if(exceed_cost_info != null)
                    {
                        original_cost = exceed_cost_info.cost;
                    }
                }
            }
            return original_cost;
        }

        public int GetEvolutionGroupID()
        {
            return _ref_guardian_data.evolution_group_id;
        }

        /// <summary>
        /// Number of perf levels a guardian of this grade gains, from RefBalance; the stat formulas
        /// use it as the span up to the next grade.
        /// </summary>
        public int GetGuardianGarriNexPerf(int grade)
        {
            return (int)RefBalance.GetInstance().GetGuardianGrow(grade);
        }

        public double GetEnchantedGain()
        {
            return RefBalance.GetInstance().GetGuardianReinforce(EnchantedLevel);
        }

        /// <summary>
        /// Splits the perf gap between this grade's base perf level and that level plus the grade's
        /// grow value into (max perf level - 1) equal steps. Both the base perf and the step go
        /// through the level-increment formula, and the result is the base value plus (current perf
        /// level - 1) steps, so perf level 1 gives exactly the base value.
        /// </summary>
        public double GetGuardianBaseAttack()
        {
            int basePerfLevel = _ref_guardian_data.perf_level;
            int max_level = RefGuardianGarrinexCurve.GetInstance().GetMaxPerfLevel(_ref_guardian_data.garrinex_type);

            double gap_next_grade_attack = GetGuardianAttackPerf(basePerfLevel + GetGuardianGarriNexPerf(_ref_guardian_data.grade)) - GetGuardianAttackPerf(basePerfLevel);
            double attack_inc_1perflevel = gap_next_grade_attack / (max_level - 1);

            double attack_for_one = GetGuardianAttackByLevelInc(attack_inc_1perflevel);
            double attack_base_for_one = GetGuardianAttackByLevelInc(GetGuardianAttackPerf(basePerfLevel));

            return attack_base_for_one + (GetPerfLevel() - 1) * attack_for_one;
        }

        /// <summary>
        /// Returns only the bonus over the base attack, rune option stat included, truncated toward
        /// zero; the sum GetGuardianAttack shows rounds instead.
        /// </summary>
        public int GetGuardianEnchantedAttack()
        {
            double enchanted_attack = GetGuardianBaseAttack() * GetEnchantedGain() + GetItemOptionStat(2002);
            return (int)(enchanted_attack - GetGuardianBaseAttack());
        }

        public int GetGuardianAttack()
        {
            // Adding 0.5 before the cast rounds the enchanted base to the nearest integer for
            // positive values; the rune option stat is added after the rounding.
            return (int)(GetGuardianBaseAttack() * GetEnchantedGain() + 0.5) + GetItemOptionStat(2002);
        }

        /// <summary>
        /// Same step scheme as GetGuardianBaseAttack, applied to the shield share of perf.
        /// </summary>
        public double GetGuardianBaseShield()
        {
            int basePerfLevel = _ref_guardian_data.perf_level;
            int max_level = RefGuardianGarrinexCurve.GetInstance().GetMaxPerfLevel(_ref_guardian_data.garrinex_type);

            double gap_next_grade_shield = GetGuardianShieldPerf(basePerfLevel + GetGuardianGarriNexPerf(_ref_guardian_data.grade)) - GetGuardianShieldPerf(basePerfLevel);
            double shield_inc_1perflevel = gap_next_grade_shield / (max_level - 1);

            double shield_for_one = GetGuardianShieldByLevelInc(shield_inc_1perflevel);
            double shield_base_for_one = GetGuardianShieldByLevelInc(GetGuardianShieldPerf(basePerfLevel));

            return shield_base_for_one + (GetPerfLevel() - 1) * shield_for_one;
        }

        public int GetGuardianEnchantedShield()
        {
            double enchantedShield = GetGuardianBaseShield() * GetEnchantedGain() + GetItemOptionStat(2004);

            return (int)(enchantedShield - GetGuardianBaseShield());
        }

        /// <summary>
        /// ShieldTemporal from the base class is added on top, and InitBattle resets it to 0.
        /// </summary>
        public int GetGuardianShield()
        {
            return (int)(GetGuardianBaseShield() * GetEnchantedGain() + 0.5) + GetItemOptionStat(2004) + ShieldTemporal;
        }

        /// <summary>
        /// Gives attack the share sqrt(attack / shield) of sqrt(perf), so the attack and shield
        /// perfs multiply back to the table perf. Example: attack 400 and shield 100 give a product
        /// of 40000, root 200, and 400 / 200 = 2; with perf 25, whose root is 5, attack perf is 10
        /// and shield perf is 2.5.
        /// </summary>
        private double GetGuardianAttackPerf(int target_level)
        {
            double shield = (int)_ref_guardian_data.shield;
            double attack = (int)_ref_guardian_data.attack;

            return attack / Math.Pow(shield * attack, 0.5) * Math.Pow(RefPerf.GetInstance().GetGuardian(target_level, GetGuardianType()), 0.5);
        }

        /// <summary>
        /// Linear in attack_perf: an offset read by the first key plus (attack_perf - 1) times a
        /// slope read by the second key. GetGuardianBaseAttack calls it both for a full perf value
        /// and for a single per-level step.
        /// </summary>
        private double GetGuardianAttackByLevelInc(double attack_perf)
        {
            if (static_key_1 == null) static_key_1 = TelteLor.EncryptUtil.FromXor("RkRPe0RXUA==");
            if (static_key_2 == null) static_key_2 = TelteLor.EncryptUtil.FromXor("RkRPe0RXUExNRw==");
            return RefBalance.GetInstance().Get(static_key_1)
                 + (attack_perf - 1) * RefBalance.GetInstance().Get(static_key_2);
        }

        private double GetGuardianShieldPerf(int target_level)
        {
            double shield = (int)_ref_guardian_data.shield;
            double attack = (int)_ref_guardian_data.attack;

            return shield / Math.Pow(shield * attack, 0.5) * Math.Pow(RefPerf.GetInstance().GetGuardian(target_level, GetGuardianType()), 0.5);
        }

        /// <summary>
        /// Same linear form as the attack version, except that the offset is the sum of two balance
        /// entries and the slope comes from a third.
        /// </summary>
        private double GetGuardianShieldByLevelInc(double shield_perf)
        {
            if (static_key_3 == null) static_key_3 = TelteLor.EncryptUtil.FromXor("RkRPe01T");
            if (static_key_4 == null) static_key_4 = TelteLor.EncryptUtil.FromXor("RkRPe1ZT");
            if (static_key_5 == null) static_key_5 = TelteLor.EncryptUtil.FromXor("RkRPe01TTUtA");
            return RefBalance.GetInstance().Get(static_key_3)
                 + RefBalance.GetInstance().Get(static_key_4)
                 + (shield_perf - 1) * RefBalance.GetInstance().Get(static_key_5);
        }

        public string GetIconTexturePath()
        {
            return _ref_guardian_data.icon;
        }

        /// <summary>
        /// Maps the guardian type to its icon frame through the static table below.
        /// </summary>
        public string GetTypeTextureName()
        {
            return GetGuardianTypeFrame(GetGuardianType());
        }

        public string GetObjectPath()
        {
            return _ref_guardian_data.resource;
        }
        
        public string GetName()
        {
            return RefGameText.GetName(_ref_id);
        }

        public string GetName_en()
        {
            return RefGameText.GetName_en(_ref_id);
        }

        public TextLabel.TextBlock[] GetLevelDesc()
        {
            return TextLabel.MakeTextBlocks(RefGameText.GetDesc(_ref_id));
        }

        /// <summary>
        /// Replacing goes through RemoveItem, so an occupied slot bumps revision twice; a null item
        /// may be stored to mark an open empty slot.
        /// </summary>
        public void AddItem(short slot_id, GameItem gi)
        {
            if (_guardian_equip_slot.ContainsKey(slot_id))
            {
                RemoveItem(slot_id);
            }
            _guardian_equip_slot.Add(slot_id, gi);

            revision++;
        }

        public void RemoveItem(short slot_id)
        {
            // Removing a slot that is not present only logs a warning, but revision is still
            // bumped.
            if (_guardian_equip_slot.Remove(slot_id) == false)
            {
                Debug.LogWarning("not exists item");
            }

            revision++;
        }

        /// <summary>
        /// Slots numbered up to the grade's base rune slot count are never locked. A higher slot
        /// counts as locked until a key for it exists in the slot dictionary, even with a null
        /// item.
        /// </summary>
        public bool IsLockEquipItemSlot(short slot_id)
        {
            var guardian_grade_info_data = RefGuardianGradeInfo.instance.Get((byte)GetGrade());

            if (guardian_grade_info_data != null && slot_id <= (byte)guardian_grade_info_data.base_rune_slot_count)
            {
                return false;
            }

            return _guardian_equip_slot.ContainsKey(slot_id) == false;
        }

        /// <summary>
        /// An available_class of 0 means the rune fits any guardian type.
        /// </summary>
        public bool IsAvailableRuneClass(GameItem rune)
        {
            if (rune.GetRefItem().available_class != 0 && rune.GetRefItem().available_class != GetGuardianType())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks slots 1 to the maximum and refuses a rune whose sub_type already sits in another
        /// slot; the target slot itself is skipped so a rune can replace the one already there.
        /// </summary>
        public bool IsAvailableEquipShape(short slot_id, GameItem rune)
        {
            for (short total_slot_num = GetMaxEquipSlot(), i = 1; i <= total_slot_num; ++i)
            {
                if (slot_id == i)//자기위치는 패스
                {
                    continue;
                }

                GameItem equiped_item = GetEquipedItem(i);
                if (equiped_item == null)
                {
                    continue;
                }

                if (equiped_item.GetRefItem().sub_type == rune.GetRefItem().sub_type)
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsEquipableRune(short slot_id, GameItem rune)
        {
            if (IsAvailableRuneClass(rune) == true && IsAvailableEquipShape(slot_id, rune) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans slots from 1 and stops at the first slot that is not open; the first open slot
        /// holding null is returned. Example: {1: item, 2: null} gives 2, while {1: item} gives 1
        /// because slot 2 is not open and the loop falls through to the default.
        /// </summary>
        public int GetFirstEmptyEquipSlot()
        {
            GameItem slot_item = null;
            for (short total_slot_num = GetMaxEquipSlot(), equip_index = 1; equip_index <= total_slot_num; ++equip_index)
            {
                //장착 슬롯이 열려있지 않다면
                if (!_guardian_equip_slot.ContainsKey(equip_index))
                    break;

                if (_guardian_equip_slot.TryGetValue(equip_index, out slot_item) == true && slot_item == null)
                {
                    //장착 슬롯이 비어있다면
                    return equip_index;
                }
            }

            return 1;
        }

        /// <summary>
        /// Null entries, meaning open empty slots, are left out.
        /// </summary>
        public GameItem[] GetEquipedItem()
        {
            List<GameItem> lst_equiped_items = new List<GameItem>();
            foreach (GameItem equip_slot_item in _guardian_equip_slot.Values)
            {
                if (equip_slot_item != null)
                    lst_equiped_items.Add(equip_slot_item);
            }

            return lst_equiped_items.ToArray();
        }

        /// <summary>
        /// Returns null both for an empty open slot and for a slot that is not open.
        /// </summary>
        public GameItem GetEquipedItem(short slot_id)
        {
            GameItem equip_slot_item = null;
            if (_guardian_equip_slot.TryGetValue(slot_id, out equip_slot_item) == true)
            {
                return equip_slot_item;
            }

            return equip_slot_item;
        }

        //해당 guardian 중에서 item에 대한 equip index를 찾아옴.
        //못찾을경우 -1을 리턴
        public short GetEquipItemSlotIndex(long item_uid)
        {

            foreach (short slot_index in _guardian_equip_slot.Keys)
            {
                GameItem slot_item = null;
                _guardian_equip_slot.TryGetValue(slot_index, out slot_item);

                if (slot_item == null)
                    continue;

                if(slot_item.ItemUid ==  item_uid)
                {
                    return slot_index;
                }
            }
            return -1;
        }
        public short GetBaseEquipSlot()
        {
            var guardian_grade_info_data = RefGuardianGradeInfo.instance.Get((byte)GetGrade());
            if (guardian_grade_info_data != null)
            {
                return (byte)guardian_grade_info_data.base_rune_slot_count;
            }
            return 0;
        }

        /// <summary>
        /// Material guardians have no rune slots; otherwise the total is base plus extended slots
        /// for the grade, or 0 when the grade row is missing.
        /// </summary>
        public short GetMaxEquipSlot()
        {
            if (UsageType == RefGuardian.UsageType.Material)
            {
                return 0;
            }
            var guardian_grade_info_data = RefGuardianGradeInfo.instance.Get((byte)GetGrade());
            if (guardian_grade_info_data != null)
            {
                return (short)((byte)guardian_grade_info_data.extended_rune_slot_count + (byte)guardian_grade_info_data.base_rune_slot_count);
            }
            return 0;
        }

        /// <summary>
        /// Counts every slot key, including empty open ones, against the maximum, so true means
        /// some slot is still not open.
        /// </summary>
        public bool IsRemainLockedSlot()
        {
            int max_slot = GetMaxEquipSlot();
            return _guardian_equip_slot.Count < max_slot;
        }

        /// <summary>
        /// Collects the non-zero status groups of the rune's main option, read through
        /// GetItemOption(1) at the rune's own enchanted level. Each guardian skill attribute with a
        /// matching group removes one occurrence. True means a group is left over. Example: rune
        /// groups [5, 7] and skills covering only 5 leave [7], which gives true.
        /// </summary>
        public bool IsUnavailableMainOption(GameItem rune)
        {
            GameItemOption option = rune.GetItemOption(1);
            List<int> status_groups = new List<int>();

            var item_skill_attrs = option.GetMainOptionSkillAttrs(rune.EnchantedLevel);
            foreach (RefSkillActiveSub.RefSkillActiveSub_Record skill_record in item_skill_attrs)
            {
                RefSkillStatusEffect.RefSkillStatusEffect_Record data = RefSkillStatusEffect.GetStatusEffect(skill_record.attr_type);

                if (data.status_group == 0)
                {//중복제거하지 않음
                    continue;
                }
                status_groups.Add(data.status_group);
            }

            if (status_groups.Count == 0)
            {//중복제거할 사항이 없으면 바로 리턴
                return false;
            }

            var skills = _guardian_skills;
            foreach (var skill in skills.Values)
            {
                List<RefSkillActiveSub.RefSkillActiveSub_Record> skill_attrs = skill.GetSkillAttr();
                foreach (RefSkillActiveSub.RefSkillActiveSub_Record skill_record in skill_attrs)
                {
                    RefSkillStatusEffect.RefSkillStatusEffect_Record data = RefSkillStatusEffect.GetStatusEffect(skill_record.attr_type);

                    if (data.status_group == 0)
                    {//중복처리하지 않음
                        continue;
                    }
                    else if (status_groups.Contains(data.status_group))
                    {//현재 기수에 장착된 룬의 메인옵션 그룹이 사용가능한 그룹 중 하나임
                        status_groups.Remove(data.status_group);//메인옵션 그룹을 중복처리하지 않도록 처리함
                    }
                }
            }
            return status_groups.Count != 0;
        }

        /// <summary>
        /// Writes derived type and class_type and the non-null equipped runes under "runes". The
        /// key set differs from what Parse reads: there is no max_level or enchant_point, and the
        /// runes are not in the _guardians_equipslot and _items form.
        /// </summary>
        public JsonDic ToJson()
        {
            JsonDic ret_json = new JsonDic();
            ret_json.Add("guardian_uid", GuardianUid);
            ret_json.Add("ref_id", RefId);
            ret_json.Add("type", GetGuardianType());
            ret_json.Add("class_type", ClassType);
            ret_json.Add("exp", Exp);
            ret_json.Add("level", Level);
            ret_json.Add("enchanted_level", EnchantedLevel);
            ret_json.Add("max_enchantable_level", MaxEnchantableLevel);
            List<object> list_items = new List<object>();
            GameItem[] equiped_items = GetEquipedItem();
            foreach(GameItem item in equiped_items)
            {
                list_items.Add(item.ToJson());
            }
            ret_json.Add("runes", list_items);

            return ret_json;
        }

        static public string GetGuardianTypeFrame(int guardian_type) 
        {
            // Index 0 is empty and types 1 to 5 each have a frame; any type of 6 or above gives an
            // empty string.
            string[] path = new string[]{
            string.Empty,
            "icon_guardian_type01",
            "icon_guardian_type02",
            "icon_guardian_type03",
            "icon_guardian_type04",
            "icon_guardian_type00"
            };

            if (guardian_type < path.Length)
            {
                return path[guardian_type];
            }
            return string.Empty;
        }
        
        static public string GetGuardianTypeName(int guardian_type) 
        {
            // Only types 0 to 3 have text keys; any other type gives an empty string.
            switch (guardian_type)
            {
                case 0: { return MultiLangTable.GetString("GUARDIAN_INFO_TYPE_0"); }
                case 1: { return MultiLangTable.GetString("GUARDIAN_INFO_TYPE_1"); }
                case 2: { return MultiLangTable.GetString("GUARDIAN_INFO_TYPE_2"); }
                case 3: { return MultiLangTable.GetString("GUARDIAN_INFO_TYPE_3"); }
            }
            return string.Empty;
        }

        static public string GetGuardianClassTypeName(int classtype)
        {
            string key = string.Format("GUARDIAN_INFO_CLASS_NAME_{0}", classtype.ToString());
            return MultiLangTable.GetString(key);
        }

        static public string GetGuardianClassTypeFrame(int classtype)
        {
            // The class number is zero-padded to two digits, so class 3 becomes
            // "icon_guardian_class03".
            return string.Format("icon_guardian_class{0}", classtype.ToString("D2"));
        }

        static public string GetGuardianGradeName(int guardian_grade)
        {
            // Grades 1 to 6 map to their star text; any other grade gives "-".
            switch (guardian_grade)
            {
                case 1:
                    return TelteLor.UI.MultiLangTable.GetString("GUARDIAN_GRADE_INFO_STAR_1");
                case 2:
                    return TelteLor.UI.MultiLangTable.GetString("GUARDIAN_GRADE_INFO_STAR_2");
                case 3:
                    return TelteLor.UI.MultiLangTable.GetString("GUARDIAN_GRADE_INFO_STAR_3");
                case 4:
                    return TelteLor.UI.MultiLangTable.GetString("GUARDIAN_GRADE_INFO_STAR_4");
                case 5:
                    return TelteLor.UI.MultiLangTable.GetString("GUARDIAN_GRADE_INFO_STAR_5");
                case 6:
                    return TelteLor.UI.MultiLangTable.GetString("GUARDIAN_GRADE_INFO_STAR_6");
            }
            return "-";
        }

        static public bool CanEvolution(Guardian g)
        {
            // Evolving needs the guardian at its level cap and below the last grade.
            if (g.MaxLevel != g.Level)
                return false;
            return g.GetGrade() < LastGuardianGrade;
        }

        static public bool CanFusion(Guardian g)
        {
            // Fusion is turned off entirely once guardian_evolve is applied.
            if (VersionConfig.IsPatchApplied("guardian_evolve"))
            {
                return false;
            }
            //초월레벨이 최대이고 최대레벨에 도달하면 가능
            return g.GetGrade() < LastGuardianGrade && g.EnchantedLevel == g.MaxEnchantableLevel && g.Level == g.MaxLevel;
        }

        static public bool CanTranscendence(Guardian g)
        {
            if (VersionConfig.IsPatchApplied("guardian_evolve"))
            {
                return false;
            }
            // The fee table returns -1 when no next enchant level exists for the grade.
            return RefGuardianEnchantFee.GetInstance().GetPrice(g.GetGrade(), g.EnchantedLevel + 1) != -1;
        }

        static public bool CanLevelExceed(Guardian g)
        {
            if (VersionConfig.IsPatchApplied("guardian_evolve"))
            {
                //만렙이 아니거나 특성이 라이딩기인 경우 불가
                if (g.Level < g.MaxLevel)
                    return false;
                if (g.UsageType == RefGuardian.UsageType.Material)
                    return false;
            }

            // Without the patch only the exceed table decides; the row is looked up by grade,
            // current cap and type.
            var levelExceedInfo = RefGuardianLevelExceed.GetInstance().GetLevelExceedInfo(g.GetGrade(), g.MaxLevel, g.GetGuardianType());
            return levelExceedInfo != null;
        }

        static public bool CanEnchant(Guardian g)
        {
            // With the patch, enchanting depends only on a row existing for the next enchant
            // level; without it, on the guardian's own enchant cap.
            if (VersionConfig.IsPatchApplied("guardian_evolve"))
            {
                if (g.UsageType == RefGuardian.UsageType.Material)
                    return false;
                return RefGuardianEnchant.GetInstance().Get(g.EnchantedLevel + 1) != null;
            }
            return g.EnchantedLevel < g.MaxEnchantableLevel;
        }

        static public bool CanGarrinexBy(Guardian g)
        {
            if (VersionConfig.IsPatchApplied("guardian_evolve"))
            {
                //Guardian_Common_MaxLevel 을 넘으면 초월 가능하고 초월하지 않으면 경험치 증가 안함
                if(g.Level >= Guardian_Common_MaxLevel)
                {
                    return false;
                }
            }
            return IsMaxLevel(g);
        }

        /// <summary>
        /// Returns true while the guardian is still below its cap, not when it has reached it;
        /// CanGarrinexBy depends on this meaning.
        /// </summary>
        static public bool IsMaxLevel(Guardian g)
        {
            return g.Level < g.MaxLevel;
        }

        /// <summary>
        /// Sums require_exp (not mat_exp) of the max-level curve row for every lower grade, plus
        /// current Exp. Rows are keyed "grade:MaxLevel" here, not "garrinex_type:level"; a missing
        /// row adds nothing. Example: grade 3, rows of 1000 and 3000, Exp 250 gives 4250.
        /// </summary>
        static public long ToGrowthMatrializeExp(Guardian g)
        {
            double total_exp = 0f;
            // Walks from the grade below the current one down to 1, so a grade 1 guardian adds
            // only its own Exp.
            for(int grade = g.GetGrade()-1;grade > 0; grade--)
            {
                string key = string.Format("{0}:{1}", grade, g.MaxLevel);
                RefGuardianGarrinexCurve.RefGuardianGarrinexCurve_Record data = null;
                if(RefGuardianGarrinexCurve.GetInstance()._table_data.TryGetValue(key, out data))
                {
                    //RefGuardianGarrinexCurve의 mat_exp 대신 require_exp 를 사용함, 최대레벨까지 vit을 찍어둔 상황에서 mat_exp는 require_exp의 절반밖에 획득할 수 없음
                    total_exp += data.require_exp;
                }
            }
            total_exp += g.Exp;

            return (long)total_exp;
        }
    }

}
