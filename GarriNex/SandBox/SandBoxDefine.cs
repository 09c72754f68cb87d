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

	// RefGuardianSelectionSummon param_type.
	public enum eGuardianSummonParamType { Grade, Series, GuardianGod, GuardianRecipe, UsageType, SelectionNumber }

	// EventInfo.event_type.
	public static class eEventType
	{
		public const int GuardianRecipe = EventManager.EventType.LimitedGuardianMix;
	}

	// More EventInfo.event_type values (numbered after EventManager.EventType).
	public static class REF
	{
		public static class EVENT
		{
			public const int DUNGEON_GOLD = 5;
			public const int DUNGEON_SOUL_STONE = 6;
			public const int STAGE_SERISE_DUNGEON = 7;
			public const int STAGE_EVENT = 8;
		}
	}

	public static class GameItemPiece
	{
		// The guardian piece item types (GameItem describes both as I_GUARDIAN_EVOLVE).
		public enum GuardianPieceType
		{
			SOUL_STONE = ItemType.GUARDIAN_SACRIFICE_SOUL,
			EVOLUTION_MATERIAL = ItemType.GUARDIAN_EVOLVE,
		}
	}

	public static class SbDefine
	{
		// Socket item types.
		public enum ITEM_TYPE
		{
			WORLD_STONE = ItemType.RUNE,
			SPECIAL = ItemType.SPECIAL_RUNE,
		}
	}

	public static class Character
	{
		public static class Attribute
		{
			// RefMonster attribute, from 1.
			public static class Type
			{
				public const int FIRE = 1, WATER = 2, WIND = 3, DARK = 4, LIGHT = 5;
			}
		}
	}

	public static class RefRewardSet
	{
		public static class RefRewardSet_Record
		{
			// reward_param_type of the reward tables.
			public enum ParameterType { Item, Ruby, Coin, Friendship }
		}
	}
}
