namespace GarriNex.MainUI
{
	// Equipment slot of the character screens; slot_index is the equip slot number it shows.
	public class UI_Equip_ItemSlot : UI_ItemSlot
	{
		public int slot_index;
	}
}
