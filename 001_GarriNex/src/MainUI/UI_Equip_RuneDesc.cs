using UnityEngine;

namespace GarriNex.MainUI
{
	/// <summary>
	/// Rune description shown beside the equipment slots of a character or guardian.
	/// </summary>
	public class UI_Equip_RuneDesc : UI_ItemGrid_Desc_Rune
	{
	}
}
