namespace GarriNex
{
	// GameUser.TipProcess values: the tip or popup the town shows on the next entry.
	public enum TipProcess : int
	{
		TipProcess_None = 0,
		TipProcess_BattleCount = 10,
		TipProcess_OpenGoblinShopRare = 20,
		TipProcess_AfterBattle10 = 30,
	}
}
