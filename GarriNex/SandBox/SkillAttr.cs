/*
 * Skill data holders. SkillCondition stores a condition type with two integer parameters, and
 * SkillAttr stores one attribute of a skill. SkillAttr's constructor first copies every argument.
 * When the curve type is nonzero, it then looks up the curve row for that type and the skill
 * level, and that row overrides the rate, persistence and three parameters. The integer constants
 * are codes for two separate sets, fields and attributes, and each set is numbered from zero.
 */
namespace GarriNex.SandBox
{
	/// <summary>
	/// Plain value holder; the constructor copies its three arguments into the fields unchanged.
	/// </summary>
	public class SkillCondition
	{
		public int type;
		public int param1;
		public int param2;
		
		public SkillCondition(int _cond_type, int _param1, int _param2)
		{
			type = _cond_type;
			param1 = _param1;
			param2 = _param2;
		}
	}

	/// <summary>
	/// Skill attribute values; when a garrinex curve is given, the curve row for the skill level
	/// replaces the passed values.
	/// </summary>
	public class SkillAttr
	{
		/// <summary>
		/// Field codes run from 0 to 7 and overlap the attribute codes below, so a bare number
		/// means something only once its set is known.
		/// </summary>
		public const int SKILL_FIELD_GUARDIAN_ATTACK = 0;
		public const int SKILL_FIELD_GUARDIAN_SHIELD = 1;
		public const int SKILL_FIELD_ATTACK_MAX = 2;
		public const int SKILL_FIELD_HP = 3;
		public const int SKILL_FIELD_CURRENT_SHIELD_RATIO = 4;
		public const int SKILL_FIELD_CURRENT_HP_RATIO = 5;
		public const int SKILL_FIELD_HP_SERIES = 6;
		public const int SKILL_FIELD_CLASS_TYPE = 7;
		/// <summary>
		/// Attribute codes run from 0 to 54 without gaps.
		/// </summary>
		public const int SKILL_ATTR_PC_ATTACK_INCREASE = 0;
		public const int SKILL_ATTR_PC_ATTACK_DECREASE = 1;
		public const int SKILL_ATTR_GUARDIAN_ATTACK_INCREASE = 2;
		public const int SKILL_ATTR_GUARDIAN_ATTACK_DECREASE = 3;
		public const int SKILL_ATTR_CRITICAL_RATE_INCREASE = 4;
		public const int SKILL_ATTR_CRITICAL_RATE_DECREASE = 5;
		public const int SKILL_ATTR_DODGE_RATE_INCREASE = 6;
		public const int SKILL_ATTR_DODGE_RATE_DECREASE = 7;
		public const int SKILL_ATTR_PC_ATTACK_ABSOLUTE = 8;
		public const int SKILL_ATTR_PC_ATTACK_INCREASE_VALUE = 9;
		public const int SKILL_ATTR_PC_ATTACK_DECREASE_VALUE = 10;
		public const int SKILL_ATTR_GUARDIAN_ATTACK_ABSOLUTE = 11;
		public const int SKILL_ATTR_GUARDIAN_ATTACK_INCREASE_VALUE = 12;
		public const int SKILL_ATTR_GUARDIAN_ATTACK_DECREASE_VALUE = 13;
		public const int SKILL_ATTR_IMMUNE_EXCHANGE = 14;
		public const int SKILL_ATTR_GAIN_DAMAGE_BY_CLASS_TYPE1 = 15;
		public const int SKILL_ATTR_GAIN_DAMAGE_BY_CLASS_TYPE2 = 16;
		public const int SKILL_ATTR_GAIN_DAMAGE_BY_CLASS_TYPE3 = 17;
		public const int SKILL_ATTR_GAIN_DAMAGE_BY_CLASS_TYPE4 = 18;
		public const int SKILL_ATTR_REDUCE_DAMAGE_BY_CLASS_TYPE1 = 19;
		public const int SKILL_ATTR_REDUCE_DAMAGE_BY_CLASS_TYPE2 = 20;
		public const int SKILL_ATTR_REDUCE_DAMAGE_BY_CLASS_TYPE3 = 21;
		public const int SKILL_ATTR_REDUCE_DAMAGE_BY_CLASS_TYPE4 = 22;
		public const int SKILL_ATTR_HIT_RATE_INCREASE = 23;
		public const int SKILL_ATTR_HIT_RATE_DECREASE = 24;
		public const int SKILL_ATTR_GAIN_HP_VALUE = 25;
		public const int SKILL_ATTR_GAIN_SHIELD_VALUE = 26;
		public const int SKILL_ATTR_GAIN_HP_RATIO = 27;
		public const int SKILL_ATTR_GAIN_SHIELD_RATIO = 28;
		public const int SKILL_ATTR_REDUCE_DAMAGE_RATE = 29;
		public const int SKILL_ATTR_REDUCE_DAMAGE_VALUE = 30;
		public const int SKILL_ATTR_REDUCE_CRITICAL_DAMAGE_RATE = 31;
		public const int SKILL_ATTR_REDUCE_CRITICAL_DAMAGE_VALUE = 32;
		public const int SKILL_ATTR_REDUCE_DAMAGE_BY_STUN_RATE = 33;
		public const int SKILL_ATTR_REDUCE_DAMAGE_BY_STUN_VALUE = 34;
		public const int SKILL_ATTR_REDUCE_DAMAGE_BY_SLEEPING_RATE = 35;
		public const int SKILL_ATTR_REDUCE_DAMAGE_BY_SLEEPING_VALUE = 36;
		public const int SKILL_ATTR_CRITICAL_RATE_INCREASE_BY_INFLICT_EARTH = 37;
		public const int SKILL_ATTR_CRITICAL_RATE_INCREASE_BY_INFLICT_FIRE = 38;
		public const int SKILL_ATTR_CRITICAL_RATE_INCREASE_BY_INFLICT_WATER = 39;
		public const int SKILL_ATTR_CRITICAL_RATE_INCREASE_BY_INFLICT_WIND = 40;
		public const int SKILL_ATTR_GAIN_DAMAGE_DOBULE_TURN_RATE_BY_FRIEND = 41;
		public const int SKILL_ATTR_GAIN_DAMAGE_CRITICAL_RATE_BY_CHARM = 42;
		public const int SKILL_ATTR_GAIN_DAMAGE_CRITICAL_RATE_BY_STUN = 43;
		public const int SKILL_ATTR_GAIN_DAMAGE_CRITICAL_RATE_BY_SLEEPING = 44;
		public const int SKILL_ATTR_CRITICAL_DAMAGE_RATE = 45;
		public const int SKILL_ATTR_CRITICAL_DAMAGE_VALUE = 46;
		public const int SKILL_ATTR_BLOOD_PERSISTENT_DAMAGE_RATE = 47;
		public const int SKILL_ATTR_FIRE_PERSISTENT_DAMAGE_RATE = 48;
		public const int SKILL_ATTR_POISON_PERSISTENT_DAMAGE_RATE = 49;
		public const int SKILL_ATTR_WEAKENING_PERSISTENT_DAMAGE_RATE = 50;
		public const int SKILL_ATTR_BLOOD_PERSISTENT_DAMAGE_VALUE = 51;
		public const int SKILL_ATTR_FIRE_PERSISTENT_DAMAGE_VALUE = 52;
		public const int SKILL_ATTR_POISON_PERSISTENT_DAMAGE_VALUE = 53;
		public const int SKILL_ATTR_WEAKENING_PERSISTENT_DAMAGE_VALUE = 54;

		#region #. instance variable
		/// <summary>
		/// Id of the skill this attribute belongs to; it is copied from the constructor and never
		/// replaced by curve data.
		/// </summary>
		public int parent_skill_id;
		public int attr_type;            ///< 효과 타입
		public int attr_target_type;      ///< 스킬 속성 대상 타입 - tb_skill_target_type.(e.g. 1:적단일, 2:적전체)
		public int attr_garrinex_type;   ///< 속성 레벨업 타입    : tb_skill_garrinex의 ID - 테이블 상의 param은 실제 예약 연산에 쓰이는 컬럼이 아니다. 예약 연산에는 param1, param2, param3가 쓰인다.
        /// <summary>
        /// A found curve row overwrites this field and the four after it; the type, target type and
        /// curve id always stay as passed.
        /// </summary>
        public double attr_rate;        ///< 스킬 속성 락. 해당 skill_attr을 적용 시 발동되는 확률값. 단위는 %. base skill attr에만 적용된다.
		public int attr_persistence;    ///< 스킬 속성 지속턴 (status_attr) : [단위: 턴]
		public double attr_param1;      ///< 스킬 파라메터1 
		public double attr_param2;      ///< 스킬 파라메터2
		public double attr_param3;      ///< 스킬 파라메터3
		#endregion	
		
		/// <summary>
		/// _skill_level is read only for the curve lookup and is not stored. Example: curve type 12
		/// at level 3 makes the lookup use (12, 3). If that row exists, its values replace _rate,
		/// _persistence and _param1 to _param3; otherwise the passed values stay.
		/// </summary>
		public SkillAttr(int _parent_skill_id, int _skill_level, int _type, int _target_type, double _rate, int _persistence, int _garrinex_curve_type, 
		                 double _param1, double _param2, double _param3)
		{
			parent_skill_id = _parent_skill_id;
			attr_type = _type;
			attr_target_type = _target_type;
			attr_garrinex_type = _garrinex_curve_type;
			attr_rate = _rate;
			attr_persistence = _persistence;
			attr_param1 = _param1;
			attr_param2 = _param2;
			attr_param3 = _param3;
			
			// Zero means no garrinex curve; the values passed in are kept as they are.
			if(attr_garrinex_type == 0)
				return;
			
			// The row is chosen by both curve id and level, so the same attribute can get
			// different values at different skill levels.
			RefSkillGarrinexCurve.RefSkillGarrinexCurve_Record data = RefSkillGarrinexCurve.GetInstance().FindSkillGarrinexCurve(attr_garrinex_type, _skill_level);
			
			// A missing row is logged, and the constructor returns with the passed-in values still
			// in place.
			if(data == null)
			{
				UnityEngine.Debug.LogError("reference data is invalid! - attr_type : " + attr_type + ", attr_garrinex_type : " + attr_garrinex_type);				
				return;
			}
			
            // All five values come from the same row, so a mix of passed and curve values never
            // occurs once a row is found.
            attr_rate = data.attr_rate;           
			attr_persistence = data.attr_persistence;
			attr_param1 = data.attr_param1;
			attr_param2 = data.attr_param2;
			attr_param3 = data.attr_param3;
		}
		
		public string GetDebugInfo()
		{
			return string.Empty;
		}  
	}
}
