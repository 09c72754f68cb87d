/*
 * Names the main-screen sections by position, starting at Dock as 0.
 */
namespace GarriNex.GraphicTeam_MainUI
{
	public enum SectionPos
	{
		Dock = 0,
		House,
		Square,
		Blacksmith,
		Shop,
		WorldMap,
		Pub,
		LocalMap,
		Training,
		Login,
		CreateChar,
		Craft,
	}
}
