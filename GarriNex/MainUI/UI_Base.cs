using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	// Item description types as GameItem.GetDescType returns them.
	public class UI_Base
	{
		public enum ITEM_TYPE
		{
			EQUIP = E_INVEN_ITEMDESC.I_EQUIPMENT_TYPE,
		}
	}
}
