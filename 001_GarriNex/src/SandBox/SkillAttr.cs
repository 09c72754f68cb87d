namespace GarriNex.SandBox
{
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
		#region #. instance variable
		public int parent_skill_id;
		public int attr_type;            ///< 효과 타입
		public int attr_target_type;      ///< 스킬 속성 대상 타입 - tb_skill_target_type.(e.g. 1:적단일, 2:적전체)
		public int attr_garrinex_type;   ///< 속성 레벨업 타입    : tb_skill_garrinex의 ID - 테이블 상의 param은 실제 예약 연산에 쓰이는 컬럼이 아니다. 예약 연산에는 param1, param2, param3가 쓰인다.
        public double attr_rate;        ///< 스킬 속성 락. 해당 skill_attr을 적용 시 발동되는 확률값. 단위는 %. base skill attr에만 적용된다.
		public int attr_persistence;    ///< 스킬 속성 지속턴 (status_attr) : [단위: 턴]
		public double attr_param1;      ///< 스킬 파라메터1 
		public double attr_param2;      ///< 스킬 파라메터2
		public double attr_param3;      ///< 스킬 파라메터3
		#endregion	
		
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
			
			RefSkillGarrinexCurve.RefSkillGarrinexCurve_Record data = RefSkillGarrinexCurve.GetInstance().FindSkillGarrinexCurve(attr_garrinex_type, _skill_level);
			
			// With no curve row for this type and level, the error is logged and the passed values
			// stay in place.
			if(data == null)
			{
				UnityEngine.Debug.LogError("reference data is invalid! - attr_type : " + attr_type + ", attr_garrinex_type : " + attr_garrinex_type);				
				return;
			}
			
            // Rate, persistence and all three params come from the curve row; the passed values
            // are only defaults.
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
