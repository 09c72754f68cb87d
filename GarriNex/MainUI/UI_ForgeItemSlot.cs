namespace GarriNex.MainUI
{
	// Item slot of the smithy item box.
	public class UI_ForgeItemSlot : UI_ItemSlot
	{
	}
}
