using UnityEngine;

namespace GarriNex.MainUI
{
	/// <summary>
	/// Item slot of the smithy item box.
	/// </summary>
	public class UI_ForgeItemSlot : UI_ItemSlot
	{
	}
}
