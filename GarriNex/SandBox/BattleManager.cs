/*
 * Resolves one attack in a turn-based battle. It expands the attacker's passive, item-option and
 * active skills into per-attribute SkillData rows, checks each row against targeting rules and
 * conditions, rolls its proc chance, and adds its damage, recovery and status effects into an
 * AttackResultData for each living battle object. Hit, dodge and critical rolls come from two
 * static BattleRandom groups under pvp_simulation and from Util.IntRandom otherwise, on a 0–100
 * percent scale. Damage then passes through critical scaling, reductions and guardian-shield
 * absorption. When the chosen target is reached, every living object's passives are run back
 * against the attacker, and PostAttack applies the victim's standing effects last.
 */
using System.Collections.Generic;
using TelteLor;

namespace GarriNex.SandBox
{
    public class BattleManager
    {
        // battle_owner_type: 1) PC 2) MOB 3) Guardian
        public enum BattleObjectType { PC = 1, MOB = 2, GUARDIAN = 3 }

        const double defense_magic_num = 50000;

        public BattleManager()
        {
        }

        /// <summary>
        /// Two independent generators, picked by group string in the helpers below; every group
        /// other than "A" shares random_group_b. Being static, they are shared by every caller in
        /// the process, so InitSeed and SetRandomTable act on both at once.
        /// </summary>
        public static BattleRandom random_group_a = new BattleRandom();
        public static BattleRandom random_group_b = new BattleRandom();

        /// <summary>
        /// Used only when ContentConfig.pvp_simulation is on. IsCritical passes the attacker's
        /// group, so each side's critical rolls consume that side's own sequence. The compare is an
        /// exact string match: "A" picks group A, and anything else, null included, picks group B.
        /// </summary>
        public static int GetRandomCritical(string group, int min, int max)
        {
            return group == "A" ? random_group_a.GetRandomCritical(min, max) : random_group_b.GetRandomCritical(min, max);
        }

        /// <summary>
        /// IsMissed passes the victim's group here, so dodge rolls come from the defender's
        /// sequence while critical rolls come from the attacker's.
        /// </summary>
        public static int GetRandomDodge(string group, int min, int max)
        {
            return group == "A" ? random_group_a.GetRandomDodge(min, max) : random_group_b.GetRandomDodge(min, max);
        }

        /// <summary>
        /// Both generators receive the same table object.
        /// </summary>
        public static void SetRandomTable(DelusionRandomGen table)
        {
            random_group_a.SetRandomTable(table);
            random_group_b.SetRandomTable(table);
        }

        /// <summary>
        /// Re-seeds group A and then group B; this class offers no way to re-seed just one group.
        /// </summary>
        public static void InitSeed()
        {
            random_group_a.InitSeed();
            random_group_b.InitSeed();
        }

        /// <summary>
        /// Entry point for one skill use. The result object is created here so the inner overload
        /// can fill one AttackResultSub per affected object name, and PostProcess runs only after
        /// every object has been visited. sa may be null, in which case only passives and
        /// item-option skills take part. target_index is the ObjId of the chosen target. With
        /// is_real_attack false, every proc check passes and no dodge, critical, absorption or
        /// recovery step runs, but the raw attribute amounts are still summed.
        /// </summary>
        public static AttackResult Attack(BattleObject attacker, BattleObjectSet bos, int target_index, SkillActive sa, int turn_seq, int cur_seq_id, bool is_real_attack)
        {
            AttackResult ar = new AttackResult();
            ar.attacker = attacker;
            BattleParams promised_attacker = new BattleParams(attacker);
            Attack(ar, promised_attacker, bos, target_index, sa, turn_seq, cur_seq_id, is_real_attack);
            ar.PostProcess();
            return ar;
        }

        /// <summary>
        /// Signature of the target-matching rule handed to PerformSkillAttr; both calls in this
        /// class pass IdentifyFriendOrFoeActive.
        /// </summary>
        delegate bool IdentifyFriendOrFoe(SkillData sd, BattleParams attacker, BattleParams victim, int target_index);
        /// <summary>
        /// Optional per-attribute veto for PerformSkillAttr; both calls here pass null, so no
        /// attribute is filtered through it.
        /// </summary>
        delegate bool SkillAttrFilter(SkillAttr attr);

        /// <param name="ar">공격 결과</param>
        /// <param name="attacker">공격자</param>
        /// <param name="bos">배틀 오브젝트 묶음</param>
        /// <param name="target_index">공격대상 object index</param>
        /// <param name="sa">사용할 스킬</param>
        /// <param name="turn_seq">횟차</param>
        /// <param name="cur_seq_id">스킬 배치의 순서</param>
        static void Attack(AttackResult ar, BattleParams attacker, BattleObjectSet bos, int target_index, SkillActive sa, int turn_seq, int cur_seq_id, bool is_real_attack)
        {
            //공격자 스킬 계산
            attacker.PrepareParams();

            //대상 캐릭터 스킬 계산
            foreach (BattleObject bo in bos.Get())
            {
                // Dead objects are never victims. The scan covers every object in the set,
                // including allies and the attacker itself, and IdentifyFriendOrFoeActive decides
                // which attributes reach each one.
                if (bo.IsDead())
                    continue;
                // Fresh params are built and prepared for each object, so each victim's effective
                // stats are computed for its own pass.
                BattleParams victim = new BattleParams(bo);
                victim.PrepareParams();

                AttackResultSub ars = null;

                // The skill list is rebuilt for every victim. Order matters here: passives first,
                // then item-option skills, then the active skill last. PerformSkillAttr takes the
                // last entry as the random source for pvp rolls, and IsCritical reads that entry's
                // skill type.
                List<SkillActive> used_skill = new List<SkillActive>();
                used_skill.AddRange(attacker.passive_skills);

                List<SkillActive> item_passive_skill;
                // Argument 1 selects which set of item-option skills is requested; a null list
                // simply adds nothing.
                item_passive_skill = attacker.battle_object.GetItemOptionSkills(1);
                if (item_passive_skill != null)
                {
                    used_skill.AddRange(item_passive_skill);
                }

                // Without an active skill, the last passive or item skill becomes the random
                // source instead.
                if (sa != null)
                    used_skill.Add(sa);
                
                // is_attack_turn is true here, so attributes carrying condition type 23 are
                // excluded; those apply only in the passive pass below. A null result means no
                // attribute applied to this object, so the object gets no entry in ar.
                AttackResultData ard = PerformSkillAttr(attacker, victim, bos, target_index, used_skill, turn_seq, new IdentifyFriendOrFoe(IdentifyFriendOrFoeActive), null, true, is_real_attack);
                if (ard == null)
                    continue;

                // Results are keyed by ObjName. An existing entry, for instance one already
                // created by the passive pass for this object, is reused, and its v slot holds
                // this attack's result.
                ars = ar.Get(bo.ObjName);
                if (ars == null)
                {
                    ars = new AttackResultSub();
                    ar.Add(bo.ObjName, ars);
                }
                ars.v = ard;
                // The self-cast pass runs once, when the loop reaches the chosen target, and only
                // if at least one attribute applied to that target.
                if (bo.ObjId == target_index)
                {
                    #region 패시브 스킬은 자신에게도 시전됨 (속성이 해당사항 없을 경우 안뜸)
                    // The chosen target stands in as the attacker for this pass.
                    // attacker.battle_object.ObjId is passed as target_index, so target type 11
                    // and attribute types 205/206 point back at the original attacker.
                    BattleParams victim_attacker = new BattleParams(bo);
                    foreach (BattleObject bo_self in bos.Get())
                    {
                        if (bo_self.IsDead())
                            continue;
                        BattleParams victim_victim = new BattleParams(bo_self);

                        // Objects without passive skills are skipped before any result entry is
                        // created for them.
                        if (victim_victim.passive_skills.Count == 0)
                            continue;

                        // An entry is created even if none of this object's passives end up
                        // applying; a null ard_self then leaves the a slot unset.
                        AttackResultSub ars_self = ar.Get(bo_self.ObjName);
                        if (ars_self == null)
                        {
                            ars_self = new AttackResultSub();
                            ar.Add(bo_self.ObjName, ars_self);
                        }

                        List<SkillActive> used_skill_self = new List<SkillActive>();
                        used_skill_self.AddRange(victim_victim.passive_skills);

                        // is_attack_turn false keeps only attributes with condition type 23 in one
                        // of their two slots, the ones meant for being hit.
                        AttackResultData ard_self = PerformSkillAttr(victim_attacker, victim_victim, bos, attacker.battle_object.ObjId, used_skill_self, turn_seq, new IdentifyFriendOrFoe(IdentifyFriendOrFoeActive), null, false, is_real_attack);
                        if (ard_self != null)
                        {
                            // Missed is cleared so a dodge roll made on this reactive pass never
                            // hides its effect. The result goes into the a slot, kept apart from
                            // the attack result in v.
                            ard_self.Missed = false;
                            // 이부분에선 데미지 계싼이 이뤄지지 않기때문에 예약만 걸어준다.
                            ars_self.a = ard_self;
                        }
                    }
                    #endregion
                }

                // Runs for every victim that had an applied result, after the self-cast pass. The
                // victim's existing effects (invincibility, counters, vampire gain, immunity) are
                // layered on top of the computed damage.
                PostAttack(attacker, victim, bos, target_index, turn_seq, ard);
            }   //end - foreach (BattleObject bo in bos.Get
            
        }
        
        static bool IsMissed(BattleParams attacker, BattleParams victim, SkillActive sa, AttackResultData ard, out int rand_evade)
        {
			// rand_evade stays 0 whenever the method returns before rolling.
			rand_evade = 0;
            // Working copy of the victim's dodge; the stored stat is not changed.
            double victim_dodge_rate = victim.dodge_rate;
            // With the renewal_growth patch, a level-balance record keyed by attacker level minus
            // victim level adds to dodge. For example, a level 50 attacker against a level 45
            // victim looks up 5.
            if (VersionConfig.IsPatchApplied("renewal_growth"))
            {
                int level_diff = attacker.level - victim.level;
                RefPcLevelBalance.RefPcLevelBalance_Record rec = RefPcLevelBalance.GetInstance().Get(level_diff);
                victim_dodge_rate += rec.dodge_rate;
            }

            // Hit rate is subtracted before any roll. When the result is zero or below, the attack
            // lands and no random number is drawn, so the pvp sequence does not advance for this
            // attack.
            victim_dodge_rate = victim_dodge_rate - attacker.hit_rate;
            if (victim_dodge_rate <= 0)
                return false;

            // Both sources give an integer up to about a million. Dividing by 10000.0 puts it on
            // the same 0–100 percent scale as the rates, so 254321 becomes 25.4321.
            int rand_int = 0;
            if ( ContentConfig.pvp_simulation)
            {
                rand_int = GetRandomDodge( victim.battle_object.ObjGroup, 1, 1000000);
            }
            else
            {
                rand_int = Util.IntRandom(0, 1000000);
            }

            double rand = rand_int / 10000.0;
			// The reported roll keeps only the whole percent, so 25.4321 is reported as 25.
			rand_evade = (int)rand;
            // A type-521 attribute processed earlier in the same skill list can replace the
            // attacker's series for this comparison.
            int series = attacker.hp_series;
            if (ard.IsSeriesOverridden)
                series = ard.OverriddenSeries;
            // The attacker series is compared with the victim's shield series. A negative result
            // scales dodge by battle_series_dodge_advantage percent, a positive one by
            // battle_series_dodge_penalty percent, and equal series leave dodge unchanged.
            int cmp = BattleSeriesComparer.Compare(series, victim.shield_series);
            if (cmp < 0)
            {
                // Config values are percentages, so 150 gives 1.5. A missing or non-positive value
                // falls back to 1 and logs, instead of wiping dodge out. Example: dodge 30 minus
                // hit 10 gives 20, times 1.5 is 30, so a roll of 25.43 counts as a miss.
                double dodge_advantage = RefConfig.GetInstance().GetDouble("battle_series_dodge_advantage") * .01f;
                if (dodge_advantage <= 0)
                {
                    dodge_advantage = 1;
                    UnityEngine.Debug.LogError("invalid series dodge advantage value");
                }
                victim_dodge_rate *= dodge_advantage;
            }
            else if (cmp > 0)
            {
                double dodge_penalty = RefConfig.GetInstance().GetDouble("battle_series_dodge_penalty") * .01f;
                if (dodge_penalty <= 0)
                {
                    dodge_penalty = 1;
                    UnityEngine.Debug.LogError("invalid series dodge penalty value");
                }
                victim_dodge_rate *= dodge_penalty;
            }

            // The compare is inclusive: a roll exactly equal to the dodge rate is a miss.
            if (rand <= victim_dodge_rate)
                return true;
            
            return false;
        }

        /// <summary>
        /// Overrides the dodge result when attacker and victim are in the same group. If any
        /// applied attribute has a type other than 201, the hit cannot be dodged; only a list made
        /// entirely of type-201 attributes keeps the earlier roll, and an empty list keeps it too.
        /// Pairs from different groups keep the roll unchanged. Called after IsMissed, so the raw
        /// dodge is still reported in try_dodge.
        /// </summary>
        static bool AdjustMissed(BattleParams attacker, BattleParams victim, AttackResultData ard)
        {
            bool result = ard.Missed;
            // 아군공격으로 분류되는 스킬이 있을 경우
            // 회피 안남
            if (attacker.battle_object.ObjGroup == victim.battle_object.ObjGroup)
            {
                foreach(SkillData sd in ard.AppliedSkillData)
                {
                    if( sd.attr.attr_type != 201)
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// 치명타 확률
        /// </summary>
        static bool IsCritical(BattleParams attacker, BattleParams victim, SkillActive sa, AttackResultData ard, out int rand_critical)
        {
            rand_critical = 0;
            // With no critical chance there is no roll at all, so the group sequence does not
            // advance.
            if (attacker.critical_rate <= 0)
                return false;

            // Skills whose second type is 3 never crit. sa here is the last skill of the list
            // PerformSkillAttr received.
            if (sa.GetSkillType2() == 3) //pure
                return false;

            // The roll comes from the attacker's group in pvp_simulation, otherwise from
            // Util.IntRandom, and is scaled to percent like the dodge roll.
            int rand_int = 0;
            if (ContentConfig.pvp_simulation)
            {
                rand_int = GetRandomCritical(attacker.battle_object.ObjGroup, 1, 1000000);
            }
            else
            {
                rand_int = Util.IntRandom(0, 1000000);
            }

            double rand = rand_int / 10000.0;
            rand_critical = (int)rand;
            double critical_rate = attacker.critical_rate;
            int series = attacker.hp_series;
            if (ard.IsSeriesOverridden)
                series = ard.OverriddenSeries;
            // Mirror of the dodge logic with the roles swapped. A negative comparison multiplies
            // the attacker's rate by battle_series_critical_penalty percent, a positive one by
            // battle_series_critical_advantage percent. Example: rate 20 with advantage 150 gives
            // 30, so any roll up to 30.0 crits.
            int cmp = BattleSeriesComparer.Compare(series, victim.shield_series);
            if (cmp < 0)
            {
                double critical_penalty = RefConfig.GetInstance().GetDouble("battle_series_critical_penalty") * .01f;
                if (critical_penalty <= 0)
                {
                    critical_penalty = 1;
                    UnityEngine.Debug.LogError("invalid series critical penalty value");
                }
                critical_rate *= critical_penalty;
            }
            else if (cmp > 0)
            {
                double critical_advantage = RefConfig.GetInstance().GetDouble("battle_series_critical_advantage") * .01f;
                if (critical_advantage <= 0)
                {
                    critical_advantage = 1;
                    UnityEngine.Debug.LogError("invalid series critical advantage value");
                }
                critical_rate *= critical_advantage;
            }

            if (rand <= critical_rate)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the critical damage without storing it; ProcessDamage assigns the value. Steps
        /// in order: scale by one plus critical_damage_rate percent, add the flat critical bonus,
        /// cut by the victim's critical reduction rate, then subtract the victim's flat reduction
        /// and clamp at zero. IsDeduceDamage marks that either reduction ran.
        /// </summary>
        static long ApplyCriticalDamage(BattleParams attacker, BattleParams victim, AttackResultData ard)
        {
            double rate = 1 + attacker.critical_damage_rate / 100;
            long damage = (long)(ard.Damage * rate);
            if (attacker.critical_damage_value > 0)
                damage += attacker.critical_damage_value;
            if (victim.reduce_critical_damage_rate > 0)
            {
                double reduce = victim.reduce_critical_damage_rate;
                // When the attacker's ObjType is "m", the victim's reduction is itself cut by
                // monster_attack_reduce_critical_damage_ratio percent, rounded to two decimals and
                // kept non-negative. Example: reduction 20 with ratio 50 becomes 20 − 10 = 10.
                if (attacker.battle_object.ObjType == "m")
                {
                    reduce -= System.Math.Round(reduce * RefConfig.GetInstance().GetDouble("monster_attack_reduce_critical_damage_ratio") * .01f, 2);
                    reduce = System.Math.Max(0, reduce);
                }
                damage = (long)((double)damage * (1.0f - reduce / 100));
                ard.IsDeduceDamage = true;
            }
            if (victim.reduce_critical_damage_value > 0)
            {
                long reduce = victim.reduce_critical_damage_value;
                // Same monster adjustment for the flat reduction; the rounded amount is truncated
                // to long before it is subtracted.
                if (attacker.battle_object.ObjType == "m")
                {
                    reduce -= (long)System.Math.Round(reduce * RefConfig.GetInstance().GetDouble("monster_attack_reduce_critical_damage_ratio") * .01f, 2);
                    reduce = System.Math.Max(0, reduce);
                }
                damage = damage - reduce;
                // A flat reduction can exceed the damage, so the result is clamped to zero.
                damage = System.Math.Max(0, damage);
                ard.IsDeduceDamage = true;
            }


            return damage;
        }

        /// <summary>
        /// Attack Skill이 내가 시전한 대상이 맞는지?
        /// </summary>
        public static bool IdentifyFriendOrFoeActive(SkillData sd, BattleParams attacker, BattleParams victim, int target_index = 0)
        {
            // The caster is the object that owns the skill attribute. It can differ from attacker
            // when a passive runs on someone's behalf in the self-cast pass, and only type 1 reads
            // it.
            BattleParams caster = new BattleParams(sd.owner);   // 시전자 정보

            // Types are tested in order and the first matching type decides. A type whose extra
            // tests fail falls through to the final false. Type 1 matches only the caster itself,
            // whichever side it is on.
            if (sd.attr.attr_target_type == 1 //그룹 타겟
                            && victim.battle_object.ObjId == caster.battle_object.ObjId)
            {
                return true;
            }
            else if (sd.attr.attr_target_type == 2 //내진영 pc
                && attacker.battle_object.ObjGroup == victim.battle_object.ObjGroup
                && victim.battle_object.ObjType == "p")
            {
                return true;
            }
            else if (sd.attr.attr_target_type == 3 //내진영 전체
                && (attacker.battle_object.ObjGroup == victim.battle_object.ObjGroup)
                )
            {
                return true;
            }
            else if (sd.attr.attr_target_type == 4 //내진영 guardian
                && (attacker.battle_object.ObjGroup == victim.battle_object.ObjGroup)
                && victim.battle_object.ObjType == "g")
            {
                return true;
            }
            else if (sd.attr.attr_target_type == 5 // 내 1속성 보정
                && victim.battle_object.ObjType == "g"
                && victim.cur_guardian.GetGuardianType() == 1)
            {
                if (attacker.battle_object.ObjGroup != victim.battle_object.ObjGroup)
                    return false;
                return true;
            }
            else if (sd.attr.attr_target_type == 6 // 내 2속성 보정
                && victim.battle_object.ObjType == "g"
                && victim.cur_guardian.GetGuardianType() == 2)
            {
                if (attacker.battle_object.ObjGroup != victim.battle_object.ObjGroup)
                    return false;
                return true;
            }
            else if (sd.attr.attr_target_type == 7 // 내 3속성 보정
                && victim.battle_object.ObjType == "g"
                && victim.cur_guardian.GetGuardianType() == 3)
            {
                if (attacker.battle_object.ObjGroup != victim.battle_object.ObjGroup)
                    return false;
                return true;
            }
            else if (sd.attr.attr_target_type == 11 //대상자
                && target_index == victim.battle_object.ObjId)
            {
                return true;
            }
            else if (sd.attr.attr_target_type == 12 //상대진영
                && attacker.battle_object.ObjGroup != victim.battle_object.ObjGroup)
            {
                if (attacker.battle_object.ObjType == "m"
                    || victim.battle_object.ObjType != "g")    // 몬스터가 pc 공격시 속성보정 무시
                    return true;
            }
            else if (sd.attr.attr_target_type == 15 //상대진영 pc
                && attacker.battle_object.ObjGroup != victim.battle_object.ObjGroup
                && victim.battle_object.ObjType == "p")
            {
                return true;
            }
            else if (sd.attr.attr_target_type == 16 //상대진영guardian
                && attacker.battle_object.ObjGroup != victim.battle_object.ObjGroup
                && victim.battle_object.ObjType == "g")
            {
                return true;
            }
            else if (sd.attr.attr_target_type == 18 //상대진영 monster
                && attacker.battle_object.ObjGroup != victim.battle_object.ObjGroup
                && victim.battle_object.ObjType == "m"
                && target_index == victim.battle_object.ObjId)
            {
                return true;
            }
            else if (sd.attr.attr_target_type == 21 // 내 1계열 보정
                && "g" == victim.battle_object.ObjType
                && victim.class_type == 1)
            {
                if (attacker.battle_object.ObjGroup != victim.battle_object.ObjGroup)
                    return false;
                return true;
            }
            else if (sd.attr.attr_target_type == 22 // 내 2계열 보정
                && "g" == victim.battle_object.ObjType
                && victim.class_type == 2)
            {
                if (attacker.battle_object.ObjGroup != victim.battle_object.ObjGroup)
                    return false;
                return true;
            }
            else if (sd.attr.attr_target_type == 23 // 내 3계열 보정
                && "g" == victim.battle_object.ObjType
                && victim.class_type == 3)
            {
                if (attacker.battle_object.ObjGroup != victim.battle_object.ObjGroup)
                    return false;
                return true;
            }
            else if (sd.attr.attr_target_type == 24 // 내 4계열 보정
                && "g" == victim.battle_object.ObjType
                && victim.class_type == 4)
            {
                if (attacker.battle_object.ObjGroup != victim.battle_object.ObjGroup)
                    return false;
                return true;
            }
            // Any other target type, or a type whose tests failed, is a non-match.
            return false;
        }

        /// <summary>
        /// Value-only variant of the target rules for passives. It takes plain fields instead of
        /// battle params and has no group check, so the caller must already have limited it to its
        /// own side. Types 5–7 compare target_series and 21–24 compare target_class_type. Types 11,
        /// 12 and the enemy-side types are not handled and return false. Example: type 6 with a "g"
        /// target of series 2 matches.
        /// </summary>
        public static bool IdentifyFriendPassive(int attr_target_type, int obj_id, int target_obj_id, string target_obj_type
            , int target_series, int target_class_type)
        {
            switch (attr_target_type)
            {
                case 1://그룹 타겟
                    return obj_id == target_obj_id;
                case 2://내진영 pc
                    return "p" == target_obj_type;
                case 3://내진영 전체
                    return true;
                case 4://내진영 guardian
                    return "g" == target_obj_type;
                case 5://내1속성 guardian
                    return "g" == target_obj_type && 1 == target_series;
                case 6://내2속성 guardian
                    return "g" == target_obj_type && 2 == target_series;
                case 7://내3속성 guardian
                    return "g" == target_obj_type && 3 == target_series;
                case 21://내1계열 guardian
                    return "g" == target_obj_type && 1 == target_class_type;
                case 22://내2계열 guardian
                    return "g" == target_obj_type && 2 == target_class_type;
                case 23://내3계열 guardian
                    return "g" == target_obj_type && 3 == target_class_type;
                case 24://내4계열 guardian
                    return "g" == target_obj_type && 4 == target_class_type;
            }
            return false;
        }

        //condition_type = 23 은 getting hit 일때만 사용가능 하도록

        static bool IsAvailableAttackTurn(BattleParams attacker, BattleParams victim, BattleObjectSet bos, int target_index, int turn_seq, SkillCondition cond1, SkillCondition cond2, bool is_attack_turn)
        {
            // Splits attributes by condition type 23 in either slot. On an attack turn they are
            // excluded; on a being-hit pass (is_attack_turn false) only they pass.
            if (is_attack_turn)
            {
                if (cond1.type == 23)
                    return false;
                if (cond2.type == 23)
                    return false;
                return true;
            }
            else
            {
                if (cond1.type == 23)
                    return true;
                if (cond2.type == 23)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// 스킬의 조건 설정 알아보기 
        /// </summary>
        static bool IsAvailable(BattleParams attacker, BattleParams victim, BattleObjectSet bos, int target_index, int turn_seq, SkillCondition condition)
        {
            // victim_attacker is the object at target_index, the chosen target, not the victim
            // currently being processed. The other-side conditions (3, 4, 5, 9, 10, 14, 20, 21,
            // 45–47) read it, while case 8 reads the current victim. In the self-cast pass
            // target_index is the original attacker, so there these conditions look at the
            // attacker.
            BattleParams victim_attacker = new BattleParams(bos.Get(target_index));
            // Cases that never assign leave the condition unmet.
            bool result = false;
            switch (condition.type)
            {
                // Type 0 is the empty condition and always passes.
                case 0:
                    result = true;
                    break;
                // param2 is divided by 100 before comparing, so 20000 compares against 200.
                case 1: //지정필드값 >= param2% (내 pc의 현재 콘디션 수치가 200 이상?)
                    result = attacker.GetFieldValue(condition.param1) >= condition.param2 / 100.0f;
                    break;
                case 2: //지정필드값 <= param2% (내 pc의 현재 콘디션 수치가 150 이하?)
                    result = attacker.GetFieldValue(condition.param1) <= condition.param2 / 100.0f;
                    break;
                case 3: //상대방 지정필드값 >= param2% (상대방의 현재 콘디션 수치가 200 이상?)
                    result = victim_attacker.GetFieldValue(condition.param1) >= condition.param2 / 100.0f;
                    break;
                case 4: //상대방 지정필드값 <= param2% (상대방의 현재 콘디션 수치가 150 이하?)
                    result = victim_attacker.GetFieldValue(condition.param1) <= condition.param2 / 100.0f;
                    break;
                case 5: //지정된 상태이상
                    result = victim_attacker.status_effects.HasSameStatusEffect(condition.param1);
                    break;
                // Odd and even use the raw turn counter: turn 3 passes case 6 and turn 4 passes
                // case 7.
                case 6: //현재 턴이 홀수
                    result = 1 == turn_seq % 2;
                    break;
                case 7: //현재 턴이 짝수
                    result = 0 == turn_seq % 2;
                    break;
                // Case 8 reads the victim under evaluation, not the chosen target.
                case 8: //상태이상 중첩이 param1 이상
                    result = victim.status_effects.GetCount() >= condition.param1;
                    break;
                // Only a monster target can satisfy 9 or 14; for other targets those stay false,
                // while case 10 passes for every non-monster target.
                case 9: //지정 몬스터 스킬 예약
                    if (victim_attacker.cur_mob != null)
                        result = victim_attacker.cur_mob.GetReservedSkill().skill_active.GetSkillID() == condition.param1;
                    break;
                case 10: // 지정횟수 이후에 계속에서 발동
                    if (victim_attacker.cur_mob != null)
                        result = victim_attacker.cur_mob.RemainAttackTurn <= condition.param1;
                    else
                        result = true;
                    break;
                // Case 11 walks at most three guardian uids of the attacker's player character,
                // skipping uids not found in the set. It fails as soon as any skill in slots 1–4
                // has cooldown left. Without a player character the result stays false.
                case 11: // 쿨타임 중인 수호정령이 없을 시
                    bool check_guardian_cool_time = false;
                    if (attacker.cur_pc != null)
                    {
                        for ( int i = 0; i < 3; i++)
                        {
                            if (attacker.cur_pc.GetGuardians().Length <= i)
                                break;
                            Guardian g = bos.FindGuardianByUid(attacker.cur_pc.GetGuardians()[i]);
                            if (g == null)
                                continue;
                            for(int skill_index = 1; skill_index <= 4; skill_index++)
                            {
                                SkillActive sa = g.GetSkill(skill_index);
                                if (sa == null)
                                    continue;

                                if ( 0 < sa.GetRemainCoolTime())
                                {
                                    check_guardian_cool_time = true;
                                    break;
                                }

                            }
                        }

                        if (check_guardian_cool_time)
                            result = false;
                        else
                            result = true;
                    }

                    break;
                case 12: // 지정타입의 수호정령 존재할 시
                    result = 0 < CountGuardianIfSameType(attacker, condition.param1, bos);
                    break;
                // Case 13 compares the total of found guardians with those of the given type, so a
                // team with no guardians found passes (0 equals 0).
                case 13: // 수호정령이 모두 지정 타입일 시
                    result = CountGuardian(attacker, bos) == CountGuardianIfSameType(attacker, condition.param1, bos);
                    break;
                case 14: // 지정 Turn : 지정횟수 이후에 특정 조건에 의해 스킬 발동
                    if (victim_attacker.cur_mob != null)
                        result = victim_attacker.cur_mob.RemainAttackTurn >= condition.param1;
                    break;
                // Alive counts come from the set, relative to the attacker's group; all four
                // bounds are inclusive.
                case 15: // 내 전체 팀에서 살아있는 적의 수가 param1명 이상
                    result = bos.GetAliveEnemyCount(attacker.battle_object.ObjGroup) >= condition.param1;
                    break;
                case 16: // 내 전체 팀에서 살아있는 적의 수가 param1명 이하
                    result = bos.GetAliveEnemyCount(attacker.battle_object.ObjGroup) <= condition.param1;
                    break;
                case 17: // 현재 turn 이 param1 이상
                    result = turn_seq >= condition.param1;
                    break;
                case 18: // 현재 turn 이 param1 이하
                    result = turn_seq <= condition.param1;
                    break;
                case 19: //지정된 상태이상
                    result = attacker.status_effects.HasSameStatusEffect(condition.param1);
                    break;
                // Condition params for series carry an offset of 6, and those for class types an
                // offset of 10. param1 8 checks series 2, and param1 13 checks class type 3.
                case 20: // 공격대상의 속성값
                    result = victim_attacker.hp_series == condition.param1 - 6;
                    break;
                case 21: // 공격대상의 계열값
                    result = victim_attacker.class_type == condition.param1 - 10;
                    break;
                // Cases 24, 25, 41 and 42 evaluate the other player character returned by GetMyPC
                // for the attacker's object, and fail when there is none.
                case 24: // 조건자의 2번째 케릭터 수치 >= param2% (조건자의 2번째 케릭터의 특정 값이 지정 값 이상)
                    BattleObject bo24 = bos.GetMyPC(attacker.battle_object);
                    if (bo24 == null)
                    {
                        result = false;
                        break;
                    }
                    BattleParams attacker24 = new BattleParams(bo24);
                    result = attacker24.GetFieldValue(condition.param1) >= condition.param2 / 100.0f;
                    break;
                case 25: // 조건자의 2번째 케릭터 수치 <= param2% (조건자의 2번째 케릭터의 특정 값이 지정 값 이하)
                    BattleObject bo25 = bos.GetMyPC(attacker.battle_object);
                    if (bo25 == null)
                    {
                        result = false;
                        break;
                    }
                    BattleParams attacker25 = new BattleParams(bo25);
                    result = attacker25.GetFieldValue(condition.param1) <= condition.param2 / 100.0f;
                    break;
                // Cases 26 and 27 are inclusive bounds on the number of the attacker's guardians
                // of type param1. With param1 2 and param2 2, case 26 needs at least two type-2
                // guardians.
                case 26: // 지정타입의 수호정령 갯수
                    result = condition.param2 <= CountGuardianIfSameType(attacker, condition.param1, bos);
                    break;
                case 27: // 지정타입의 수호정령 갯수가 param2보다 작거나 같을 시
                    result = condition.param2 >= CountGuardianIfSameType(attacker, condition.param1, bos);
                    break;
                // Leader checks use the same +6 and +10 offsets; a missing leader gives false.
                case 28: //리더 수호정령의 타입 확인
                    result = false;
                    Guardian leader_guardian = attacker.cur_pc.GetLeaderGuardian();
                    if(leader_guardian != null)
                    {
                        result = leader_guardian.GetGuardianType() == condition.param1 - 6;
                    }
                    break;
                // Case 29 ignores the battle params and reads the current character from the
                // global game user info.
                case 29: // 캐릭터에 지정 상태이상이 있을 경우 발동
                    BattleObject curChar = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
                    if (curChar == null)
                    {
                        result = false;
                        break;
                    }
                    BattleParams curCharParam = new BattleParams(curChar);
                    result = curCharParam.status_effects.HasSameStatusEffect(condition.param1);
                    break;
                case 30: // 내 전체 팀에서 살아있는 아군의 수가 param1명 이상
                    result = bos.GetAliveAllyCount(attacker.battle_object.ObjGroup) >= condition.param1;
                    break;
                case 31: // 내 전체 팀에서 살아있는 아군의 수가 param1명 이하
                    result = bos.GetAliveAllyCount(attacker.battle_object.ObjGroup) <= condition.param1;
                    break;
                // Case 37 uses CountGuardianIfSameClassType, which walks every uid instead of only
                // the first three.
                case 37: // 지정계열의 수호정령 갯수가 param2보다 작거나 같을 시
                    result = condition.param2 >= CountGuardianIfSameClassType(attacker, condition.param1, bos);
                    break;
                case 38: //리더 수호정령의 계열타입 확인
                    result = false;
                    Guardian leader_guardian_class = attacker.cur_pc.GetLeaderGuardian();
                    if (leader_guardian_class != null)
                    {
                        result = leader_guardian_class.GetGuardianClassType() == condition.param1 - 10;
                    }
                    break;
                case 41: // 조건자의 2번째 케릭터 수치가 0 초과면 사용  ( 조건자의 2번째 케릭터의 특정 값이 0 초과하면 true )
                    BattleObject bo41 = bos.GetMyPC(attacker.battle_object);
                    if (bo41 == null)
                    {
                        result = false;
                        break;
                    }
                    BattleParams attacker41 = new BattleParams(bo41);
                    result = attacker41.GetFieldValue(condition.param1) > 0f;
                    break;
                case 42: // 조건자의 2번째 케릭터 수치가 0이하면 사용  ( 조건자의 2번째 케릭터의 특정 값이 0 이하면 true )
                    BattleObject bo42 = bos.GetMyPC(attacker.battle_object);
                    if (bo42 == null)
                    {
                        result = false;
                        break;
                    }
                    BattleParams attacker42 = new BattleParams(bo42);
                    result = attacker42.GetFieldValue(condition.param1) <= 0f;
                    break;
                case 43: // 조건자 수치가 0 초과면 사용  ( 조건자의 특정 값이 0 초과하면 true )
                    result = attacker.GetFieldValue(condition.param1) > 0f;
                    break;
                case 44: // 조건자 수치가 0 이하면 사용  ( 조건자의 특정 값이 0 이하면 true  )
                    result = attacker.GetFieldValue(condition.param1) <= 0f;
                    break;
                case 45: // 타겟자 수치가 0 초과면 사용  ( 타겟자의 특정 값이 0 초과하면 true )
                    result = victim_attacker.GetFieldValue(condition.param1) > 0f;
                    break;
                case 46: // 타겟자 수치가 0 이하면 사용  ( 타겟자의 특정 값이 0 이하면 true  )
                    result = victim_attacker.GetFieldValue(condition.param1) <= 0f;
                    break;
                // Exact equality between the field value and param2, with no percent scaling,
                // unlike cases 1–4.
                case 47:// 타겟자의 특정 값이 같으면 사용 
                    result = victim_attacker.GetFieldValue(condition.param1) == condition.param2;
                    break;
                // Unknown types log an error and leave the result false, so the attribute is
                // skipped.
                default:
                    UnityEngine.Debug.LogError("invalid condition type! - " + condition.type);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Counts the attacker's guardians that exist in the set among the first three uids of its
        /// player character. Uids past the third or missing from the set are not counted, and no
        /// player character gives 0.
        /// </summary>
        static int CountGuardian(BattleParams attacker, BattleObjectSet bos)
        {
            int count = 0;
            if (attacker.cur_pc != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (attacker.cur_pc.GetGuardians().Length <= i)
                        break;
                    Guardian g = bos.FindGuardianByUid(attacker.cur_pc.GetGuardians()[i]);
                    if (g == null)
                        continue;
                    count++;
                }

                return count;
            }
            return 0;
        }
        

        /// <summary>
        /// 지정타입의 수호정령 갯수
        /// </summary>
        static int CountGuardianIfSameType(BattleParams attacker, int guardian_type, BattleObjectSet bos)
        {
            int count = 0;
            if (attacker.cur_pc != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (attacker.cur_pc.GetGuardians().Length <= i)
                        break;
                    Guardian g = bos.FindGuardianByUid(attacker.cur_pc.GetGuardians()[i]);
                    if (g == null)
                        continue;
                    // guardian_type is compared directly here, without the +6 offset that cases 20
                    // and 28 remove.
                    if (guardian_type == g.GetGuardianType())
                        count++;
                }

                return count;
            }
            return 0;
        }

        /// <summary>
        /// 지정계열 수호정령 갯수
        /// </summary>
        static int CountGuardianIfSameClassType(BattleParams attacker, int class_type, BattleObjectSet bos)
        {
            // Unlike the two counters above, every uid returned by GetGuardians is checked, with
            // no limit of three.
            int count = 0;
            if (attacker.cur_pc != null)
            {
                long[] guardians = attacker.cur_pc.GetGuardians();
                foreach (long guardian in guardians)
                {
                    Guardian ret = bos.FindGuardianByUid(guardian);
                    if (ret != null && ret.GetGuardianClassType() == class_type)
                        count += 1;
                }
            }
            return count;
        }

        /// <summary>
        /// Applies a list of skills to one victim and returns the accumulated result, or null when
        /// the list is empty or no attribute qualified. Each SkillData row must pass the
        /// victim-alive check, the target rule, the attack-turn split, both conditions and the
        /// filter, and then its own proc roll. Passing rows add their effect to one shared
        /// AttackResultData. Only after all rows, and only for a real attack, are dodge, critical,
        /// absorption and recovery resolved and the battle reports filed.
        /// </summary>
        static AttackResultData PerformSkillAttr(BattleParams attacker, BattleParams victim, BattleObjectSet bos, int target_index, List<SkillActive> used_skill, int turn_seq, IdentifyFriendOrFoe iff, SkillAttrFilter filter, bool is_attack_turn, bool is_real_attack)
        {
            if (used_skill.Count == 0)
                return null;

            List<SkillData> skill_data = new List<SkillData>();
            PrepareSkillData(used_skill, skill_data);

            // The last skill in the list is the random source in pvp_simulation and the skill
            // whose type IsCritical checks; both callers put the active skill last.
            SkillActive random_key_generator = used_skill[used_skill.Count - 1];

            AttackResultData ard = null;
            foreach (SkillData sd in skill_data)
            {
                if (victim.IsDead())
                    continue;

                // attacker가 공격하는 대상이 맞는지? 짝이 맞지 않다면 처리하지 않는다.
                if (iff != null && !iff.Invoke(sd, attacker, victim, target_index))
                    continue;

                if (!IsAvailableAttackTurn(attacker, victim, bos, target_index, turn_seq, sd.cond1, sd.cond2, is_attack_turn))
                    continue;

                if (!IsAvailable(attacker, victim, bos, target_index, turn_seq, sd.cond1) || !IsAvailable(attacker, victim, bos, target_index, turn_seq, sd.cond2))
                    continue;

                if (filter != null && !filter.Invoke(sd.attr))
                    continue;

                // The result is created on the first row that passes every check, so a victim with
                // no qualifying rows yields null and gets no entry in the attack result. Report
                // fields are filled only for real attacks.
                if (ard == null)
                {
                    ard = new AttackResultData();
                    ard.target_obj = victim.battle_object;

                    if (is_real_attack)
                    {
                        ard.attacker_report.attacker_type = attacker.battle_owner_type;
                        ard.attacker_report.victim_type = victim.battle_owner_type;
                        ard.attacker_report.try_attack = true;
                        ard.victim_report.attacker_type = attacker.battle_owner_type;
                        ard.victim_report.victim_type = victim.battle_owner_type;
                        ard.victim_report.try_get_blow = true;
                    }
                } // if ( ard== null)

                // For a non-real attack rand stays 0, so every proc check with a non-negative rate
                // passes.
                double rand = 0;
                if (is_real_attack)
                {
                    int rand_int = 0;
                    if (ContentConfig.pvp_simulation)
                    {
                        // In pvp_simulation each row draws from the skill's own generator, not
                        // from the group ones. There is one draw per qualifying row, so the number
                        // and order of rows decide which values later rows receive.
                        rand_int = (int)random_key_generator.GetRandom(1, 1000000);
                    }
                    else
                    {
                        rand_int = Util.IntRandom(0, 1000000);
                    }

                    // Example: 352100 becomes 35.21, so a row with attr_rate 30 is then skipped.
                    rand = rand_int / 10000.0;
                }

                // Stun chance is scaled by series like dodge. A negative comparison uses
                // battle_series_stun_penalty percent and a positive one
                // battle_series_stun_advantage percent; non-positive config falls back to 1.
                // Example: rate 40 with penalty 50 leaves 20.
                if( sd.attr.attr_type == 119)
                {
                    double attr_rate = sd.attr.attr_rate;
                    int series = attacker.hp_series;
                    // IsSeriesOverridden reflects only type-521 rows already processed earlier in
                    // this loop.
                    if (ard.IsSeriesOverridden)
                        series = ard.OverriddenSeries;
                    double scale = 1;
                    int cmp = BattleSeriesComparer.Compare(series, victim.shield_series);
                    if (cmp < 0)
                    {
                        scale = RefConfig.GetInstance().GetDouble("battle_series_stun_penalty") * .01f;
                        if (scale <= 0)
                        {
                            scale = 1;
                            UnityEngine.Debug.LogError("invalid series stun penalty value");
                        }
                    }
                    else if (cmp > 0)
                    {
                        scale = RefConfig.GetInstance().GetDouble("battle_series_stun_advantage") * .01f;
                        if (scale <= 0)
                        {
                            scale = 1;
                            UnityEngine.Debug.LogError("invalid series stun advantage value");
                        }
                    }
                    attr_rate *= scale;
                    if (rand > attr_rate)
                        continue;

                    // Stunned is set on the result before the stun status effect itself is built
                    // by the call below.
                    ard.Stunned = true;
                }
                else if (sd.attr.attr_type == 207)
                {
                    // Cooldown-push rows get the same series scaling, from the skill_turn config
                    // keys.
                    double attr_rate = sd.attr.attr_rate;
                    int series = attacker.hp_series;
                    if (ard.IsSeriesOverridden)
                        series = ard.OverriddenSeries;
                    double scale = 1;
                    int cmp = BattleSeriesComparer.Compare(series, victim.shield_series);
                    if (cmp < 0)
                    {
                        scale = RefConfig.GetInstance().GetDouble("battle_series_skill_turn_penalty") * .01f;
                        if (scale <= 0)
                        {
                            scale = 1;
                            UnityEngine.Debug.LogError("invalid series skill turn penalty value");
                        }
                    }
                    else if (cmp > 0)
                    {
                        scale = RefConfig.GetInstance().GetDouble("battle_series_skill_turn_advantage") * .01f;
                        if (scale <= 0)
                        {
                            scale = 1;
                            UnityEngine.Debug.LogError("invalid series skill turn advantage value");
                        }
                    }
                    attr_rate *= scale;
                    if (rand > attr_rate)
                        continue;
                }
                else if (rand > sd.attr.attr_rate)
                    continue;

                // Adds the row's contribution to ard; a non-null return is a status effect to
                // apply.
                StatusEffectResult ser = PerformSkillAttr(attacker, victim, bos, target_index, sd, turn_seq, ard);
                if (ser != null)
                    ard.StatusEffect.Add(ser);

                // AppliedSkillData keeps every passing row, duplicates included, while the skill
                // id, condition and attribute type lists hold each value once. Condition type 0 is
                // never listed.
                ard.AppliedSkillData.Add(sd);
                if (!ard.AppliedSkillId.Contains(sd.attr.parent_skill_id))
                    ard.AppliedSkillId.Add(sd.attr.parent_skill_id);
                if (sd.cond1.type != 0 && !ard.AppliedConditionType.Contains(sd.cond1.type))
                    ard.AppliedConditionType.Add(sd.cond1.type);
                if (sd.cond2.type != 0 && !ard.AppliedConditionType.Contains(sd.cond2.type))
                    ard.AppliedConditionType.Add(sd.cond2.type);
                if (!ard.AppliedAttrType.Contains(sd.attr.attr_type))
                    ard.AppliedAttrType.Add(sd.attr.attr_type);
            }

            // Post-processing needs at least one applied row, and only a real attack goes further.
            if (used_skill.Count > 0 && ard != null)
            {
				if (is_real_attack)
				{
                    int rand_evade = 0;
					// IgnoreDodge, set by a type-401 row, skips the roll entirely and forces a
					// hit.
					if (!ard.IgnoreDodge) {
						// try_dodge records the raw roll before AdjustMissed can cancel it for
						// same-group hits; the final Missed value drives the attack and dodge
						// reports.
						ard.Missed = IsMissed (attacker, victim, random_key_generator, ard, out rand_evade);
                        ard.victim_report.try_dodge = ard.Missed;
                        ard.Missed = AdjustMissed(attacker, victim, ard);
                        ard.RandEvade = rand_evade;
                        ard.attacker_report.attack = !ard.Missed;
                        ard.victim_report.dodge = ard.Missed;
                    } else {
						ard.Missed = false;
                        ard.attacker_report.attack = true;
                    }

                    int rand_critical = 0;
                    // Critical is rolled only when the summed raw damage is positive, before any
                    // reduction. Results that only heal never crit, so ApplyCriticalRecovery
                    // boosts only gains that come with damage.
                    if (0 < ard.Damage)
                    {
                        ard.Critical = IsCritical(attacker, victim, random_key_generator, ard, out rand_critical);
                        ard.RandCritical = rand_critical;
                        ard.attacker_report.try_critical_attack = true;
                        ard.attacker_report.critical_attack = !ard.Missed;
                    }

					// A miss skips the damage pipeline, but the recovery below still runs.
					if (!ard.Missed) {
						ProcessDamage (attacker, victim, ard);
                        ard.victim_report.get_blow = true;
                        // Reported damage is the total after absorption: shield part plus HP part.
                        ard.attacker_report.damage = ard.GuardianShieldDamage + ard.Damage;
                        ard.victim_report.damage = ard.GuardianShieldDamage + ard.Damage;
                    }

					// Gains are finalised after damage, so the reports carry the scaled values.
					ProcessRecovery (attacker, victim, ard);
                    ard.attacker_report.hp_gain = ard.HpGain;
                    ard.attacker_report.shield_gain = ard.GuardianShieldGain;
                        
                    // Each real attack files one report on the attacker's reporter and one on the
                    // victim's.
                    attacker.battle_object.BattleReporter.AddAttackerReport(ard.attacker_report);
                    victim.battle_object.BattleReporter.AddVictimReport(ard.victim_report );
                }
            }

            return ard;
        }

        /// <summary>
        /// Applies the victim's damage reductions to ard.Damage in a fixed order: general rate,
        /// then flat value; stun-only rate, then value; flat values matching the attacker's class
        /// type 1–4; sleep-only rate, then value. Rates multiply by one minus rate/100, and flat
        /// values subtract and clamp at zero. Example: 1000 with rate 20 becomes 800, and a flat 50
        /// then leaves 750.
        /// </summary>
        static void ProcessReduceDamage(BattleParams attacker, BattleParams victim, AttackResultData ard)
        {
            if (0 < victim.reduce_damage_rate)
            {
                double reduce = victim.reduce_damage_rate;
                // For monster attackers each reduction is first weakened by its config ratio
                // percent. Example: rate 20 with ratio 25 becomes 15.
                if (attacker.battle_object.ObjType == "m")
                {
                    reduce -= System.Math.Round(reduce * RefConfig.GetInstance().GetDouble("monster_attack_reduce_damage_ratio") * .01f, 2);
                    reduce = System.Math.Max(0, reduce);
                }
                ard.Damage = (long)((double)ard.Damage * (1.0f - reduce / 100));
                ard.IsDeduceDamage = true;
            }

            if (0 < victim.reduce_damage_value)
            {
                long reduce = victim.reduce_damage_value;
                if (attacker.battle_object.ObjType == "m")
                {
                    reduce -= (long)System.Math.Round(reduce * RefConfig.GetInstance().GetDouble("monster_attack_reduce_damage_ratio") * .01f, 2);
                    reduce = System.Math.Max(0, reduce);
                }
                ard.Damage = ard.Damage - reduce;
                ard.Damage = System.Math.Max(0, ard.Damage);
                ard.IsDeduceDamage = true;
            }

            // The stun reductions apply only while the victim carries status effect 119.
            if (0 < victim.reduce_damage_rate_by_stun
                && victim.status_effects.HasSameStatusEffect(119))
            {
                double reduce = victim.reduce_damage_rate_by_stun;
                if (attacker.battle_object.ObjType == "m")
                {
                    reduce -= System.Math.Round(reduce * RefConfig.GetInstance().GetDouble("monster_attack_reduce_damage_ratio_by_stun") * .01f, 2);
                    reduce = System.Math.Max(0, reduce);
                }
                ard.Damage = (long)((double)ard.Damage * (1.0f - reduce / 100));
                ard.IsDeduceDamage = true;
            }

            if (0 < victim.reduce_damage_value_by_stun
                && victim.status_effects.HasSameStatusEffect(119))
            {
                long reduce = victim.reduce_damage_value_by_stun;
                if (attacker.battle_object.ObjType == "m")
                {
                    reduce -= (long)System.Math.Round(reduce * RefConfig.GetInstance().GetDouble("monster_attack_reduce_damage_ratio_by_stun") * .01f, 2);
                    reduce = System.Math.Max(0, reduce);
                }
                ard.Damage = ard.Damage - reduce;
                ard.Damage = System.Math.Max(0, ard.Damage);
                ard.IsDeduceDamage = true;
            }

            // Class-type reductions match the attacker's class, and exist only as flat values.
            if( 0 < victim.reduce_damage_value_by_class_type_1
                && attacker.class_type == 1)
            {
                long reduce = victim.reduce_damage_value_by_class_type_1;
                if (attacker.battle_object.ObjType == "m")
                {
                    reduce -= (long)System.Math.Round(reduce * RefConfig.GetInstance().GetDouble("monster_attack_reduce_damage_ratio_by_class_type") * .01f, 2);
                    reduce = System.Math.Max(0, reduce);
                }
                ard.Damage = ard.Damage - reduce;
                ard.Damage = System.Math.Max(0, ard.Damage);
                ard.IsDeduceDamage = true;
            }

            if (0 < victim.reduce_damage_value_by_class_type_2
                && attacker.class_type == 2)
            {
                long reduce = victim.reduce_damage_value_by_class_type_2;
                if (attacker.battle_object.ObjType == "m")
                {
                    reduce -= (long)System.Math.Round(reduce * RefConfig.GetInstance().GetDouble("monster_attack_reduce_damage_ratio_by_class_type") * .01f, 2);
                    reduce = System.Math.Max(0, reduce);
                }
                ard.Damage = ard.Damage - reduce;
                ard.Damage = System.Math.Max(0, ard.Damage);
                ard.IsDeduceDamage = true;
            }

            if (0 < victim.reduce_damage_value_by_class_type_3
                && attacker.class_type == 3)
            {
                long reduce = victim.reduce_damage_value_by_class_type_3;
                if (attacker.battle_object.ObjType == "m")
                {
                    reduce -= (long)System.Math.Round(reduce * RefConfig.GetInstance().GetDouble("monster_attack_reduce_damage_ratio_by_class_type") * .01f, 2);
                    reduce = System.Math.Max(0, reduce);
                }
                ard.Damage = ard.Damage - reduce;
                ard.Damage = System.Math.Max(0, ard.Damage);
                ard.IsDeduceDamage = true;
            }

            if (0 < victim.reduce_damage_value_by_class_type_4
                && attacker.class_type == 4)
            {
                long reduce = victim.reduce_damage_value_by_class_type_4;
                if (attacker.battle_object.ObjType == "m")
                {
                    reduce -= (long)System.Math.Round(reduce * RefConfig.GetInstance().GetDouble("monster_attack_reduce_damage_ratio_by_class_type") * .01f, 2);
                    reduce = System.Math.Max(0, reduce);
                }
                ard.Damage = ard.Damage - reduce;
                ard.Damage = System.Math.Max(0, ard.Damage);
                ard.IsDeduceDamage = true;
            }

            // The sleep reductions apply only while the victim carries status effect 113.
            if (0 < victim.reduce_damage_rate_by_sleeping
                && victim.status_effects.HasSameStatusEffect(113))
            {
                double reduce = victim.reduce_damage_rate_by_sleeping;
                if (attacker.battle_object.ObjType == "m")
                {
                    reduce -= System.Math.Round(reduce * RefConfig.GetInstance().GetDouble("monster_attack_reduce_damage_ratio_by_sleeping") * .01f, 2);
                    reduce = System.Math.Max(0, reduce);
                }
                ard.Damage = (long)((double)ard.Damage * (1.0f - reduce / 100));
                ard.IsDeduceDamage = true;
            }

            if (0 < victim.reduce_damage_value_by_sleeping
                && victim.status_effects.HasSameStatusEffect(113))
            {
                long reduce = victim.reduce_damage_value_by_sleeping;
                if (attacker.battle_object.ObjType == "m")
                {
                    reduce -= (long)System.Math.Round(reduce * RefConfig.GetInstance().GetDouble("monster_attack_reduce_damage_ratio_by_sleeping") * .01f, 2);
                    reduce = System.Math.Max(0, reduce);
                }
                ard.Damage = ard.Damage - reduce;
                ard.Damage = System.Math.Max(0, ard.Damage);
                ard.IsDeduceDamage = true;
            }



        }

        /// <summary>
        /// Turns raw damage into shield and HP damage. Order: additional damage, class-type bonus,
        /// critical, reductions, then absorption by the victim. The pre-absorption split is kept in
        /// OriginalDamage and OriginalShieldDamage. Zero or negative raw damage returns at once, so
        /// additional damage alone never produces a hit.
        /// </summary>
        static void ProcessDamage(BattleParams attacker, BattleParams victim, AttackResultData ard)
        {
            if (ard.Damage <= 0)
                return;

            // AdditionalDamage from type-103 rows is added here, after the critical roll, so it
            // plays no part in whether a critical is rolled.
            ard.Damage += ard.AdditionalDamage;

            if (0 < attacker.gain_damage_value_by_class_type_1)
            {
                if (victim.class_type == 1)
                {
                    ard.Damage += attacker.gain_damage_value_by_class_type_1;
                }
            }
            else if (0 < attacker.gain_damage_value_by_class_type_2)
            {
                if (victim.class_type == 2)
                {
                    ard.Damage += attacker.gain_damage_value_by_class_type_2;
                }
            }
            else if (0 < attacker.gain_damage_value_by_class_type_3)
            {
                if (victim.class_type == 3)
                {
                    ard.Damage += attacker.gain_damage_value_by_class_type_3;
                }
            }
            else if (0 < attacker.gain_damage_value_by_class_type_4)
            {
                if (victim.class_type == 4)
                {
                    ard.Damage += attacker.gain_damage_value_by_class_type_4;
                }
            }

            // Critical scaling comes before reductions, so the reductions act on the boosted
            // amount.
            if (ard.Critical)
            {
                ard.Damage = ApplyCriticalDamage(attacker, victim, ard);
            }
            ProcessReduceDamage(attacker, victim, ard);

            // The original values record the split before absorption. Unless IgnoreShield is set,
            // the whole damage counts as shield damage and OriginalDamage drops to 0; with
            // IgnoreShield it stays entirely HP damage.
            ard.OriginalDamage = ard.Damage;    
            ard.OriginalShieldDamage = ard.GuardianShieldDamage;

            long ori_shield_gain = (long)(ard.OriginalDamage * 1.0f);
            if (ard.IgnoreShield)
                ori_shield_gain = 0;
            ard.OriginalShieldDamage += ori_shield_gain;
            ard.OriginalDamage -= ori_shield_gain;

            // Absorption uses the overridden series when a type-521 row applied.
            int series = attacker.hp_series;
            if (ard.IsSeriesOverridden)
                series = ard.OverriddenSeries;
            // Three absorption modes. With IgnoreShield, the victim computes HP damage directly.
            // With IgnoreHp, and by default, everything goes into GuardianShieldDamage and Damage
            // is zeroed.
            if (ard.IgnoreShield)
            {
                ard.Damage = victim.GetIgnoreShieldAbsorbDamage(series, ard.Damage);
            }
            else if (ard.IgnoreHp)
            {
                ard.GuardianShieldDamage = victim.GetIgnoreHpAbsorbDamage(series, ard.Damage);
                ard.Damage = 0;
            }
            else
            {
                ard.GuardianShieldDamage = victim.GetAbsorbDamage(series, ard.Damage);
                ard.Damage = 0;
            }

            // 가드완 대미지가 가드완 쉴드 이상이면, 원래 들어온 대미지에 남은 부족분을 합쳐준다.
            long reminder = victim.guardian_shield - ard.GuardianShieldDamage;
            // Shield damage beyond the current guardian shield spills into HP unless IgnoreHp is
            // set. Example: shield 300 and shield damage 500 give a reminder of −200, so shield
            // damage becomes 300 and Damage 200.
            if( 0 > reminder )
            {
                if (!ard.IgnoreHp)
                {
                    ard.GuardianShieldDamage += reminder;
                    ard.Damage -= reminder;
                }
            }

            // 원래 들어온 대미지가 수호령쉴드 이상이면, 원래 들어온 대미지에 남은 부족분을 합쳐준다.
            reminder = victim.guardian_shield - ard.OriginalShieldDamage;
            // The same spill applies to the original split, so both views agree on overflow.
            if (reminder < 0 && !ard.IgnoreHp)
            {
                ard.OriginalShieldDamage += reminder;
                ard.OriginalDamage -= reminder;
            }


            // All four values are floored at zero. With IgnoreHp, an overflow stays on the shield
            // side.
            ard.OriginalShieldDamage = System.Math.Max(0, ard.OriginalShieldDamage);
            ard.OriginalDamage = System.Math.Max(0, ard.OriginalDamage);
            ard.GuardianShieldDamage = System.Math.Max(0, ard.GuardianShieldDamage);
            ard.Damage = System.Math.Max(0, ard.Damage);
        }

        /// <summary>
        /// Critical hits also boost recovery by one plus critical_recovery_rate/100. A missing or
        /// non-positive config value means 150, a factor of 2.5, so an HpGain of 100 becomes 250.
        /// Only positive gains are scaled, which leaves the negative drains of types 184 and 185
        /// unchanged.
        /// </summary>
        static void ApplyCriticalRecovery(BattleParams attacker, BattleParams victim, AttackResultData ard)
        {
            if (!ard.Critical)
                return;

            double critical_recovery = RefConfig.GetInstance().GetDouble("critical_recovery_rate");
            if (critical_recovery <= 0)
                critical_recovery = 150;
            double rate = 1 + critical_recovery / 100;
            if (0 < ard.HpGain)
                ard.HpGain = (long)(ard.HpGain * rate);
            if (0 < ard.GuardianShieldGain)
                ard.GuardianShieldGain = (long)(ard.GuardianShieldGain * rate);
        }

        /// <summary>
        /// Finalises recovery in this order: critical boost; the attacker's gain rate and flat
        /// bonus for HP and shield; the same bonuses for persistent gains in new status effects,
        /// which get no critical boost; then the extra gains from types 511 and 512, added without
        /// scaling. Under the guardian_evolve patch, an attacker flagged to ignore HP or shield
        /// gain ends with that gain at zero, after all other steps.
        /// </summary>
        static void ProcessRecovery(BattleParams attacker, BattleParams victim, AttackResultData ard)
        {
            ApplyCriticalRecovery(attacker, victim, ard);

            if (0 < ard.HpGain)
            {
                if (0 < attacker.hp_gain_rate)
                    ard.HpGain = (long)((double)ard.HpGain * (1 + attacker.hp_gain_rate / 100));
                if (0 < attacker.hp_gain_value)
                    ard.HpGain += attacker.hp_gain_value;
            }
            if (0 < ard.GuardianShieldGain)
            {
                if (0 < attacker.shield_gain_rate)
                    ard.GuardianShieldGain = (long)((double)ard.GuardianShieldGain * (1 + attacker.shield_gain_rate / 100));
                if (0 < attacker.shield_gain_value)
                    ard.GuardianShieldGain += attacker.shield_gain_value;
            }

            // Persistent gains are scaled here, once, as part of building the result.
            foreach (StatusEffectResult ser in ard.StatusEffect)
            {
                if (0 < ser.persistent_hp_gain)
                {
                    if (0 < attacker.hp_gain_rate)
                        ser.persistent_hp_gain = (long)((double)ser.persistent_hp_gain * (1 + attacker.hp_gain_rate / 100));
                    if (0 < attacker.hp_gain_value)
                        ser.persistent_hp_gain += attacker.hp_gain_value;
                }
                if (0 < ser.persistent_guardian_shield_gain)
                {
                    if (0 < attacker.shield_gain_rate)
                        ser.persistent_guardian_shield_gain = (long)(ser.persistent_guardian_shield_gain * (1 + attacker.shield_gain_rate / 100));
                    if (0 < attacker.shield_gain_value)
                        ser.persistent_guardian_shield_gain += attacker.shield_gain_value;
                }
            }

            if (0 < ard.ExtraHpGain)
            {
                ard.HpGain += ard.ExtraHpGain;
            }
            if (0 < ard.ExtraShieldGain)
            {
                ard.GuardianShieldGain += ard.ExtraShieldGain;
            }

            if (VersionConfig.IsPatchApplied("guardian_evolve"))
            {
                if (attacker.ignore_hp_gain)
                    ard.HpGain = 0;

                if (attacker.ignore_shield_gain)
                    ard.GuardianShieldGain = 0;
            }
        }

        /// <summary>
        /// Adds one attribute's effect to ard. Amounts come from the skill owner's params
        /// (sd.owner, prepared here), not from the attacker argument, and each case adds to the
        /// running totals unless noted. Types not listed go to PerformStatusEffect, whose result is
        /// returned. Type 0 does nothing.
        /// </summary>
        static StatusEffectResult PerformSkillAttr(BattleParams attacker, BattleParams victim, BattleObjectSet bos, int target_index, SkillData sd, int turn_seq, AttackResultData ard)
        {
            SkillAttr sa = sd.attr;
            BattleParams owner = new BattleParams(sd.owner);
            if (sa.attr_type == 0)
                return null;

            BattleParams sd_owner = owner;
            // The owner params are prepared before any amount is read from them.
            sd_owner.PrepareParams();

            // 합연산임

            switch (sa.attr_type)
            {
                // Example: attack_max 2000 with param1 150 adds 3000 damage.
                case 101:
                    {
                        //1	공격력(attack_power) sa.attr_param%
                        ard.Damage += (long)((double)sd_owner.attack_max * (sa.attr_param1 / 100.0f));
                    }
                    break;
                // Flat damage taken from param1.
                case 102:
                    ard.Damage += (long)sa.attr_param1;
                    break;
                // Kept apart from Damage; ProcessDamage adds it only when the base damage is
                // positive.
                case 103:   // 추가대미지
                    ard.AdditionalDamage += (long)sa.attr_param1;
                    break;



                // Takes the highest value of field param1 across the owner's guardians found in
                // the set, then adds param2 percent of it. Values 300 and 500 with param2 50 add
                // 250. Owners without a player character add nothing.
                case 171:   //특정필드값 붙은 수호정령 중 가장 높은 값
                    {
                        long target_guardian_value = 0;

                        if (sd_owner.cur_pc != null)
                        {
                            long[] guardians = sd_owner.cur_pc.GetGuardians();
                            foreach (long guardian in guardians)
                            {
                                Guardian ret = bos.FindGuardianByUid(guardian);
                                if (ret != null)
                                {
                                    int temp_value = ret.GetValueByField((int)sa.attr_param1);
                                    if (target_guardian_value < temp_value)
                                        target_guardian_value = temp_value;
                                }
                            }
                            target_guardian_value = (long)((double)target_guardian_value * (sa.attr_param2 / 100.0f));
                            ard.Damage += target_guardian_value;
                        }
                    }
                    break;
                // Sums field param2 over guardians whose type equals param1 − 6, adds
                // EquipGuardianAttack, and adds param3 percent of the total as damage.
                case 172:   //지정속성 수호령들의 지정필드 수치 모두 합산
                    {
                        long target_guardian_value = 0;

                        if (sd_owner.cur_pc != null)
                        {
                            long[] guardians = sd_owner.cur_pc.GetGuardians();
                            foreach (long guardian in guardians)
                            {
                                Guardian ret = bos.FindGuardianByUid(guardian);
                                if (ret != null)
                                {
                                    if (ret.GetGuardianType() == sa.attr_param1 - 6)
                                        target_guardian_value += ret.GetValueByField((int)sa.attr_param2);
                                }
                            }
                            target_guardian_value += sd_owner.cur_pc.EquipGuardianAttack;
                            target_guardian_value = (long)((double)target_guardian_value * (sa.attr_param3 / 100.0f));
                            ard.Damage += target_guardian_value;
                        }
                    }
                    break;
                // Most field-based types follow this form: the owner's field param1 times param2
                // percent. Example: a field value of 1200 with param2 25 adds 300.
                case 173:   //시전자의 지정수치(attack_field) * 지정수치(field_value)%
                    ard.Damage += (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                    break;
                case 176:   //시전자의 지정수치(attack_field) * 지정수치(field_value)% , 회복
                    ard.HpGain += (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                    break;
                // Class-type version of 172: guardians match when ClassType equals param1 − 10.
                case 182:   //지정계열 수호령들의 계열 지정된 수치 모두 합산
                    if (sd_owner.cur_pc != null)
                    {
                        long target_guardian_value = 0;
                        long[] guardians = sd_owner.cur_pc.GetGuardians();
                        foreach (long guardian in guardians)
                        {
                            Guardian ret = bos.FindGuardianByUid(guardian);
                            if (ret != null)
                            {
                                if (ret.ClassType == sa.attr_param1 - 10)
                                    target_guardian_value += ret.GetValueByField((int)sa.attr_param2);
                            }
                        }
                        target_guardian_value += sd_owner.cur_pc.EquipGuardianAttack;
                        target_guardian_value = (long)((double)target_guardian_value * (sa.attr_param3 / 100.0f));
                        ard.Damage += target_guardian_value;
                    }
                    break;
                // param1 picks the lost amount (2 shield, 4 HP), and param3 picks which gain
                // receives param2 percent of it; this case writes that gain directly. An unknown
                // param1 logs and leaves the value 0.
                case 183:   //시전자의 잃은 hp/shield 의 param2%만큼 지정 자원 회복
                    {
                        long value = 0;
                        switch ((int)sa.attr_param1)
                        {
                            case 2:
                                value = sd_owner.guardian_shield_max - sd_owner.guardian_shield;
                                break;
                            case 4:
                                value = sd_owner.hp_max - sd_owner.hp;
                                break;
                            default:
                                UnityEngine.Debug.LogError("invalid field type! - attr.attr_type : " + sa.attr_type + ", attr.attr_param1 : " + sa.attr_param1);
                                break;
                        }
                        value = (long)((double)value * (sa.attr_param2 / 100.0f));

                        switch ((int)sa.attr_param3)
                        {
                            case 2:
                                ard.GuardianShieldGain = value;
                                break;
                            case 4:
                                ard.HpGain = value;
                                break;
                            default:
                                UnityEngine.Debug.LogError("invalid field type! - attr.attr_type : " + sa.attr_type + ", attr.attr_param3 : " + sa.attr_param3);
                                break;
                        }
                    }
                    break;
                // Drain: param1 percent of the victim's shield, capped at the shield, is
                // subtracted from GuardianShieldGain, and param2 percent of it becomes HP gain.
                // Shield 1000 with params 30 and 50 gives −300 shield and +150 HP.
                case 184:   //대상자 쉴드 param1%만큼 차감, 차감량의 param2%만큼 HP 회복
                    {
                        long reduced = (long)((double)victim.guardian_shield * (sa.attr_param1 / 100.0f));
                        if (victim.guardian_shield < reduced)
                            reduced = victim.guardian_shield;
                        ard.GuardianShieldGain -= reduced;
                        ard.HpGain += (long)((double)reduced * (sa.attr_param2 / 100.0f));
                    }
                    break;
                // Mirror of 184: drains the victim's HP, capped at its HP, and turns param2
                // percent of it into shield gain.
                case 185:   //대상자 HP param1%만큼 차감, 차감량의 param2%만큼 쉴드 회복
                    {
                        long reduced = (long)((double)victim.hp * (sa.attr_param1 / 100.0f));
                        if (victim.hp < reduced)
                            reduced = victim.hp;
                        ard.HpGain -= reduced;
                        ard.GuardianShieldGain += (long)((double)reduced * (sa.attr_param2 / 100.0f));
                    }
                    break;
                // Types 186–188 deal field-based damage and return param3 percent of it as gain.
                // 187 also sets IgnoreHp and pays back shield, while 188 sets IgnoreShield and
                // pays back HP.
                case 186: //시전자의 지정수치(attack_field) * 지정수치(field_value)% 대미지 및 회복
                    {
                        long target_value = (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                        ard.Damage += target_value;
                        ard.HpGain += (long)(target_value * (sa.attr_param3 / 100.0f));
                    }
                    break;
                case 187:
                    {
                        long target_value = (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                        ard.Damage += target_value;
                        ard.IgnoreHp = true;
                        ard.GuardianShieldGain += (long)(target_value * (sa.attr_param3 / 100.0f));

                    }
                    break;
                case 188:
                    {
                        long target_value = (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                        ard.Damage += target_value;
                        ard.IgnoreShield = true;
                        ard.HpGain += (long)(target_value * (sa.attr_param3 / 100.0f));
                    }
                    break;
                case 201:           //201	대미지 = 시전자의 지정필드값 * 지정필드값% (공격력, 동상, 화상, 현혹, 봉인 등 상태이상 기술)
                    ard.Damage += (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                    break;
                case 202:           //202	회복 = 시전자의 지정필드값 * 지정필드값% (체력, 수호령체력 회복 기술)
                    ard.HpGain += (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                    break;
                case 203:           //203	회복 = 시전자의 지정필드값 * 지정필드값% (쉴드 회복 기술)
                    ard.GuardianShieldGain += (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                    break;
                // Types 204 and 222 scale from the victim's stats and set IgnoreShield, so
                // ProcessDamage takes its HP-only path for them.
                case 204:           //204	지정필드의 대상자 최대값(max_hp) * 지정필드값% (고정대미지)
                    ard.Damage += (long)(victim.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                    ard.IgnoreShield = true;
                    break;
                // Type 205 adds damage only to the chosen target and 206 only to everyone else; in
                // the self-cast pass target_index is the original attacker.
                case 205: //205	지정필드의 대상자 타입 : 대상자만 대미지 (대상자만 대미지)
                    if (target_index == victim.battle_object.ObjId)
                        ard.Damage += (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                    break;
                case 206: //206	지정필드의 대상자 타입 : 대상자만 대미지 x ( 대상자 제외 지정필드만큼 대미지 )
                    if (target_index != victim.battle_object.ObjId)
                        ard.Damage += (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                    break;
                // Adds param1 turns of cooldown push. For non-monster victims, a condition of type
                // 10 in either slot records its param1 as the condition turn, with cond2 winning
                // when both have one.
                case 207:           //207	스킬 시간 밀림 효과
                    ard.CoolTimePenalty += (int)sa.attr_param1;
                    if (victim.battle_object.ObjType != "m")  // 몬스터는 공격이 스킬이므로 턴에 의한 지연 비적용
                    {
                        if (sd.cond1.type == 10)
                            ard.CoolTimePenaltyConditionTurn = sd.cond1.param1;
                        if (sd.cond2.type == 10)
                            ard.CoolTimePenaltyConditionTurn = sd.cond2.param1;
                    }
                    break;
                case 215: // 체력회복 = 시전자 최대HP * sa.attr_param1 % 회복
                    ard.HpGain += (long)(sd_owner.hp_max * (sa.attr_param1 / 100.0f));
                    break;
                case 216:           //param3 제한횟수
                    // Damage scales with the turn counter, capped by param3; types 303 and 304 do
                    // the same. Turn 5 with param3 3 multiplies the field amount by 3.
                    ard.Damage += (long)(System.Math.Min(turn_seq, (int)sa.attr_param3) * (sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f)));
                    break;
                case 222://대미지 = 대상자의 최대HP * attr_param1 %
                    ard.Damage += (long)(victim.hp_max * (sa.attr_param1 / 100.0f));
                    ard.IgnoreShield = true;
                    break;
                // Types 225, 242 and 243 draw their percentage from Util.FloatRandom between
                // param2 and param3, not from the pvp generators.
                case 225:
                    ard.Damage += (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (Util.FloatRandom((float)sa.attr_param2, (float)sa.attr_param3) / 100.0f));
                    break;
                case 227:
                    ard.CoolTimePenalty -= (int)sa.attr_param1;
                    break;
                case 230: // 리더 수호령 시간단축
                    ard.LeaderCoolTimePenalty -= (int)sa.attr_param1;
                    break;
                case 231: // 리더 수호령 시간연장
                    ard.LeaderCoolTimePenalty += (int)sa.attr_param1;
                    break;
                // Types 232 and 233 set the penalty to −param2 or +param2, replacing any earlier
                // total, when the victim is a guardian of type param1 − 6.
                case 232: // 타겟이 해당 속성의 수호령일 시 timepenalty 감소
                    if ("g" == victim.battle_object.ObjType &&
                        victim.cur_guardian.GetGuardianType() == sa.attr_param1 - 6)
                        ard.CoolTimePenalty = (long)-sa.attr_param2;
                    break;
                case 233: // 타겟이 해당 속성의 수호령일 시 timepenalty 증가
                    if ("g" == victim.battle_object.ObjType &&
                        victim.cur_guardian.GetGuardianType() == sa.attr_param1 - 6)
                        ard.CoolTimePenalty = (long)sa.attr_param2;
                    break;
                case 234: // 타겟이 상태이상 안걸림
                    ard.CureStatusEffect = (int)sa.attr_param1;
                    break;
                // DoubleTurn is true when a Util.FloatRandom draw from 0 to 100 is at most param1.
                case 239: // 즉시 쿨타임 있는 스킬(ex.봉인 해제)을 해당 턴에 사용할 수 있음
                    ard.DoubleTurn = Util.FloatRandom(0f, 100f) <= sa.attr_param1 ? true : false;
                    break;
                case 240:
                    ard.GuardianShieldGain += (long)(sd_owner.guardian_shield_max * (sa.attr_param1 / 100.0f));
                    break;
                case 241:
                    ard.Damage += (long)(sd_owner.guardian_shield_max * (sa.attr_param1 / 100.0f));
                    ard.IgnoreHp = true;
                    break;
                case 242://시전자의 지정필드값 * 지정필드( 무작위 x% ~ 무작위 y% )%
                    ard.Damage += (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (Util.FloatRandom((float)sa.attr_param2, (float)sa.attr_param3) / 100.0f));
                    ard.IgnoreShield = true;
                    break;
                case 243://시전자의 지정필드값 * 지정필드( 무작위 x% ~ 무작위 y% )%
                    ard.Damage += (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (Util.FloatRandom((float)sa.attr_param2, (float)sa.attr_param3) / 100.0f));
                    ard.IgnoreHp = true;
                    break;
                case 244://대상자의 지정필드값 * 지정필드값%
                    ard.Damage += (long)(victim.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                    break;
                case 245://대상자의 지정필드값 * 지정필드값% ignore hp
                    ard.Damage += (long)(victim.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                    ard.IgnoreHp = true;
                    break;
                case 301:
                    ard.Damage += (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                    ard.IgnoreHp = true;
                    break;
                case 303:           //param3 제한횟수
                    ard.Damage += (long)(System.Math.Min(turn_seq, (int)sa.attr_param3) * (sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f)));
                    ard.IgnoreHp = true;
                    break;
                case 304:           //param3 제한횟수
                    ard.Damage += (long)(System.Math.Min(turn_seq, (int)sa.attr_param3) * (sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f)));
                    ard.IgnoreShield = true;
                    break;
                case 305:
                    ard.Damage += (long)(sd_owner.GetFieldValue((int)sa.attr_param1) * (sa.attr_param2 / 100.0f));
                    ard.IgnoreShield = true;
                    break;
                // Read after the row loop, where it skips the dodge roll.
                case 401: //회피불가
                    ard.IgnoreDodge = true;
                    break;
                case 511:           // 추가 HP 회복
                    ard.ExtraHpGain += (long)sa.attr_param1;
                    break;
                case 512:           // 추가 쉴드 회복
                    ard.ExtraShieldGain += (long)sa.attr_param1;
                    break;

                // Changes the series used by later rows' stun and cooldown checks and by dodge,
                // critical and absorption; rows before it keep the attacker's series.
                case 521: // 스킬 데미지에 한하여 속성을 변환해서 때리기
                    ard.IsSeriesOverridden = true;
                    ard.OverriddenSeries = (int)sa.attr_param1;
                    break;

                // Everything else is treated as a status effect, built with the owner as attacker.
                default:
                    return PerformStatusEffect(sd_owner, victim, bos, target_index, sa, turn_seq, ard);
            }
            return null;
        }

        /// <summary>
        /// Builds the StatusEffectResult for one attribute: common fields first, then the
        /// type-specific value, and finally series scaling for the persistent damage fields. Types
        /// not in the switch return null, so no effect is added.
        /// </summary>
        static StatusEffectResult PerformStatusEffect(BattleParams attacker, BattleParams victim, BattleObjectSet bos, int target_index, SkillAttr attr, int turn_seq, AttackResultData ard)
        {
            if (attr.attr_type == 0)
                return null;

            StatusEffectResult ser = new StatusEffectResult();
            ser.applied_turn_seq = turn_seq;
            ser.attacker_type = attacker.battle_owner_type;
            ser.attacker_ref_id = attacker.battle_object.GetRefID();
            ser.victim_type = victim.battle_owner_type;
            ser.skill_id = attr.parent_skill_id;

			RefSkillStatusEffect.RefSkillStatusEffect_Record ss_rec = RefSkillStatusEffect.GetStatusEffect(attr.attr_type);
			int status_type = ss_rec.status_type;
			ser.type = attr.attr_type;
			// persistence combines the configured duration with the status type from
			// RefSkillStatusEffect: persistence 3 with status_type 1 gives 7.
			ser.persistence = attr.attr_persistence * 2 + status_type;
            ser.attr_target_type = attr.attr_target_type;
            
            switch (attr.attr_type)
            {
                case 111:   //Immune
                    ser.immunity = true;
                    break;
                case 112:   //Invincibility
                    ser.invincible = true;
                    break;
                case 113:   //Sleeping
                    ser.sleeping = true;
                    break;
                // The ratio is stored as a fraction, so param2 50 gives 0.5; PostAttack multiplies
                // the HP damage after absorption by it.
                case 115:   //counter_attack_damage_ratio
                    ser.counter_attack_damage_ratio = attr.attr_param2 / 100.0f;
                    break;
                // Vampire gain is param1 percent of the victim's HP plus shield at this moment;
                // PostAttack later copies it into HpGain.
                case 117:   //Vampire
                    ser.persistent_hp_gain = (long)((double)(victim.hp + victim.guardian_shield) * (attr.attr_param1 / 100.0f));
                    ser.vampire = true;
                    break;
                case 119://stunned ( 기절 )
                    ser.stunned = true;
                    break;
                case 120: //counter_attack_damage
                    ser.counter_attack_damage = (long)(attacker.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                    break;
                case 121:   //penetration
                    ser.penetration = true;
                    break;
                case 123: //persistent_last_tick_damage
                    ser.persistent_last_tick_damage = (long)(attacker.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                    break;
                case 124: //persistent_last_tick_hp_damage
                    ser.persistent_last_tick_hp_damage = (long)(attacker.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                    break;
                case 125: //Petrification
                    ser.petrification = true;
                    break;
                case 126: //ignore_hp_gain
                    ser.ignore_hp_gain = true;
                    break;
                case 127: //ignore_shield_gain
                    ser.ignore_shield_gain = true;
                    break;
                case 131:
                    ser.persistent_hp_gain = (long)(attacker.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                    break;
                // Types 132–134 read the attacker's field and 138–140 the victim's. Each applies
                // the attacker's matching blood, poison or fire bonus, first as a percentage and
                // then as a flat amount.
                case 132: //persistent_hp_damage
                    {
                        ser.persistent_hp_damage = (long)(attacker.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                        if (attacker.blood_persistent_damage_rate > 0)
                            ser.persistent_hp_damage = (long)((double)ser.persistent_hp_damage * (1 + attacker.blood_persistent_damage_rate / 100));
                        if (attacker.blood_persistent_damage_value > 0)
                            ser.persistent_hp_damage += attacker.blood_persistent_damage_value;
                    }
                    break;
                case 133: //persistent_hp_damage
                    {
                        ser.persistent_hp_damage = (long)(attacker.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                        if (attacker.poison_persistent_damage_rate > 0)
                            ser.persistent_hp_damage = (long)((double)ser.persistent_hp_damage * (1 + attacker.poison_persistent_damage_rate / 100));
                        if (attacker.poison_persistent_damage_value > 0)
                            ser.persistent_hp_damage += attacker.poison_persistent_damage_value;
                    }
                    break;
                case 134: //persistent_hp_damage
                    {
                        ser.persistent_hp_damage = (long)(attacker.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                        if (attacker.fire_persistent_damage_rate > 0)
                            ser.persistent_hp_damage = (long)((double)ser.persistent_hp_damage * (1 + attacker.fire_persistent_damage_rate / 100));
                        if (attacker.fire_persistent_damage_value > 0)
                            ser.persistent_hp_damage += attacker.fire_persistent_damage_value;
                    }
                    break;
                case 135:
                    ser.persistent_guardian_shield_gain = (long)(attacker.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                    break;
                // Types 136 and 142 are the shield counterparts, using the weakening bonus.
                case 136: //persistent_guardian_shield_damage
                    {
                        ser.persistent_guardian_shield_damage = (long)(attacker.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                        if (attacker.weakening_persistent_damage_rate > 0)
                            ser.persistent_guardian_shield_damage = (long)((double)ser.persistent_guardian_shield_damage * (1 + attacker.weakening_persistent_damage_rate / 100));
                        if (attacker.weakening_persistent_damage_value > 0)
                            ser.persistent_guardian_shield_damage += attacker.weakening_persistent_damage_value;
                    }
                    break;
                case 137:
                    ser.persistent_hp_gain = (long)(victim.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                    break;
                case 138: //persistent_hp_damage
                    {
                        ser.persistent_hp_damage = (long)(victim.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                        if (attacker.blood_persistent_damage_rate > 0)
                            ser.persistent_hp_damage = (long)((double)ser.persistent_hp_damage * (1 + attacker.blood_persistent_damage_rate / 100));
                        if (attacker.blood_persistent_damage_value > 0)
                            ser.persistent_hp_damage += attacker.blood_persistent_damage_value;
                    }
                    break;
                case 139: //persistent_hp_damage
                    {
                        ser.persistent_hp_damage = (long)(victim.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                        if (attacker.poison_persistent_damage_rate > 0)
                            ser.persistent_hp_damage = (long)((double)ser.persistent_hp_damage * (1 + attacker.poison_persistent_damage_rate / 100));
                        if (attacker.poison_persistent_damage_value > 0)
                            ser.persistent_hp_damage += attacker.poison_persistent_damage_value;
                    }
                    break;
                case 140: //persistent_hp_damage
                    {
                        ser.persistent_hp_damage = (long)(victim.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                        if (attacker.fire_persistent_damage_rate > 0)
                            ser.persistent_hp_damage = (long)((double)ser.persistent_hp_damage * (1 + attacker.fire_persistent_damage_rate / 100));
                        if (attacker.fire_persistent_damage_value > 0)
                            ser.persistent_hp_damage += attacker.fire_persistent_damage_value;
                    }
                    break;
                case 141:
                    ser.persistent_guardian_shield_gain = (long)(victim.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                    break;
                case 142: //persistent_guardian_shield_damage
                    {
                        ser.persistent_guardian_shield_damage = (long)(victim.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                        if (attacker.weakening_persistent_damage_rate > 0)
                            ser.persistent_guardian_shield_damage = (long)((double)ser.persistent_guardian_shield_damage * (1 + attacker.weakening_persistent_damage_rate / 100));
                        if (attacker.weakening_persistent_damage_value > 0)
                            ser.persistent_guardian_shield_damage += attacker.weakening_persistent_damage_value;
                    }
                    break;
                // Types 143–146 store temporary changes to max HP or max shield; 144 and 146 store
                // them negated.
                case 143: //increase-temporal_hp_max(attr.attr_param1 * attr.attr_param2 %)
                    ser.temporal_hp_max_gain = (long)(attacker.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                    break;
                case 144: //increase-temporal_hp_max(-attr.attr_param1 * attr.attr_param2 / 100.0f %)
                    ser.temporal_hp_max_gain = (long)-(attacker.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                    break;
                case 145: //increase-temporal_hp_max(attr.attr_param1 * attr.attr_param2 %)
                    ser.temporal_guardian_shield_max_gain = (long)(attacker.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                    break;
                case 146: //increase-temporal_hp_max(-attr.attr_param1 * attr.attr_param2 / 100.0f %)
                    ser.temporal_guardian_shield_max_gain = (long)-(attacker.GetFieldValue((int)attr.attr_param1) * (attr.attr_param2 / 100.0f));
                    break;

                // Percent modifiers become multipliers, so param1 20 gives 1.2 for an increase and
                // 0.8 for a decrease. The ++ and -- variants store param1 as a signed additive
                // amount instead.
                case 151:   //gain_attack (공격력 증가 %)
                    ser.gain_attack = 1 + attr.attr_param1/100f;
                    break;
                case 152:   //gain_attack (공격력 감소 %)
                    ser.gain_attack = 1 - attr.attr_param1 / 100f;
                    break;
                case 153:   //gain_guardian_attack (공격력 증가 %)
                    ser.gain_guardian_attack = 1 + attr.attr_param1 / 100f;
                    break;
                case 154:   //gain_guardian_attack (공격력 감소 %)
                    ser.gain_guardian_attack = 1 - attr.attr_param1 / 100f;
                    break;
                case 155:   //gain_critical_rate (증가 %)
                    ser.gain_critical_rate = 1 + attr.attr_param1 / 100f;
                    break;
                case 156:   //gain_critical_rate (증가++)
                    ser.additional_critical_rate = attr.attr_param1;
                    break;
                case 157:   //gain_critical_rate (감소 %)
                    ser.gain_critical_rate = 1 - attr.attr_param1 / 100f;
                    break;
                case 158:   //gain_critical_rate (감소--)
                    ser.additional_critical_rate = -attr.attr_param1;
                    break;
                case 159:   //gain_dodge_rate (증가 %)
                    ser.gain_dodge_rate = 1 + attr.attr_param1 / 100f;
                    break;
                case 160:   //gain_dodge_rate (증가++)
                    ser.additional_dodge_rate = attr.attr_param1;
                    break;
                case 161:   //gain_dodge_rate (감소 %)
                    ser.gain_dodge_rate = 1 - attr.attr_param1 / 100f;
                    break;
                case 162:   //gain_dodge_rate (감소--)
                    ser.additional_dodge_rate = -attr.attr_param1;
                    break;
                case 164:   //additional_attack (증가++)
                    ser.additional_attack = (long)attr.attr_param1;
                    break;
                case 165:   //additional_attack (감소 - -)
                    ser.additional_attack = (long)(-attr.attr_param1);
                    break;
                case 167:   //additional_guardian_attack (증가++)
                    ser.additional_guardian_attack = (long)attr.attr_param1;
                    break;
                case 168:   //additional_guardian_attack (감소--)
                    ser.additional_guardian_attack = (long)(-attr.attr_param1);
                    break;
                // Type 169 records which effect type the holder is immune to; PostAttack compares
                // newly applied effects against immune_by.
                case 169://face off SKILL(169)에 의한 대상자 면역
                    ser.immune_by = (int)attr.attr_param1;
                    ser.immunity = true;
                    break;
                // Reduction and gain-rate cases add param1 to the effect's field rather than
                // replacing it.
                case 189: // 대미지 감소 
                    ser.reduce_damage_rate += attr.attr_param1;
                    break;
                case 190: // 대미지 감소
                    ser.reduce_damage_value += (long)attr.attr_param1;
                    break;
                case 191: // 스턴에 의한 대미지 감소
                    ser.reduce_damage_rate_by_stun += attr.attr_param1;
                    break;
                case 192: // 스턴에 의한 대미지 감소
                    ser.reduce_damage_value_by_stun += (long)attr.attr_param1;
                    break;
                case 239: // Hp 회복량 증가
                    ser.hp_gain_rate += attr.attr_param1;
                    break;
                case 215: // 쉴드 회복량 증가
                    ser.shield_gain_rate += attr.attr_param1;
                    break;
                case 402: // 해당 속성값만 확정적으로 회피 
                    ser.force_dodge_rate = attr.attr_param1;
                    break;
                case 403: // 해당 속성값만 확정적으로 치명타 (데미지가 발생하지 않는 event 계열 skill에는 적용안됨)
                    ser.force_critical_rate = attr.attr_param1;
                    break;
                // Unlisted types return null before any series scaling.
                default:
                    return null;
            }

            // 시리즈 차이에 따른 대미지/회복량 보정
            if( (0 < ser.persistent_hp_damage ) || ( 0 < ser.persistent_guardian_shield_damage)
                || ( 0 < ser.persistent_last_tick_damage) || (0 < ser.persistent_last_tick_hp_damage))
            {
                // Only effects with a positive persistent damage field are scaled. Config
                // percentages become factors, falling back to 1 with a log when non-positive. HP
                // damage and last-tick HP damage compare against the victim's HP series; shield
                // damage and last-tick damage compare against its shield series. All use the
                // attacker's own series, never a type-521 override. Example: penalty 80 turns 500
                // into 400.
                double penalty_scale = RefConfig.GetInstance().GetDouble("battle_series_damage_penalty") * .01f;
                double advantage_scale = RefConfig.GetInstance().GetDouble("battle_series_damage_advantage") * .01f;
                if (penalty_scale <= 0f)
                {
                    penalty_scale = 1;
                    UnityEngine.Debug.LogError("invalid series penalty value");
                }
                if (advantage_scale <= 0f)
                {
                    advantage_scale = 1;
                    UnityEngine.Debug.LogError("invalid series advantage value");
                }
                if (0 < ser.persistent_hp_damage)
                {
                    int cmp = BattleSeriesComparer.Compare(attacker.hp_series, victim.hp_series);
                    if (cmp < 0)
                    {
                        ser.persistent_hp_damage = (long)((double)ser.persistent_hp_damage * penalty_scale);
                    }
                    else if (cmp > 0)
                    {
                        ser.persistent_hp_damage = (long)((double)ser.persistent_hp_damage * advantage_scale);
                    }
                }

                if (0 < ser.persistent_guardian_shield_damage)
                {
                    int cmp = BattleSeriesComparer.Compare(attacker.hp_series, victim.shield_series);
                    if (cmp < 0)
                    {
                        ser.persistent_guardian_shield_damage = (long)((double)ser.persistent_guardian_shield_damage * penalty_scale);
                    }
                    else if (cmp > 0)
                    {
                        ser.persistent_guardian_shield_damage = (long)((double)ser.persistent_guardian_shield_damage * advantage_scale);
                    }
                }

                if (0 < ser.persistent_last_tick_damage)
                {
                    int cmp = BattleSeriesComparer.Compare(attacker.hp_series, victim.shield_series);
                    if (cmp < 0)
                    {
                        ser.persistent_last_tick_damage = (long)((double)ser.persistent_last_tick_damage * penalty_scale);
                    }
                    else if (cmp > 0)
                    {
                        ser.persistent_last_tick_damage = (long)((double)ser.persistent_last_tick_damage * advantage_scale);
                    }
                }

                if (0 < ser.persistent_last_tick_hp_damage)
                {
                    int cmp = BattleSeriesComparer.Compare(attacker.hp_series, victim.hp_series);
                    if (cmp < 0)
                    {
                        ser.persistent_last_tick_hp_damage = (long)((double)ser.persistent_last_tick_hp_damage * penalty_scale);
                    }
                    else if (cmp > 0)
                    {
                        ser.persistent_last_tick_hp_damage = (long)((double)ser.persistent_last_tick_hp_damage * advantage_scale);
                    }
                }
            }

            return ser;
        }

        /// <summary>
        /// Applies the victim's standing effects to a finished result: invincibility, sleep ending
        /// on damage, counter damage, vampire gain, penetration, and immunity against the newly
        /// applied effects. It runs after damage has been computed, so type 115 works from the HP
        /// damage left after absorption.
        /// </summary>
        static void PostAttack(BattleParams attacker, BattleParams victim, BattleObjectSet bos, int target_index, int turn_seq, AttackResultData ard)
        {
            // Attack 결과 확인 후 Block Skill 처리
            foreach (StatusEffectResult ser in victim.status_effects.GetRawList())
            {
                switch (ser.type)
                {
                    case 112:
                        ard.Invincible = true;
                        break;
                    // Any HP or shield damage cuts a sleep effect's persistence to 1.
                    case 113:
                        if (ard.Damage > 0 || ard.GuardianShieldDamage > 0)
                            ser.persistence = 1;
                        break;
                    case 120:
                        {
                            ard.CounterAttackedDamage += ser.counter_attack_damage;
                        }
                        break;
                    // The ratio counter uses ard.Damage, the HP part after absorption: 400 at 0.5
                    // adds 200.
                    case 115:
                        {
                            ard.CounterAttackedDamage += (long)((double)ard.Damage * ser.counter_attack_damage_ratio);
                        }
                        break;
                    // Replaces HpGain rather than adding to it.
                    case 117:
                        ard.HpGain = ser.persistent_hp_gain;
                        break;
                    case 121:
                        ard.IgnoreShield = true;
                        break;
                    case 169:
                        // Immunity is set when a newly applied effect is of the type that this
                        // effect is immune to.
                        foreach (StatusEffectResult applied_ser in ard.StatusEffect)
                        {
                            if (applied_ser.type == ser.immune_by)
                            {
                                ard.Immunity = true;
                                break;
                            }
                        }
                        break;
                }
            }

            // Passive-granted immunity (type 1169) also checks each new effect's own conditions
            // against the current attacker and victim; effects whose conditions fail cannot
            // trigger immunity.
            foreach (StatusEffectResult ser in victim.status_effects_by_passive.GetRawList())
            {
                switch (ser.type)
                {
                    case 1169:  //면역부여
                        {
                            foreach (StatusEffectResult applied_ser in ard.StatusEffect)
                            {
                                if (applied_ser.skill_cond1 != null && !IsAvailable(attacker, victim, bos, target_index, turn_seq, applied_ser.skill_cond1))
                                    continue;
                                if (applied_ser.skill_cond2 != null && !IsAvailable(attacker, victim, bos, target_index, turn_seq, applied_ser.skill_cond2))
                                    continue;
                                if (applied_ser.type == ser.immune_by)
                                {
                                    ard.Immunity = true;
                                    break;
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Flattens skills into SkillData rows, one per sub-record from RefSkillActiveSub, in skill
        /// order and then record order; that order is the evaluation order in PerformSkillAttr. The
        /// caller's list is appended to, not cleared. Each row keeps the skill, its owner and
        /// level, both conditions and the attribute values.
        /// </summary>
        public static void PrepareSkillData(List<SkillActive> skills, List<SkillData> skill_data)
        {
            foreach (SkillActive sk in skills)
            {
                List<RefSkillActiveSub.RefSkillActiveSub_Record> sk_attrs = RefSkillActiveSub.GetInstance().GetSkillAttr(sk.GetSkillID());
                foreach (RefSkillActiveSub.RefSkillActiveSub_Record attr in sk_attrs)
                {
                    SkillData sd;
                    sd = new SkillData();
                    sd.owner = sk.GetSkillOwner();
                    sd.sa = sk;
                    sd.sequence = attr.seq;
                    sd.cond1 = new SkillCondition(attr.condition1_type, attr.condition1_param1, attr.condition1_param2);
                    sd.cond2 = new SkillCondition(attr.condition2_type, attr.condition2_param1, attr.condition2_param2);
                    sd.attr = new SkillAttr(attr.ref_id, sk.GetLevel(), attr.attr_type, attr.attr_target_type, attr.attr_rate, attr.attr_persistence, attr.attr_garrinex_type, attr.attr_param1, attr.attr_param2, attr.attr_param3);
                    skill_data.Add(sd);
                }

            }
        }
    }
}
