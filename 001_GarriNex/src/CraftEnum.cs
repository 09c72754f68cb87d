namespace GarriNex
{
	/// <summary>
	/// CraftSlot.craft_ref_id states; craft reference ids are above SS_CLEAR (Parse treats ids at
	/// or below 0 as having no craft).
	/// </summary>
	public enum CraftEnum : int
	{
		SS_LOCKED = -1,
		SS_CLEAR = 0,
	}
}
