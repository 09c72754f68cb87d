namespace GarriNex.Field
{
	/// <summary>
	/// Damage label kind that UI_Damage shows: none, strong, weak.
	/// </summary>
	public enum enum_damage_text_type : byte
	{
		normal = 0,
		up = 1,
		down = 2,
	}

	/// <summary>
	/// Monster series as UI_SingleMonsterCondition picks its type icon.
	/// </summary>
	public enum CharacterSeries : int
	{
		Dream,
		Legend,
		Myth,
		Faerytale,
		Origin,
	}

	/// <summary>
	/// RefStageTrophy keys.
	/// </summary>
	public enum TrophyType : int
	{
		HP_MORE,
		TURN_FEW,
	}
}
