/*
 * Bundles a skill's owner, active skill, two conditions, attribute and sequence number.
 */
using GarriNex;
using GarriNex.SandBox;


namespace GarriNex.SandBox
{
	public struct SkillData
	{
		public BattleObject		owner;
		public SkillActive		sa;
		public SkillCondition	cond1;
		public SkillCondition	cond2;
		public SkillAttr		attr;
		public int				sequence;
	}
}
