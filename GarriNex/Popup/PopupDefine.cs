namespace GarriNex.Popup
{
	// Popup constants: values the callers state, else 0,1,2... in order of first use.

	// Coin types of the shop tables: 10 gold, 30 ruby, 70 friendship points (UI_ItemGrid_Desc_Base).
	public enum ItemCostType { GOLD = 10, RUBY = 30, FRIEND_PT = 70 }

	public enum ProductType { Energy, Resurrection, Medicine }

	public static class CurrencyType
	{
		public const int Mine = 0;
		public const int Diamond = 1;
		public const int Coin = 2;
	}
}
