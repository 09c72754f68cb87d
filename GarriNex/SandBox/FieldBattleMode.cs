/*
 * Field battle modes with explicit values 0 through 4, Normal first.
 */
namespace GarriNex.SandBox
{
public enum FieldBattleMode {
	Normal = 0,
	Raid = 1,
	Challenge = 2,
	Event = 3,
	PVP = 4,
}
}
