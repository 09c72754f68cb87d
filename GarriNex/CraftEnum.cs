namespace GarriNex
{
	// CraftSlot.craft_ref_id states; real craft ids are above SS_CLEAR.
	public enum CraftEnum : int
	{
		SS_LOCKED = -1,
		SS_CLEAR = 0,
	}
}
