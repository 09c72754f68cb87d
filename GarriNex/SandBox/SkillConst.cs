namespace GarriNex.SandBox
{
	// Skill constants shared by the battle code.
	public static class SkillConst
	{
		// Default (basic attack) skill of each class, indexed by class - 1.
		static readonly int[] default_skills = { 1, 2, 3 };
		// Status effect 113 ends the attack turn while more than one turn is left.
		static readonly int[] turn_over_status = { 113 };
		static readonly int[] attack_turn_over_status = { 113 };

		public static int[] GetDefaultSkills() { return default_skills; }
		public static int[] GetTurnOverStatus() { return turn_over_status; }
		public static int[] GetAttackTurnOverStatus() { return attack_turn_over_status; }
	}

	public static class SkillConstant
	{
		// 169 is the immunity effect (its name names the effect it blocks).
		public enum STATUS_EFFECT_TYPE
		{
			IMMUNITY_BUFF = 169,
			IMMUNITY_BUFF_PASSIVE = 0,
			DOT_HP_DAMAGE_OF_ATTACKER_PASSIVE,
			INCREASE_CRITICAL_RATE,
			INCREASE_CRITICAL_DAMAGE_RATE,
			INCREASE_DODGE_RATE,
		}

		public enum SKILL_TYPE { ITEM_OPTION }
	}

	// Item option skill types; 1 is the passive skill effect (BattleManager reads type 1).
	public enum FighterOptionType { PASSIVE_SKILL_EFFECT = 1 }

	// COUNT marks "no series override".
	public enum SkillAddSeries { COUNT }
}
