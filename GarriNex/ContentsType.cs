/*
 * Lists the kinds of game content as int values counted up from Battle at 0.
 */
namespace GarriNex
{
	public enum ContentsType : int
	{
		/// <summary>
		/// Later members take the next number in order, so inserting one renumbers all that follow.
		/// </summary>
		Battle		= 0,
		Achievement,
		Quest,
		SoldItem,
		SoldGuardian,
		PostBox,
		EnhanceEquip,
		EnhanceGuardian,
		EnhanceGem,
		ChangeOptionGem,
		MakeSocketGem,
		CashSummon,
		CashSummon_x10,
		ExpandInven,
		ExpandGuardianSlot,
		Speed2x,
		Reforge,
		ReuseFriend,
		GuardianExceed,
		SoldRune,
		CreateSocket,
		RuneEnchant,
		GuardianEvolution,
		GuardianGrowth,
	}
}
