namespace GarriNex.Field
{
	// Damage label kind that UI_Damage shows: none, strong, weak.
	public enum enum_damage_text_type : byte
	{
		normal = 0,
		up = 1,
		down = 2,
	}

	// Monster series as UI_SingleMonsterCondition picks its type icon.
	public enum CharacterSeries : int
	{
		Dream,
		Legend,
		Myth,
		Faerytale,
		Origin,
	}

	// RefStageTrophy keys.
	public enum TrophyType : int
	{
		HP_MORE,
		TURN_FEW,
	}
}
