using System.Collections.Generic;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	// Lobby constants: values the callers state, else 0,1,2... in order of first use.

	public static class GAME_DEFINE
	{
		// GameItem.GetDescType values, as the inventory picks its description panels.
		public enum ITEM { DESC_EQUIP = 1, DESC_ETC = 3, DESC_SOCKET = 6 }

		// Item types as GetItemType reads them; NONE (0) is no type filter. The smithy lists ENCHANT_STONE (the gem to socket, 25)
		// in its socket tab and hands ADD_OPTION_SCROLL to UI_Enchant.SetSocketStone, which reads it as SOCKET_STONE.
		public enum ITEM_TYPE { NONE, SUB_TYPE_WEAPON = SandBox.ItemType.WEAPON, ARMOR = SandBox.ItemType.ARMOR_BODY, HELMET = SandBox.ItemType.ARMOR_HEAD, GLOVE = SandBox.ItemType.GLOVE, ACCESSORY = SandBox.ItemType.ACCESSORY, BREAST_PLATE = SandBox.ItemType.BREAST_PLATE, SOCKET_STONE = SandBox.ItemType.SOCKET_STONE, ENCHANT_STONE = SandBox.ItemType.SPECIAL_RUNE, ENCHANT_ITEM = SandBox.ItemType.ENCHANT_ITEM, ADD_OPTION_SCROLL = SandBox.ItemType.SOCKET_STONE, RESOURCE_ITEM = SandBox.ItemType.RESOURCE_ITEM, MISSION_TICKET = SandBox.ItemType.MISSION_TICKET, AVATAR = SandBox.ItemType.AVATAR }

		// Item grades 1 to 4 are normal, rare, unique and legend (GameItem.GetItemGradeName).
		public enum ITEM_GRADE { NORMAL = 1, RARE = 2, HERO = 3 }

		// UI_ForgeItemBox modes; 1 to 5 and 10 are the numbers its callers pass.
		public enum SMITH_TYPE { NONE = 0, ENCHANT = 1, SOCKET = 2, CHANGE_OPTION = 5, CLOSE = 6, EQUIP = 10 }
	}

	public static class StaticDataType
	{
		public static class ItemType
		{
			public const short GUARDIAN_SUMMON_STONE_RUNE = (short)SandBox.ItemType.RUNE;
			public const short GUARDIAN_PIECE = (short)SandBox.ItemType.GUARDIAN_EVOLVE;
			public const short ADVANCED_GUARDIAN_PIECE = (short)SandBox.ItemType.GUARDIAN_SACRIFICE_SOUL;
			public const short GUARDIAN_SUMMON_STONE_COMMON = (short)SandBox.ItemType.GUARDIAN_SUMMON_STONE_COMMON;
			public const short GUARDIAN_SUMMON_STONE_TK = (short)SandBox.ItemType.GUARDIAN_SUMMON_STONE_TK;
			public const short GUARDIAN_SUMMON_STONE_SP = (short)SandBox.ItemType.GUARDIAN_SUMMON_STONE_SP;
			public const short JEWELRY_GRID_SUMMON = (short)SandBox.ItemType.JEWELRY_GRID_SUMMON;
			public const short JEWELRY_GRID = (short)SandBox.ItemType.JEWELRY_GRID;
			public const short GROW_STONE = (short)SandBox.ItemType.GROW_STONE;
			public const short SUIT_BASIC_PARTS = (short)SandBox.ItemType.SUIT_BASIC_PARTS;
			public const short SUIT_BASIC_FRAME = (short)SandBox.ItemType.SUIT_BASIC_FRAME;
			public const short SUIT_BASIC_SPECIAL_PARTS = (short)SandBox.ItemType.SUIT_BASIC_SPECIAL_PARTS;
			public const short SUIT_BASIC_CELL = (short)SandBox.ItemType.SUIT_BASIC_CELL;
			public const short GUARDIAN_STONE = (short)SandBox.ItemType.GUARDIAN_STONE;
		}

		public static class Guardian
		{
			// Usage type 2 has no equip slots (Guardian.cs).
			public static class UsageType { public const int PIECE = 2; }

			// 6 is the top grade.
			public static class GuardianGrade { public const int LEGEND = 6; }
		}
	}

	public static class GameItemData
	{
		public enum ItemTargetType { GuardianStone }

		public enum ItemType { Guardian_select_17_Stone = SandBox.ItemType.Guardian_select_17_Stone, Guardian_select_20_Stone = SandBox.ItemType.Guardian_select_20_Stone, SummonByCash_EventStone = SandBox.ItemType.SummonByCash_EventStone, Rune_stone_Soul_stone = SandBox.ItemType.GUARDIAN_SACRIFICE_SOUL, Guardian_GuardianUpgradeMaterial = SandBox.ItemType.GUARDIAN_EVOLVE, Rune_stone_Moonstone = SandBox.ItemType.Rune_stone_Moonstone, Rune_stone_Starstone = SandBox.ItemType.Rune_stone_Starstone }
	}

	public static class GameItemType
	{
		public const short I_GUARDIAN_RUNE = (short)SandBox.ItemType.RUNE;
		public const short I_GUARDIAN_GOLD_BOX = (short)SandBox.ItemType.GUARDIAN_GOLD_BOX;
		public const short I_GUARDIAN_SILVER_BOX = (short)SandBox.ItemType.GUARDIAN_SILVER_BOX;
		public const short I_FRIEND_SUMMON_STONE = (short)SandBox.ItemType.FRIEND_SUMMON_STONE;
		public const short I_NORMAL_SUMMON_STONE = (short)SandBox.ItemType.NORMAL_SUMMON_STONE;
		public const short I_KAKAO_SUMMON_STONE = (short)SandBox.ItemType.KAKAO_SUMMON_STONE;
	}

	// product_type of the shop tables.
	public enum ShopProductType { PRODUCT_TYPE_ITEM, PRODUCT_TYPE_COST_RUBY, PRODUCT_TYPE_COST_GOLD, PRODUCT_TYPE_GUARDIAN, PRODUCT_TYPE_PACKAGE, RUBY = PRODUCT_TYPE_COST_RUBY, GOLD_COIN = PRODUCT_TYPE_COST_GOLD, GUARDIAN_SUMMON = PRODUCT_TYPE_GUARDIAN, TIME_SERVICE, ENERGY, ENERGY_VALUE }

	public static class EquipCtrl
	{
		// Equip slot numbers of PcEquipSlot, as UI_OtherUserInfo lists them.
		public enum EquipSlot { EQUIP_LEG_ACCESSORY = 1, EQUIP_HEAD_EXPENDITURE = 2, EQUIP_HEAD_WEAPON = 3, EQUIP_ARMOR = 5, EQUIP_ARM_WEAPON = 8, EQUIP_ARM_ACCESSORY = 9 }
	}

	public static class DS_DEFINE
	{
		public static class EVENT_ID
		{
			public const int EVENT_GOLD = 0;
			public const int EVENT_SOUL = 1;
			public const int EVENT_PARTS = 2;
			public const int EVENT_ENERGY_DROP = 3;
			public const int EVENT_GUARDIAN_ENCHANT = 4;
		}
	}

	public static class FieldDefine
	{
		// Attachment slot of the socket stone (GameItemModel.ATTACHMENT_POS.GEM).
		public enum PC_ELEMENT { EQUIP_ELEM_SOCKET_1 = GameItemModel.ATTACHMENT_POS.GEM }
	}

	public static class EventScheduled
	{
		public static class ConditionType
		{
			public const int Guardian_Attribute = 0;
			public const int Sum_Cost = 1;
			public const int Every_Guardian_Count = 2;
			public const int Sum_Guardian_Grade = 3;
		}
	}

	public enum GuardianSlotType { SLOT_1 = 1, SLOT_5 = 5 }

	// UserQuest.Check_n_Complete types.
	public static class EQuestClearCondition
	{
		public const int GUARDIAN_SUMMON = 0;
		public const int MAKE_DECOMPOSITION = 1;
	}

	public static class PurchaseType
	{
		// Reward types 10 and 30 are gold and ruby (RefAchievement reward_type).
		public const int Coin = 10;
		public const int Ruby = 30;
	}

	public static class InventoryType
	{
		public const int Item = 0;
	}

	public static class Guide
	{
		public static class CONTENT_ID { public const int CONST_GUARDIAN = 7; }
		public static class CONTENT_SUB { public const int RUNE = 0; }
	}

	public enum GarrinexRefItemProperty { Enchant, NextEnchant }

	public static class FieldData
	{
		public enum MapType { TrainingRoom, ConditionalMap }
	}

	public static class ConstParam
	{
		public enum EscenMapType { DUNGEON_BOSS }
	}

	public enum CashShopImage { CASH_TEXTURE_RUBY_T1, CASH_TEXTURE_GOLD_T1 }

	public enum eGuardianUsageType { MATERIAL = StaticDataType.Guardian.UsageType.PIECE }

	public static class UserGameProfile
	{
		// UserGameFunction guide states: 1 running, 2 done (UI_Tutorial).
		public static class ContentEventState
		{
			public const int OPENED = 1;
			public const int isGuided = 2;
		}
	}

	public static class SkillSelected
	{
		public enum CharSkillType { Guadian = 1 }
	}

	public enum GuardianRole { User = 1 }

	public static class RefEvent
	{
		// Event type of the challenge maps (UI_Challenge_Reward_Info asks for event type 101).
		public enum Type { ChallengeMap = 101 }
	}

	public static class DMItem
	{
		public static class _ITEM_TYPE { public const short SelectGuardian = (short)SandBox.ItemType.SelectGuardian; }
	}

	// Narrows a list of guardians for the select-summon screen.
	public class Guardianfilter
	{
		Guardian[] all_guardians;
		List<Guardian> filtered;

		public Guardianfilter(Guardian[] guardians)
		{
			all_guardians = guardians;
			filtered = new List<Guardian>(guardians);
		}

		public Guardian[] Filtered_Guardian
		{
			get { return filtered.ToArray(); }
		}

		// Keeps the guardians of the given grade; from_all starts again from the whole list.
		public void ApplySelectFilterByGrades(int grade, bool from_all)
		{
			List<Guardian> src = from_all ? new List<Guardian>(all_guardians) : filtered;
			filtered = src.FindAll(delegate(Guardian g) { return g.GetGrade() == grade; });
		}

		// Drops the guardians whose ref id is listed; from_all starts again from the whole list.
		public void ApplyExceptRefsFilter(long[] refs, bool from_all)
		{
			List<long> except = new List<long>(refs);
			List<Guardian> src = from_all ? new List<Guardian>(all_guardians) : filtered;
			filtered = src.FindAll(delegate(Guardian g) { return !except.Contains(g.RefId); });
		}

		public void Sort(IComparer<Guardian> comparer)
		{
			filtered.Sort(comparer);
		}
	}
}
