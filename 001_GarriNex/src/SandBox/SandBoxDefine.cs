namespace GarriNex.SandBox
{
	public static class GameItemModel
	{
		// Attachment slot ids; the socket stone sits in slot 1.
		public static class ATTACHMENT_POS
		{
			public const short GEM = 1;
		}
	}

	public static class ShopManager
	{
		public enum ShopType { CASH }
	}

	public static class UserBattlePartyInfo
	{
		// StartBattleInfo.team_type: 0 alone, 1 with a friend.
		public enum TeamType { NONE }
	}

	/// <summary>
	/// RefGuardianSelectionSummon param_type.
	/// </summary>
	public enum eGuardianSummonParamType { Grade, Series, GuardianGod, GuardianRecipe, UsageType, SelectionNumber }

	/// <summary>
	/// EventInfo.event_type.
	/// </summary>
	public static class eEventType
	{
		public const int GuardianRecipe = 0;
	}
}
