namespace GarriNex.SandBox
{
	// RefItems type. 22 is the rune (GameItem loads rune main options for type 22).
	public enum ItemType
	{
		WEAPON = 0,
		WEAPON_LEFT,
		ARMOR_HEAD,
		ARMOR_BODY,
		ACCESSORY,
		RING,
		RUNE = 22,
		EVOLUTION_INGREDIENT = 6,
		ARMOR_LEFT,
		ARMOR_RIGHT,
		ARMOR_SHOES,
		CHEST,
		CONSUM,
		TIME_SERVICE_ITEM,
		CHANGE_HERO_NAME,
		RESET_SKILL_POINT,
		EXP_POTION,
		EXTEND_MAP_TRY_COUNT,
		CHANGE_CLASS,
		TELEPORT,
		UNDO_BUY_FROM_TRADER,
		REGISTER_GUARDIAN,
		EXPAND_STASH_SIZE,
		EXPAND_VAULT_SIZE = 23,
		ACTIVE_SUB_WEAPON,
		SPECIAL_RUNE,
		GUARDIAN,
		GUARDIAN_ENCHANT_RATE,
		GUARDIAN_SUMMON_RATE,
		GUARDIAN_FEED,
		GUARDIAN_EVOLUTION,
		EVOLUTION_MATERIAL,
		GUARDIAN_EVOLVE,
		GUARDIAN_SACRIFICE_SOUL,
		// Types named by the UI code.
		ATTACK_GUARDIAN,
		ABILITY_GUARDIAN,
		SUPPORT_GUARDIAN,
		ANIMAL_GUARDIAN,
		HERO,
		EVOLVE_MATERIAL,
		ENCHANT_MATERIAL,
		FUSION_MATERIAL,
		TEST_STONE,
		GUARANTEE_USE,
		EVOLVING_MATERIAL,
		SOULSTONE_MATERIAL,
		SummonStoneTrainee,
		SummonStoneD,
		SummonStoneC,
		SummonStoneEliteD,
		SummonStoneEliteC,
		UnEquip_Guardian_Rune,
		UnEquip_Gem,
		ITEM_TYPE_GUARDIAN,
		ITEM_TYPE_GUARDIAN_SKILL,
		ITEM_TYPE_GUARDIAN_STIGMA_SOUL,
		ITEM_TYPE_GUARDIAN_STIGMA_FRAGMENTS,
		// Types the lobby's holders name (MainUI/MainUIDefine.cs), from 100 on, clear of the table's codes.
		GUARDIAN_PIECE = 100, ADVANCED_GUARDIAN_PIECE, GUARDIAN_SUMMON_STONE_COMMON, GUARDIAN_SUMMON_STONE_TK, GUARDIAN_SUMMON_STONE_SP, JEWELRY_GRID_SUMMON, JEWELRY_GRID, GROW_STONE,
		SUIT_BASIC_PARTS, SUIT_BASIC_FRAME, SUIT_BASIC_SPECIAL_PARTS, SUIT_BASIC_CELL, GUARDIAN_STONE,
		GUARDIAN_GOLD_BOX, GUARDIAN_SILVER_BOX, FRIEND_SUMMON_STONE, NORMAL_SUMMON_STONE, KAKAO_SUMMON_STONE,
		Guardian_select_17_Stone, Guardian_select_20_Stone, SummonByCash_EventStone, Rune_stone_Soul_stone, Guardian_GuardianUpgradeMaterial, Rune_stone_Moonstone, Rune_stone_Starstone, SelectGuardian,
		GLOVE, BREAST_PLATE, SOCKET_STONE, ENCHANT_STONE, ENCHANT_ITEM, ADD_OPTION_SCROLL, RESOURCE_ITEM, MISSION_TICKET, AVATAR,
	}

	// RefItems available_class: the character class numbers, 0 for every class.
	public enum ItemClass { ALL = 0, WARRIOR = 1, ARCHER = 2, SORCERESS = 3 }

	// Character class (PlayerCharacter.Class).
	public enum ClassType { WARRIOR = 1, ARCHER = 2, SORCERESS = 3 }

	// RefItems property of a CONSUM item (PlayerCharacter.OnUsePotionReq: 1 flat, 2 percent, 6 sets HP).
	public enum ConsumType { HP_POTION = 1, HP_POTION_PERCENT, ENERGY_POTION, RP_POTION, REVIVE_POTION = 6 }

	// Inventory description kind of an item type; 1 is equipment (RefQuestMain).
	public static class E_INVEN_ITEMDESC
	{
		public const int I_ITEM_TYPE = 0;
		public const int I_EQUIPMENT_TYPE = 1;
		public const int I_CHEST_TYPE = 2;
		public const int I_CONSUM_TYPE = 3;
		public const int I_GUARDIAN_SUMMON_STONE = 4;
		public const int I_RUNE = 5;
		public const int I_EVOLUTION_INGREDIENT = 6;
		public const int I_GUARDIAN_EVOLVE = 7;
	}
}
