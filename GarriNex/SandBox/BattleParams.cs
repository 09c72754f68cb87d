namespace GarriNex.SandBox
{
    using System.Collections.Generic;
    using UnityEngine;
    using Field;
    using MainUI;

    /// <summary>
    /// Per-battle snapshot of one fighter's combat numbers, built from a player character, guardian
    /// or monster and then adjusted by passive skills in PrepareParams. The status effect
    /// containers and the passive skill list are new containers, but cur_pc, cur_mob, cur_guardian
    /// and battle_object point at the live objects, so writes through them change the real fighter.
    /// </summary>
    public class BattleParams
    {
        /// <summary>
        /// Holds a BattleManager.BattleObjectType value cast to int; each SetupBattleParams
        /// overload sets it to match which of cur_pc, cur_mob and cur_guardian it fills.
        /// </summary>
        public int battle_owner_type;             // 1) PC 2) MOB 3) Guardian
        public double current_shield_ratio;       // 현재 쉴드 비율
        public double current_hp_ratio;           // 현재 HP 비율
        public double gain_defense_by_hp_reduction;  // 체력이 감소해서 방어력 상승하는 수치(MOB에만 침투하는 데이타)
        public double gain_damage_by_hp_reduction;   // 체력이 감소해서 데미지 상승하는 수치(MOB에만 침투하는 데이타)
        public double gain_double_turn_rate_at_first; // 스킬에 의해 처음턴에 턴비율을 상승해주는 수치(PC에만 침투하는 데이타)
        public double shield_enable_rate_on_attacked;   // 맞았을 때 쉴드가 활성화 될 확률(%)
        public int shield_enable_skill_original_ref_id; // 활성화 될 쉴드 스킬(원본 스킬)ID
        public double gain_damage_on_shield_enabled;    // 쉴드가 활성화 되었을 때 상승시킬 전체 데미지(%)
        public double gain_damage_at_first;              // 처음턴에 단발성으로 상승시킬 전체 데미지(%)
        public int class_type;   // 클래스 타입
        public int level;        // 레벨
        public int hp_series;    // 평소 계열
        public int shield_series; // 쉴드 계열
        public long attack_min;    // 최소 공격력
        public long attack_max;    // 최대 공격력
        public long hp;              // HP
        public long hp_max;          // 최대 HP
        public double critical_rate;  // 치명타 확률
        public double critical_damage_rate; // 치명타 비율에 의한 데미지
        public long critical_damage_value; // 치명타 값에 의한 데미지
        public long defense;               // 방어력
        public double hit_rate;       // 명중력(%)  스킬 보조 스킬로만 명중력이 보완됨
        public double dodge_rate;      // 회피(%)
        public double double_turn_rate; // 연타(속도)%
        public long guardian_attack;    // 가디언 공격력(가디언 고유값, 각성포션에 의해 증가되는 값 포함, PC의 프로퍼티 가디언 공격력에서 장착된 무기에 의한 값은 포함 안됨)
        public long guardian_shield;      // 가디언 쉴드(가디언 고유값, 각성포션에 의해 증가되는 값, 계열소비로 인한 감소 포함)
        public long guardian_shield_max;  // 가디언 쉴드 최대치
        public double reduce_damage_rate; // 받는 공격 데미지 감소 비율
        public long reduce_damage_value;  // 받는 공격 데미지 감소 값
        public double reduce_critical_damage_rate; // 받는 치명타 데미지 감소 비율
        public long reduce_critical_damage_value;  // 받는 치명타 데미지 감소 값
        public double reduce_damage_rate_by_stun; // 스턴을 당했을 때 받는 공격 데미지 감소 비율
        public long reduce_damage_value_by_stun; // 스턴을 당했을 때 받는 공격 데미지 감소 값
        public long reduce_damage_value_by_class_type_1;
        public long reduce_damage_value_by_class_type_2;
        public long reduce_damage_value_by_class_type_3;
        public long reduce_damage_value_by_class_type_4;
        public double reduce_damage_rate_by_sleeping; // 수면중일 때 받는 공격 데미지 감소 비율
        public long reduce_damage_value_by_sleeping; // 수면중일 때 받는 공격 데미지 감소 값
        public double hp_gain_rate; // 체력 회복력(퍼센트)
        public long hp_gain_value; // 체력 회복력(값) 최종계산시 소수점 버림
        public double shield_gain_rate; // 쉴드 회복력(퍼센트)
        public long shield_gain_value; // 쉴드 회복력(값) 최종계산시 소수점 버림
        public double blood_persistent_damage_rate;      // 출혈 데미지 수치(퍼센트)
        public double fire_persistent_damage_rate;       // 화상 데미지 수치(퍼센트)
        public double poison_persistent_damage_rate;     // 중독 데미지 수치(퍼센트)
        public double weakening_persistent_damage_rate;  // 약화 데미지 수치(퍼센트)
        public long blood_persistent_damage_value;       // 출혈 데미지 수치(값) 최종계산시 소수점 버림
        public long fire_persistent_damage_value;        // 화상 데미지 수치(값) 최종계산시 소수점 버림
        public long poison_persistent_damage_value;      // 중독 데미지 수치(값) 최종계산시 소수점 버림
        public long weakening_persistent_damage_value;   // 약화 데미지 수치(값) 최종계산시 소수점 버림
        public bool ignore_hp_gain;                      // 본인의 HP 회복 차단
        public bool ignore_shield_gain;                  // 본인의 쉴드 회복 차단
        public long gain_damage_value_by_class_type_1; // 클래스 1 타입에 대한 가산 데미지 값
        public long gain_damage_value_by_class_type_2; // 클래스 2 타입에 대한 가산 데미지 값
        public long gain_damage_value_by_class_type_3; // 클래스 3 타입에 대한 가산 데미지 값
        public long gain_damage_value_by_class_type_4; // 클래스 4 타입에 대한 가산 데미지 값
        public PlayerCharacter cur_pc;           // 원본(Real) PC 오브젝트
        public BattleMonsterInfo cur_mob;        // 원본(Real) MOB 오브젝트
        public Guardian cur_guardian;            // 원본(Real) Guardian 오브젝트
        public StatusEffectsContainer status_effects_by_passive; // 패시브 스킬 효과에 의한 상태이상들
        public StatusEffectsContainer status_effects;            // 원본(Real) 상태이상들
        public List<SkillActive> passive_skills; // 동작할 수 있는 패시브 스킬들
        public List<SkillActive> item_option_passive_skills;
        public BattleObject battle_object;      // 원본 배틀오브젝트

        /// <summary>
        /// Dispatches on ObjType rather than on the runtime type, so the cast throws if ObjType and
        /// the actual class disagree. For any other ObjType only an error is logged and every field
        /// keeps its default, including null lists and containers, so later calls such as
        /// PrepareParams will fail on that instance.
        /// </summary>
        public BattleParams(BattleObject bo)
        {
            if ("p" == bo.ObjType)
                SetupBattleParams((PlayerCharacter)bo);
            else if ("g" == bo.ObjType)
                SetupBattleParams((Guardian)bo);
            else if ("m" == bo.ObjType)
                SetupBattleParams((BattleMonsterInfo)bo);
            else
                Debug.LogError("invalid battle object type : " + bo.ObjType + ", " + bo.ObjName + bo.GetType().ToString());
        }

		private void SetupBattleParams(PlayerCharacter pc)
		{
			// 현재 던전에서는 아직 pc init battle param을 호출한 상태가 아닐 수 있음.
			// GarriNexSandBox의 EnterGameProc을 지나갔다면 던전에 들어 온 상태가 아닐 수 있음, 그러므로 InitBattleParam을 호출 해 주어야 함
			// Field에서의 instance가 이 값을 사용 중
			if(null == FieldControl.instance && 0  == pc.GuardianShieldMax)
			{
				pc.InitBattleParam(pc.GetGuardians_From_SkillSelected()); 
			}
			
            battle_object = pc;
            
            cur_pc = pc;
            cur_mob = null;
            cur_guardian = null;
            battle_owner_type = (int)BattleManager.BattleObjectType.PC;
            current_shield_ratio = pc.GetShieldRatio();      // 현재 쉴드 비율
            current_hp_ratio = pc.GetHpRatio();            // 현재 HP 비율
            // Multipliers start at 1 and additive values at 0, so fields that no passive skill
            // touches leave damage and rates unchanged.
            gain_defense_by_hp_reduction = 1;   // 체력이 감소해서 방어력 상승하는 수치(MOB에만 침투하는 데이타)
            gain_damage_by_hp_reduction = 1;   // 체력이 감소해서 데미지 상승하는 수치(MOB에만 침투하는 데이타)
            gain_double_turn_rate_at_first = 1; // 스킬에 의해 처음턴에 턴비율을 상승해주는 수치(PC에만 침투하는 데이타)
            shield_enable_rate_on_attacked = 0;   // 맞았을 때 쉴드가 활성화 될 확률(%)
            shield_enable_skill_original_ref_id = 0; // 활성화 될 쉴드 스킬(원본 스킬)ID
            gain_damage_on_shield_enabled = 1;    // 쉴드가 활성화 되었을 때 상승시킬 전체 데미지(%)
            gain_damage_at_first = 1;              // 처음턴에 단발성으로 상승시킬 전체 데미지(%)
            guardian_attack = pc.EquipGuardianAttack;    // 가디언 공격력(가디언 고유값, 각성포션에 의해 증가되는 값 포함, PC의 프로퍼티 가디언 공격력에서는 무기장착에 의한 값은 포함 안됨)
            guardian_shield = pc.GuardianShield;      // 가디언 쉴드(가디언 고유값, 각성포션에 의해 증가되는 값, 계열소비로 인한 감소 포함)
            guardian_shield_max = pc.GuardianShieldMax;      // 가디언 쉴드 최대치
            class_type = pc.ClassType;   // 클래스 타입
            level = pc.Level;        // 레벨
            hp_series = pc.HpSeries;    // 평소 계열
            shield_series = pc.ShieldSeries; // 쉴드 계열
            attack_min = pc.GetMinAttack();    // 최소 공격력
            attack_max = pc.GetMaxAttack();    // 최대 공격력
            hp = pc.Hp;              // HP
            hp_max = pc.GetMaxHp();          // 최대 HP
            critical_rate = pc.CriticalRate;  // 치명타 확률
            critical_damage_rate = pc.CriticalDamageRate; // 치명타 비율에 의한 데미지
            critical_damage_value = 0; // 치명타 값에 의한 데미지
            // The map id passed to the defense sum comes from the field battle context only when
            // MainControl.instance is null; otherwise 0 is passed.
            defense = pc.GetLevelData().defense + pc.GetEquips().GetSum_Defense( null == MainControl.instance ? GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleContext().map_ref_id : 0);               // 방어력
            hit_rate = 0;       // 명중력(%)  스킬 보조 스킬로만 명중력이 보완됨
            dodge_rate = pc.DodgeRate;      // 회피(%)
            double_turn_rate = pc.GetEquips().GetSum_DoubleTurnRate(); // 연타(속도)%
            reduce_damage_rate = 0; // 받는 공격 데미지 감소 비율
            reduce_damage_value = 0;  // 받는 공격 데미지 감소 값
            reduce_critical_damage_rate = 0; // 받는 치명타 데미지 감소 비율
            reduce_critical_damage_value = 0;  // 받는 치명타 데미지 감소 값
            reduce_damage_rate_by_stun = 0; // 스턴을 당했을 때 받는 공격 데미지 감소 비율
            reduce_damage_value_by_stun = 0; // 스턴을 당했을 때 받는 공격 데미지 감소 값
            reduce_damage_rate_by_sleeping = 0; // 수면중일 때 받는 공격 데미지 감소 비율
            reduce_damage_value_by_sleeping = 0; // 수면중일 때 받는 공격 데미지 감소 값
            hp_gain_rate = 0; // 체력 회복력(퍼센트)
            hp_gain_value = 0; // 체력 회복력(값) 최종계산시 소수점 버림
            shield_gain_rate = 0; // 쉴드 회복력(퍼센트)
            shield_gain_value = 0; // 쉴드 회복력(값) 최종계산시 소수점 버림
            blood_persistent_damage_rate = 0;      // 출혈 데미지 수치(퍼센트)
            fire_persistent_damage_rate = 0;       // 화상 데미지 수치(퍼센트)
            poison_persistent_damage_rate = 0;     // 중독 데미지 수치(퍼센트)
            weakening_persistent_damage_rate = 0;  // 약화 데미지 수치(퍼센트)
            blood_persistent_damage_value = 0;       // 출혈 데미지 수치(값) 최종계산시 소수점 버림
            fire_persistent_damage_value = 0;        // 화상 데미지 수치(값) 최종계산시 소수점 버림
            poison_persistent_damage_value = 0;      // 중독 데미지 수치(값) 최종계산시 소수점 버림
            weakening_persistent_damage_value = 0;   // 약화 데미지 수치(값) 최종계산시 소수점 버림
            ignore_hp_gain = false;                      // 본인의 HP 회복 차단
            ignore_shield_gain = false;                  // 본인의 쉴드 회복 차단
            gain_damage_value_by_class_type_1 = 0; // 클래스 1 타입에 대한 가산 데미지 값
            gain_damage_value_by_class_type_2 = 0; // 클래스 2 타입에 대한 가산 데미지 값
            gain_damage_value_by_class_type_3 = 0; // 클래스 3 타입에 대한 가산 데미지 값
            gain_damage_value_by_class_type_4 = 0; // 클래스 4 타입에 대한 가산 데미지 값
            reduce_damage_value_by_class_type_1 = 0; // 클래스 1 타입에 대한 데미지 감소 값
            reduce_damage_value_by_class_type_2 = 0; // 클래스 2 타입에 대한 데미지 감소 값
            reduce_damage_value_by_class_type_3 = 0; // 클래스 3 타입에 대한 데미지 감소 값
            reduce_damage_value_by_class_type_4 = 0; // 클래스 4 타입에 대한 데미지 감소 값
            // Copies are taken so that applying status effects to this snapshot does not alter the
            // character's own containers; the immunity case in PrepareParams writes to both on
            // purpose.
            status_effects_by_passive = new StatusEffectsContainer(pc.StatusEffectsByPassive); // 패시브 스킬 효과에 의한 상태이상들
            status_effects = new StatusEffectsContainer(pc.StatusEffects);            // 원본(Real) 상태이상들
            passive_skills = new List<SkillActive>(pc.PassiveSkills); // 동작할 수 있는 패시브 스킬들
			// Item option skills are appended after the character's own passives, so PrepareData
			// sees them in that order; a null result just means there are none.
			item_option_passive_skills = pc.GetItemOptionSkills((int)FighterOptionType.PASSIVE_SKILL_EFFECT);
			if(null != item_option_passive_skills)
				passive_skills.AddRange(item_option_passive_skills);
        }

        private void SetupBattleParams(BattleMonsterInfo bmi)
        {
            battle_object = bmi;

            cur_pc = null;
            cur_mob = bmi;
            cur_guardian = null;
            battle_owner_type = (int)BattleManager.BattleObjectType.MOB;
            current_shield_ratio = bmi.GetShieldRatio();      // 현재 쉴드 비율
            current_hp_ratio = bmi.GetHpRatio();            // 현재 HP 비율
            gain_defense_by_hp_reduction = 1;   // 체력이 감소해서 방어력 상승하는 수치(MOB에만 침투하는 데이타)
            gain_damage_by_hp_reduction = 1;   // 체력이 감소해서 데미지 상승하는 수치(MOB에만 침투하는 데이타)
            gain_double_turn_rate_at_first = 1; // 스킬에 의해 처음턴에 턴비율을 상승해주는 수치(PC에만 침투하는 데이타)
            shield_enable_rate_on_attacked = 0;   // 맞았을 때 쉴드가 활성화 될 확률(%)
            shield_enable_skill_original_ref_id = 0; // 활성화 될 쉴드 스킬(원본 스킬)ID
            gain_damage_on_shield_enabled = 1;    // 쉴드가 활성화 되었을 때 상승시킬 전체 데미지(%)
            gain_damage_at_first = 1;              // 처음턴에 단발성으로 상승시킬 전체 데미지(%)
            guardian_attack = 0;    // 가디언 공격력(가디언 고유값, 각성포션에 의해 증가되는 값 포함, PC의 프로퍼티 가디언 공격력에서는 무기장착에 의한 값은 포함 안됨)
            guardian_shield = bmi.Shield;      // 가디언 쉴드(가디언 고유값, 각성포션에 의해 증가되는 값, 계열소비로 인한 감소 포함)
            guardian_shield_max = bmi.GetMaxShield();      // 가디언 쉴드 최대치
            class_type = bmi.ClassType;   // 클래스 타입
            level = bmi.Level;        // 레벨
            hp_series = bmi.HpSeries;    // 평소 계열
            shield_series = bmi.ShieldSeries; // 쉴드 계열
            attack_min = bmi.AttackMin;    // 최소 공격력
            attack_max = bmi.AttackMax;    // 최대 공격력
            hp = bmi.Hp;              // HP
            hp_max = bmi.GetMaxHp();          // 최대 HP
            critical_rate = bmi.CriticalRate;  // 치명타 확률
            critical_damage_rate = bmi.CriticalDamageRate; // 치명타 비율에 의한 데미지
            critical_damage_value = 0; // 치명타 값에 의한 데미지
            defense = bmi.Defense;               // 방어력
            hit_rate = 0;       // 명중력(%)  스킬 보조 스킬로만 명중력이 보완됨
            dodge_rate = bmi.DodgeRate;      // 회피(%)
            double_turn_rate = bmi.DoubleTurnRate; // 연타(속도)%
            reduce_damage_rate = 0; // 받는 공격 데미지 감소 비율
            reduce_damage_value = 0;  // 받는 공격 데미지 감소 값
            reduce_critical_damage_rate = 0; // 받는 치명타 데미지 감소 비율
            reduce_critical_damage_value = 0;  // 받는 치명타 데미지 감소 값
            reduce_damage_rate_by_stun = 0; // 스턴을 당했을 때 받는 공격 데미지 감소 비율
            reduce_damage_value_by_stun = 0; // 스턴을 당했을 때 받는 공격 데미지 감소 값
            reduce_damage_rate_by_sleeping = 0; // 수면중일 때 받는 공격 데미지 감소 비율
            reduce_damage_value_by_sleeping = 0; // 수면중일 때 받는 공격 데미지 감소 값
            hp_gain_rate = 0; // 체력 회복력(퍼센트)
            hp_gain_value = 0; // 체력 회복력(값) 최종계산시 소수점 버림
            shield_gain_rate = 0; // 쉴드 회복력(퍼센트)
            shield_gain_value = 0; // 쉴드 회복력(값) 최종계산시 소수점 버림
            blood_persistent_damage_rate = 0;      // 출혈 데미지 수치(퍼센트)
            fire_persistent_damage_rate = 0;       // 화상 데미지 수치(퍼센트)
            poison_persistent_damage_rate = 0;     // 중독 데미지 수치(퍼센트)
            weakening_persistent_damage_rate = 0;  // 약화 데미지 수치(퍼센트)
            blood_persistent_damage_value = 0;       // 출혈 데미지 수치(값) 최종계산시 소수점 버림
            fire_persistent_damage_value = 0;        // 화상 데미지 수치(값) 최종계산시 소수점 버림
            poison_persistent_damage_value = 0;      // 중독 데미지 수치(값) 최종계산시 소수점 버림
            weakening_persistent_damage_value = 0;   // 약화 데미지 수치(값) 최종계산시 소수점 버림
            ignore_hp_gain = false;                      // 본인의 HP 회복 차단
            ignore_shield_gain = false;                  // 본인의 쉴드 회복 차단
            gain_damage_value_by_class_type_1 = 0; // 클래스 1 타입에 대한 가산 데미지 값
            gain_damage_value_by_class_type_2 = 0; // 클래스 2 타입에 대한 가산 데미지 값
            gain_damage_value_by_class_type_3 = 0; // 클래스 3 타입에 대한 가산 데미지 값
            gain_damage_value_by_class_type_4 = 0; // 클래스 4 타입에 대한 가산 데미지 값
            reduce_damage_value_by_class_type_1 = 0; // 클래스 1 타입에 대한 데미지 감소 값
            reduce_damage_value_by_class_type_2 = 0; // 클래스 2 타입에 대한 데미지 감소 값
            reduce_damage_value_by_class_type_3 = 0; // 클래스 3 타입에 대한 데미지 감소 값
            reduce_damage_value_by_class_type_4 = 0; // 클래스 4 타입에 대한 데미지 감소 값
            status_effects_by_passive = new StatusEffectsContainer(bmi.StatusEffectsByPassive); // 패시브 스킬 효과에 의한 상태이상들
            status_effects = new StatusEffectsContainer(bmi.StatusEffects);            // 원본(Real) 상태이상들
            passive_skills = new List<SkillActive>(bmi.PassiveSkills); // 동작할 수 있는 패시브 스킬들
			item_option_passive_skills = bmi.GetItemOptionSkills((int)FighterOptionType.PASSIVE_SKILL_EFFECT);
			if(null != item_option_passive_skills)
				passive_skills.AddRange(item_option_passive_skills);
		}

        /// <summary>
        /// A guardian has no HP, attack range or defense of its own, so those stay 0. Level and the
        /// passive skill list come from the owner, which must not be null, while item option skills
        /// come from the guardian itself.
        /// </summary>
        private void SetupBattleParams(Guardian guardian)
        {
            battle_object = guardian;

            cur_pc = guardian.GetOwner();
            cur_mob = null;
            cur_guardian = guardian;
            battle_owner_type = (int)BattleManager.BattleObjectType.GUARDIAN;
            current_shield_ratio = 0;      // 현재 쉴드 비율
            current_hp_ratio = 0;            // 현재 HP 비율
            gain_defense_by_hp_reduction = 1;   // 체력이 감소해서 방어력 상승하는 수치(MOB에만 침투하는 데이타)
            gain_damage_by_hp_reduction = 1;   // 체력이 감소해서 데미지 상승하는 수치(MOB에만 침투하는 데이타)
            gain_double_turn_rate_at_first = 1; // 스킬에 의해 처음턴에 턴비율을 상승해주는 수치(PC에만 침투하는 데이타)
            shield_enable_rate_on_attacked = 0;   // 맞았을 때 쉴드가 활성화 될 확률(%)
            shield_enable_skill_original_ref_id = 0; // 활성화 될 쉴드 스킬(원본 스킬)ID
            gain_damage_on_shield_enabled = 1;    // 쉴드가 활성화 되었을 때 상승시킬 전체 데미지(%)
            gain_damage_at_first = 1;              // 처음턴에 단발성으로 상승시킬 전체 데미지(%)
            // Adds the owner's equipment-based guardian attack on top of the guardian's own value.
            guardian_attack = guardian.GetGuardianAttack() + guardian.GetOwner().EquipGuardianAttack;    // 가디언 공격력(가디언 고유값, 각성포션에 의해 증가되는 값 포함, PC의 프로퍼티 가디언 공격력에서는 무기장착에 의한 값은 포함 안됨)
            guardian_shield = guardian.GetGuardianShield();      // 가디언 쉴드(가디언 고유값, 각성포션에 의해 증가되는 값, 계열소비로 인한 감소 포함)
            guardian_shield_max = guardian.GetGuardianShield();      // 가디언 쉴드 최대치
            class_type = guardian.ClassType;   // 클래스 타입
            level = cur_pc.Level;        // 레벨
            hp_series = guardian.HpSeries;    // 평소 계열
            shield_series = guardian.ShieldSeries; // 쉴드 계열
            attack_min = 0;    // 최소 공격력
            attack_max = 0;    // 최대 공격력
            hp = 0;              // HP
            hp_max = 0;          // 최대 HP
            critical_rate = guardian.CriticalRate;  // 치명타 확률
            critical_damage_rate = guardian.CriticalDamageRate; // 치명타 비율에 의한 데미지
            critical_damage_value = 0; // 치명타 값에 의한 데미지
            defense = 0;               // 방어력
            hit_rate = 0;       // 명중력(%)  스킬 보조 스킬로만 명중력이 보완됨
            dodge_rate = 0;      // 회피(%)
            double_turn_rate = 0; // 연타(속도)%
            reduce_damage_rate = 0; // 받는 공격 데미지 감소 비율
            reduce_damage_value = 0;  // 받는 공격 데미지 감소 값
            reduce_critical_damage_rate = 0; // 받는 치명타 데미지 감소 비율
            reduce_critical_damage_value = 0;  // 받는 치명타 데미지 감소 값
            reduce_damage_rate_by_stun = 0; // 스턴을 당했을 때 받는 공격 데미지 감소 비율
            reduce_damage_value_by_stun = 0; // 스턴을 당했을 때 받는 공격 데미지 감소 값
            reduce_damage_rate_by_sleeping = 0; // 수면중일 때 받는 공격 데미지 감소 비율
            reduce_damage_value_by_sleeping = 0; // 수면중일 때 받는 공격 데미지 감소 값
            hp_gain_rate = 0; // 체력 회복력(퍼센트)
            hp_gain_value = 0; // 체력 회복력(값) 최종계산시 소수점 버림
            shield_gain_rate = 0; // 쉴드 회복력(퍼센트)
            shield_gain_value = 0; // 쉴드 회복력(값) 최종계산시 소수점 버림
            blood_persistent_damage_rate = 0;      // 출혈 데미지 수치(퍼센트)
            fire_persistent_damage_rate = 0;       // 화상 데미지 수치(퍼센트)
            poison_persistent_damage_rate = 0;     // 중독 데미지 수치(퍼센트)
            weakening_persistent_damage_rate = 0;  // 약화 데미지 수치(퍼센트)
            blood_persistent_damage_value = 0;       // 출혈 데미지 수치(값) 최종계산시 소수점 버림
            fire_persistent_damage_value = 0;        // 화상 데미지 수치(값) 최종계산시 소수점 버림
            poison_persistent_damage_value = 0;      // 중독 데미지 수치(값) 최종계산시 소수점 버림
            weakening_persistent_damage_value = 0;   // 약화 데미지 수치(값) 최종계산시 소수점 버림
            ignore_hp_gain = false;                      // 본인의 HP 회복 차단
            ignore_shield_gain = false;                  // 본인의 쉴드 회복 차단
            gain_damage_value_by_class_type_1 = 0; // 클래스 1 타입에 대한 가산 데미지 값
            gain_damage_value_by_class_type_2 = 0; // 클래스 2 타입에 대한 가산 데미지 값
            gain_damage_value_by_class_type_3 = 0; // 클래스 3 타입에 대한 가산 데미지 값
            gain_damage_value_by_class_type_4 = 0; // 클래스 4 타입에 대한 가산 데미지 값
            reduce_damage_value_by_class_type_1 = 0; // 클래스 1 타입에 대한 데미지 감소 값
            reduce_damage_value_by_class_type_2 = 0; // 클래스 2 타입에 대한 데미지 감소 값
            reduce_damage_value_by_class_type_3 = 0; // 클래스 3 타입에 대한 데미지 감소 값
            reduce_damage_value_by_class_type_4 = 0; // 클래스 4 타입에 대한 데미지 감소 값
            status_effects_by_passive = new StatusEffectsContainer(guardian.StatusEffectsByPassive); // 패시브 스킬 효과에 의한 상태이상들
            status_effects = new StatusEffectsContainer(guardian.StatusEffects);            // 원본(Real) 상태이상들
            passive_skills = new List<SkillActive>(cur_pc.PassiveSkills); // 동작할 수 있는 패시브 스킬들
			item_option_passive_skills = guardian.GetItemOptionSkills((int)FighterOptionType.PASSIVE_SKILL_EFFECT);
			if(null != item_option_passive_skills)
				passive_skills.AddRange(item_option_passive_skills);
		}

        public bool IsDead()
        {
            return battle_object.IsDead();
        }

        /// <summary>
        /// Returns the field a skill condition refers to, widened to double. Unknown ids log an
        /// error and return -9.999, which callers cannot tell apart from a real value except by
        /// that sentinel.
        /// </summary>
        public double GetFieldValue(int field_id)
        {
            double ret = -9.999;
            switch (field_id)
            {
                case SkillAttr.SKILL_FIELD_GUARDIAN_ATTACK: ret = guardian_attack; break;
                case SkillAttr.SKILL_FIELD_GUARDIAN_SHIELD: ret = guardian_shield; break;
                case SkillAttr.SKILL_FIELD_ATTACK_MAX: ret = attack_max; break;
                case SkillAttr.SKILL_FIELD_HP: ret = hp; break;
                case SkillAttr.SKILL_FIELD_CURRENT_SHIELD_RATIO: ret = current_shield_ratio; break;
                case SkillAttr.SKILL_FIELD_CURRENT_HP_RATIO: ret = current_hp_ratio; break;
                case SkillAttr.SKILL_FIELD_HP_SERIES: ret = hp_series; break;
                case SkillAttr.SKILL_FIELD_CLASS_TYPE: ret = class_type; break;
                default: Debug.LogError("invalid field id : " + field_id); break;
            }
            return ret;
        }

        /// <summary>
        /// Order matters: passive skill attrs are applied to the base values first, then the copied
        /// status effects are applied on top of the already adjusted numbers.
        /// </summary>
        public void PrepareParams()
        {
            List<SkillData> skill_data_to_prepare_params = new List<SkillData>();
            /// 수동스킬과 능동스킬은 이미 발동된 스킬이기 때문에 
            /// 이들의 attr에 침투하기만 하면 됨
            /// 기본 스킬은 수동스킬로 보면 되며 
            BattleManager.PrepareSkillData(passive_skills, skill_data_to_prepare_params);
            PrepareParams(skill_data_to_prepare_params);
            status_effects.ApplyStatusEffects(this);
        }
        
        /// <summary>
        /// Only skills that pass the friend-or-foe check with this fighter as both sides are
        /// applied. Percent cases scale by param/100 and truncate toward zero, for example
        /// attack_max 1000 with param 15 becomes 1150. The ABSOLUTE and VALUE cases cast the param
        /// to int first, so a fractional or out-of-range param is truncated or wraps before being
        /// applied.
        /// </summary>
        private void PrepareParams(List<SkillData> skill_data_to_prepare_params)
        {
            foreach (SkillData data in skill_data_to_prepare_params)
            {
                SkillAttr attr = data.attr;
                if (!BattleManager.IdentifyFriendOrFoeActive(data, this, this))
                    continue;

                switch (attr.attr_type)
                {
                    // Only attack_max is scaled; attack_min is never changed here.
                    case SkillAttr.SKILL_ATTR_PC_ATTACK_INCREASE: attack_max = (long)(attack_max * (1 + attr.attr_param1 / 100f)); break;
                    case SkillAttr.SKILL_ATTR_PC_ATTACK_DECREASE: attack_max = (long)(attack_max * (1 - attr.attr_param1 / 100f)); break;
                    case SkillAttr.SKILL_ATTR_GUARDIAN_ATTACK_INCREASE: guardian_attack = (long)(guardian_attack * (1 + attr.attr_param1 / 100f)); break;
                    case SkillAttr.SKILL_ATTR_GUARDIAN_ATTACK_DECREASE: guardian_attack = (long)(guardian_attack * (1 - attr.attr_param1 / 100f)); break;
                    case SkillAttr.SKILL_ATTR_CRITICAL_RATE_INCREASE: critical_rate += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_CRITICAL_RATE_DECREASE: critical_rate -= attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_DODGE_RATE_INCREASE: dodge_rate += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_DODGE_RATE_DECREASE: dodge_rate -= attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_PC_ATTACK_ABSOLUTE: attack_max = (int)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_PC_ATTACK_INCREASE_VALUE: attack_max += (int)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_PC_ATTACK_DECREASE_VALUE: attack_max -= (int)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_GUARDIAN_ATTACK_ABSOLUTE: guardian_attack = (int)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_GUARDIAN_ATTACK_INCREASE_VALUE: guardian_attack += (int)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_GUARDIAN_ATTACK_DECREASE_VALUE: guardian_attack -= (int)attr.attr_param1; break;
                    // Passive immunity is stored as a status effect lasting 999 turns, with this
                    // fighter as both attacker and victim. It is inserted into both the snapshot
                    // and the live object's passive container, so it outlives this snapshot.
                    case SkillAttr.SKILL_ATTR_IMMUNE_EXCHANGE:
                        StatusEffectResult se_immunity = new StatusEffectResult();
                        se_immunity.type = SkillAttr.SKILL_ATTR_IMMUNE_EXCHANGE;
                        se_immunity.immune_by = (int)attr.attr_param1; se_immunity.immunity = true;
                        se_immunity.persistence = 999;
                        se_immunity.skill_id = attr.parent_skill_id;
                        se_immunity.attacker_type = battle_owner_type; se_immunity.attacker_ref_id = battle_object.GetRefID();
                        se_immunity.victim_type = battle_owner_type; se_immunity.applied_turn_seq = 0;
                        /// 패시브 스킬임
                        se_immunity.skill_cond1 = data.cond1; se_immunity.skill_cond2 = data.cond2;
                        List<StatusEffectResult> se_immunity_list = new List<StatusEffectResult>();
                        se_immunity_list.Add(se_immunity);
                        status_effects_by_passive.InsertStatusEffectResult(se_immunity_list);
                        battle_object.StatusEffectsByPassive.InsertStatusEffectResult(se_immunity_list);
                        break;
                    case SkillAttr.SKILL_ATTR_GAIN_DAMAGE_BY_CLASS_TYPE1: gain_damage_value_by_class_type_1 += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_GAIN_DAMAGE_BY_CLASS_TYPE2: gain_damage_value_by_class_type_2 += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_GAIN_DAMAGE_BY_CLASS_TYPE3: gain_damage_value_by_class_type_3 += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_GAIN_DAMAGE_BY_CLASS_TYPE4: gain_damage_value_by_class_type_4 += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_REDUCE_DAMAGE_BY_CLASS_TYPE1: reduce_damage_value_by_class_type_1 += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_REDUCE_DAMAGE_BY_CLASS_TYPE2: reduce_damage_value_by_class_type_2 += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_REDUCE_DAMAGE_BY_CLASS_TYPE3: reduce_damage_value_by_class_type_3 += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_REDUCE_DAMAGE_BY_CLASS_TYPE4: reduce_damage_value_by_class_type_4 += (long)attr.attr_param1; break;

                    case SkillAttr.SKILL_ATTR_HIT_RATE_INCREASE: hit_rate += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_HIT_RATE_DECREASE: hit_rate -= attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_GAIN_HP_VALUE: hp_gain_value += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_GAIN_SHIELD_VALUE: shield_gain_value += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_GAIN_HP_RATIO: hp_gain_rate += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_GAIN_SHIELD_RATIO: shield_gain_rate += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_REDUCE_DAMAGE_RATE: reduce_damage_rate += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_REDUCE_DAMAGE_VALUE: reduce_damage_value += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_REDUCE_CRITICAL_DAMAGE_RATE: reduce_critical_damage_rate += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_REDUCE_CRITICAL_DAMAGE_VALUE: reduce_critical_damage_value += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_REDUCE_DAMAGE_BY_STUN_RATE: reduce_damage_rate_by_stun += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_REDUCE_DAMAGE_BY_STUN_VALUE: reduce_damage_value_by_stun += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_REDUCE_DAMAGE_BY_SLEEPING_RATE: reduce_damage_rate_by_sleeping += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_REDUCE_DAMAGE_BY_SLEEPING_VALUE: reduce_damage_value_by_sleeping += (long)attr.attr_param1; break;
                    // These attr types are matched and deliberately do nothing.
                    case SkillAttr.SKILL_ATTR_CRITICAL_RATE_INCREASE_BY_INFLICT_EARTH:
                    case SkillAttr.SKILL_ATTR_CRITICAL_RATE_INCREASE_BY_INFLICT_FIRE:
                    case SkillAttr.SKILL_ATTR_CRITICAL_RATE_INCREASE_BY_INFLICT_WATER:
                    case SkillAttr.SKILL_ATTR_CRITICAL_RATE_INCREASE_BY_INFLICT_WIND: break; // 기능삭제
                    case SkillAttr.SKILL_ATTR_GAIN_DAMAGE_DOBULE_TURN_RATE_BY_FRIEND: break; // 기능삭제
                    case SkillAttr.SKILL_ATTR_GAIN_DAMAGE_CRITICAL_RATE_BY_CHARM: break; // 기능삭제
                    case SkillAttr.SKILL_ATTR_GAIN_DAMAGE_CRITICAL_RATE_BY_STUN: break; // 기능삭제
                    case SkillAttr.SKILL_ATTR_GAIN_DAMAGE_CRITICAL_RATE_BY_SLEEPING: break; // 기능삭제
                    case SkillAttr.SKILL_ATTR_CRITICAL_DAMAGE_RATE: critical_damage_rate += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_CRITICAL_DAMAGE_VALUE: critical_damage_value += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_BLOOD_PERSISTENT_DAMAGE_RATE: blood_persistent_damage_rate += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_FIRE_PERSISTENT_DAMAGE_RATE: fire_persistent_damage_rate += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_POISON_PERSISTENT_DAMAGE_RATE: poison_persistent_damage_rate += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_WEAKENING_PERSISTENT_DAMAGE_RATE: weakening_persistent_damage_rate += attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_BLOOD_PERSISTENT_DAMAGE_VALUE: blood_persistent_damage_value += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_FIRE_PERSISTENT_DAMAGE_VALUE: fire_persistent_damage_value += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_POISON_PERSISTENT_DAMAGE_VALUE: poison_persistent_damage_value += (long)attr.attr_param1; break;
                    case SkillAttr.SKILL_ATTR_WEAKENING_PERSISTENT_DAMAGE_VALUE: weakening_persistent_damage_value += (long)attr.attr_param1; break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The three absorb helpers forward to the live object's series manager, so they reflect
        /// its current state rather than this snapshot.
        /// </summary>
        public long GetAbsorbDamage(int series, long damage)
        {
            return battle_object.BattleSeriesManager.GetAbsorbDamage(series, damage);
        }

        public long GetIgnoreShieldAbsorbDamage(int series, long damage)
        {
            return battle_object.BattleSeriesManager.GetIgnoreShieldAbsorbDamage(series, damage);
        }

        public long GetIgnoreHpAbsorbDamage(int series, long damage)
        {
            return battle_object.BattleSeriesManager.GetIgnoreHpAbsorbDamage(series, damage);
        }
        
        public string PrintInfo()
        {
            return string.Empty;
        }
    }
}
