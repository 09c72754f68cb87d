namespace GarriNex.SandBox
{
	// RefItems type. The first commit reads some codes itself: 1, 2, 3, 5, 8, 9 equipment (FieldControl's battle record,
	// UI_OtherUserInfo's slots), 10 chest, 12 enchant material of equipment, 13 chest key, 15 skill stone, 16 soul stone
	// (guardian growth), 18/20/21/26/27 guardian summon stones, 22 rune (GameItem loads rune main options for type 22),
	// 25 the gem to socket, 31 guardian piece, 36 reset-skill item; 0 is no type (the smithy's filter), so no item has it.
	public enum ItemType
	{
		WEAPON = 1,
		ARMOR_HEAD,
		ARMOR_BODY,
		ACCESSORY,
		RING,
		WEAPON_LEFT,
		RUNE = 22,
		ARMOR_LEFT = 7,
		ARMOR_RIGHT,
		ARMOR_SHOES,
		CHEST,
		CONSUM,
		ENCHANT_ITEM = 12,
		MISSION_TICKET,
		TIME_SERVICE_ITEM,
		GROW_STONE = 16,
		CHANGE_CLASS,
		GUARDIAN_SUMMON_STONE_COMMON = 18,
		UNDO_BUY_FROM_TRADER,
		GUARDIAN_SUMMON_STONE_TK = 20,
		GUARDIAN_SUMMON_STONE_SP = 21,
		EXPAND_VAULT_SIZE = 23,
		ACTIVE_SUB_WEAPON,
		SPECIAL_RUNE = 25,
		JEWELRY_GRID_SUMMON = 26,
		JEWELRY_GRID = 27,
		GUARDIAN_SUMMON_RATE,
		GUARDIAN_FEED,
		GUARDIAN_EVOLUTION,
		// The two guardian piece kinds: 31 makes a guardian (ref_guardian_making_evolving_material), 33 a soul stone
		// (ref_guardian_making_soul_stone).
		GUARDIAN_EVOLVE = 31,
		EVOLUTION_MATERIAL,
		GUARDIAN_SACRIFICE_SOUL,
		EVOLVING_MATERIAL = GUARDIAN_EVOLVE,
		SOULSTONE_MATERIAL = GUARDIAN_SACRIFICE_SOUL,
		// Types named by the UI code.
		ATTACK_GUARDIAN = 34,
		ABILITY_GUARDIAN,
		RESET_SKILL_POINT = 36,
		ANIMAL_GUARDIAN,
		HERO,
		EVOLVE_MATERIAL,
		ENCHANT_MATERIAL,
		FUSION_MATERIAL,
		TEST_STONE,
		GUARANTEE_USE,
		SummonStoneTrainee = 46,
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
		// Moved off the codes above that the first commit reads for other kinds.
		EXP_POTION, EVOLUTION_INGREDIENT, TELEPORT, REGISTER_GUARDIAN, EXPAND_STASH_SIZE, GUARDIAN, GUARDIAN_ENCHANT_RATE, SUPPORT_GUARDIAN,
		CHANGE_HERO_NAME, EXTEND_MAP_TRY_COUNT,
		// Types the lobby's holders name (MainUI/MainUIDefine.cs), from 100 on, clear of the table's codes.
		SUIT_BASIC_PARTS = 108, SUIT_BASIC_FRAME, SUIT_BASIC_SPECIAL_PARTS, SUIT_BASIC_CELL, GUARDIAN_STONE,
		GUARDIAN_GOLD_BOX, GUARDIAN_SILVER_BOX, FRIEND_SUMMON_STONE, NORMAL_SUMMON_STONE, KAKAO_SUMMON_STONE,
		Guardian_select_17_Stone, Guardian_select_20_Stone, SummonByCash_EventStone, Rune_stone_Moonstone = 123, Rune_stone_Starstone, SelectGuardian,
		// SOCKET_STONE is the smithy's option stone (UI_Enchant.SetSocketStone takes the ADD_OPTION_SCROLL items).
		GLOVE, BREAST_PLATE, SOCKET_STONE, RESOURCE_ITEM = 132, AVATAR,
	}

	// RefItems available_class: the character class numbers, 0 for every class.
	public enum ItemClass { ALL = 0, WARRIOR = 1, ARCHER = 2, SORCERESS = 3 }

	// Character class (PlayerCharacter.Class).
	public enum ClassType { WARRIOR = 1, ARCHER = 2, SORCERESS = 3 }

	// RefItems property of a CONSUM item (PlayerCharacter.OnUsePotionReq: 1 flat, 2 percent, 6 sets HP).
	public enum ConsumType { HP_POTION = 1, HP_POTION_PERCENT, ENERGY_POTION, RP_POTION, REVIVE_POTION = 6 }

	// Inventory description kind of an item type, the panel UI_Inventory.GetDesc and UI_Shop.GetDesc pick; 1 is equipment (RefQuestMain).
	public static class E_INVEN_ITEMDESC
	{
		public const int I_CHEST_TYPE = 0;
		public const int I_EQUIPMENT_TYPE = 1;
		public const int I_CONSUM_TYPE = 2;
		public const int I_ITEM_TYPE = 3;
		public const int I_GUARDIAN_SUMMON_STONE = 4;
		public const int I_RUNE = 5;
		public const int I_EVOLUTION_INGREDIENT = 6;
		public const int I_GUARDIAN_EVOLVE = 7;
	}
}
