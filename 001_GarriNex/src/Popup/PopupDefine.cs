namespace GarriNex.Popup
{
	// Constants of the popups. Values stated by the game's own code are used; the others are
	// plain numbers in the order they first appear.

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
