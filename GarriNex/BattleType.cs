/*
 * Lists battle kinds, numbered upward from 0 with Regular first.
 */
namespace GarriNex
{
	public enum BattleType
	{
		Regular				= 0,
		EventGold,
		EventItemBox,
		EventXP,
		EventTrain,
		EventAccessory1,
		EventAccessory2,
		EventMoon,
		EventStar,
		EventSun,
		Raid,
		Challenge,
	}
}
