namespace GarriNex.MainUI
{
	// Rune description shown beside the equipment slots of a character or guardian.
	public class UI_Equip_RuneDesc : UI_ItemGrid_Desc_Rune
	{
	}
}
