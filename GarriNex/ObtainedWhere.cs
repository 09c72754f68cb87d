/*
 * Lists where something was obtained, with GuardianStone as 0.
 */
namespace GarriNex
{
	public enum ObtainedWhere : int
	{
		GuardianStone	= 0,
		Gacha_Friend,
		Gacha_Cash,
		Achi,
		PostBox,
	}
}
