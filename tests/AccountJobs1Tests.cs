using System.Collections.Generic;
using System.Reflection;
using GarriNex.MainUI;
using GarriNex.SandBox;
using TelteLor.MiniJSON;
using UnityEngine;
using Xunit;

// Account jobs through GarriNexSandBox.instance against the game server's stand-in: inventory, smithy, guardians, shops.
public partial class AccountJobs1Tests : System.IDisposable
{
	readonly GameServerFixture f = new GameServerFixture();
	GameUser user;
	PlayerCharacter pc;

	public AccountJobs1Tests()
	{
		Assert.Equal("ok", f.SignIn());
		Assert.Equal("ok", Do(r => f.Client.CreatePcReq("Robin", 1, r)));
	}

	public void Dispose()
	{
		MainControl.instance = null;
		f.Dispose();
	}

	// Runs a request; the reply's result ("" when the client sent nothing).
	string Do(System.Func<JsonDic, Coroutine> request)
	{
		JsonDic result = new JsonDic();
		Assert.True(f.Run(request(result)));
		user = f.Client.GetGameUserInfo();
		pc = user.GetCurCharacter();
		return result.GetString("result") ?? "";
	}

	class Purchase : HSPPayment.HSPPurchaseCB
	{
		public HSPResult result;
		public void OnPurchase(HSPResult r) { result = r; }
	}

	GameItem Item(int ref_id)
	{
		return pc.GetInventory().FindItemByRefId(ref_id);
	}

	// The inventory opens the panel of each kind: a potion the potion panel, a chest the chest panel, an enchant stone the other items'.
	[Fact]
	public void InventoryPicksThePanelOfEachKind()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		UI_Inventory inventory = GameServerFixture.Blank(new GameObject("UI_Inventory").AddComponent<UI_Inventory>());
		UI_ItemSlot slot = new GameObject("slot").AddComponent<UI_ItemSlot>();
		foreach (KeyValuePair<int, UI_ItemGrid_Desc_Base> panel in new Dictionary<int, UI_ItemGrid_Desc_Base> {
			{ 9001, inventory.desc_potion }, { 9201, inventory.desc_chest }, { 9301, inventory.desc_etc } })
		{
			slot.game_item = Item(panel.Key);
			Assert.Same(panel.Value, inventory.GetDesc(slot));
		}
	}

	[Fact]
	public void InventoryAndStorage()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		long sword = pc.GetEquips().FindItemBySlotId(1).ItemUid;

		Assert.Equal("ok", Do(r => f.Client.UnequipItemReq(1, r)));
		Assert.Null(pc.GetEquips().FindItemBySlotId(1));
		Assert.NotNull(pc.GetInventory().FindItemByUid(sword));
		// An empty slot: the client sends nothing.
		Assert.Equal("", Do(r => f.Client.UnequipItemReq(1, r)));
		Assert.Equal(1, f.server.CountReceived("unequip_item_req"));
		Assert.Equal("ok", Do(r => f.Client.EquipItemReq(sword, r)));
		Assert.Equal(sword, pc.GetEquips().FindItemBySlotId(1).ItemUid);
		Assert.Null(pc.GetInventory().FindItemByUid(sword));

		// Energy and rp potions (both client forms), the exp item, a chest holding a hp potion.
		Assert.Equal("ok", Do(r => f.Client.UsePotionReq(Item(9002).ItemUid, r)));
		Assert.Equal(40, pc.Energy);
		Assert.Equal(4, Item(9002).Count);
		Assert.Equal("ok", Do(r => f.Client.UsePotionV1Req(Item(9003).ItemUid, r)));
		Assert.Equal(15, pc.Rp);
		Assert.Equal(4, Item(9003).Count);
		Assert.Equal("ok", Do(r => f.Client.UseExpItemReq(Item(9101).ItemUid, r)));
		Assert.Equal(150, pc.Exp);
		Assert.Equal(2, pc.Level);
		Assert.Equal("ok", Do(r => f.Client.OpenChestReq(Item(9201).ItemUid, 0, r)));
		Assert.Equal(4, Item(9201).Count);
		Assert.Equal(6, Item(9001).Count);

		// Store, withdraw, break in the storage and in the inventory.
		Assert.Equal("ok", Do(r => f.Client.LoadUserStorageReq(r)));
		long potion = Item(9001).ItemUid;
		Assert.Equal("ok", Do(r => f.Client.StoreItemReq(potion, r)));
		Assert.Null(pc.GetInventory().FindItemByUid(potion));
		Assert.Equal(6, user.GetStorage().FindItemByUid(potion).Count);
		Assert.Equal("ok", Do(r => f.Client.WithdrawItemReq(potion, r)));
		Assert.Null(user.GetStorage().FindItemByUid(potion));
		Assert.Equal("ok", Do(r => f.Client.StoreItemReq(potion, r)));
		Assert.Equal("ok", Do(r => f.Client.BreakItemReq(2, potion, r)));
		Assert.Null(user.GetStorage().FindItemByUid(potion));
		Assert.Equal("ok", Do(r => f.Client.BreakItemReq(1, Item(9101).ItemUid, r)));
		Assert.Null(Item(9101));

		// Slots bought with cash: 10 each from ref_config.
		Assert.Equal("ok", Do(r => f.Client.ExtendSlotOfPcInventoryReq(r)));
		Assert.Equal(31, pc.InventorySize);
		Assert.Equal(90, user.Cash);
		Assert.Equal("ok", Do(r => f.Client.ExtendSlotOfUserStorageReq(r)));
		Assert.Equal(21, user.StorageSize);

		// The character load brings the same back from the server.
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		Assert.Equal(sword, pc.GetEquips().FindItemBySlotId(1).ItemUid);
		Assert.Equal(4, Item(9201).Count);
		Assert.Null(Item(9001));
	}
	[Fact]
	public void Shops()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));

		// The reference shop (ref_shop_info): 3 hp potions for 50 gold, 2 energy potions for 20 ruby (V2 form).
		Assert.Equal("ok", Do(r => f.Client.BuyRefShopItemReq(r, 101)));
		Assert.Equal(950, user.Gold);
		Assert.Equal(8, Item(9001).Count);
		Assert.Equal("ok", Do(r => f.Client.BuyRefShopItemV2Req(102, r)));
		Assert.Equal(80, user.Cash);
		Assert.Equal(7, Item(9002).Count);
		// The V2 (premium) shop, ref_shop_premium: 2 rp potions for 10 ruby, a guardian for 300 gold.
		Assert.Equal("ok", Do(r => f.Client.BuyRefShopItemV2Req(201, r)));
		Assert.Equal(70, user.Cash);
		Assert.Equal(7, Item(9003).Count);
		Assert.Equal("ok", Do(r => f.Client.BuyRefShopItemV2Req(202, r)));
		Assert.Equal(650, user.Gold);
		Assert.NotNull(user.GetUserGuardianSlot().FindByRefId(7001));
		// A chest for 5000 gold: not enough, nothing changes.
		Assert.Equal("not enough money", Do(r => f.Client.BuyRefShopItemReq(r, 103)));
		Assert.Equal(650, user.Gold);
		Assert.Equal(5, Item(9201).Count);

		// The contents shop's speed-up: a 2x time service for 10 ruby.
		Assert.Equal("ok", Do(r => f.Client.BuyContentsShopItemReq(r, 301)));
		Assert.Equal(60, user.Cash);
		Assert.Equal(2.0, (double)user.GetUserTimeService().GetTimeService_Speed().ratio);

		// The goblin shop: slot 0 is 2 hp potions at half of buy_gold; open slot 2 for 5 ruby; refresh for 30 gold.
		Assert.Equal("ok", Do(r => f.Client.LoadPcGoblinShopReq(r)));
		GoblinShop shop = pc.GetGoblinShop().GetNormalShop();
		Assert.Equal(1, shop.opened_slot_index);
		Assert.Equal("ok", Do(r => f.Client.BuyGoblinShopItemReq(1, 1, 0, r)));
		Assert.Equal(630, user.Gold);
		Assert.Equal(10, Item(9001).Count);
		Assert.True(pc.GetGoblinShop().GetNormalShop().IsBoughtItem(0));
		Assert.Equal("ok", Do(r => f.Client.OpenGoblinShopSlotReq(1, 2, r)));
		Assert.Equal(55, user.Cash);
		Assert.Equal(2, pc.GetGoblinShop().GetNormalShop().opened_slot_index);
		Assert.Equal("ok", Do(r => f.Client.RefreshGoblinShopReq(1, r)));
		Assert.Equal(600, user.Gold);
		Assert.Equal(1, pc.GetGoblinShop().GetNormalShop().refresh_count);
		Assert.False(pc.GetGoblinShop().GetNormalShop().IsBoughtItem(0));
		// Niche coin: 200 missing gold bought with ruby at 0.1 each.
		Assert.Equal("ok", Do(r => f.Client.BuyNicheCoinReq(10, 200, 30, r)));
		Assert.Equal(800, user.Gold);
		Assert.Equal(35, user.Cash);

		// The private shop: buy an rp potion at buy_gold, sell chests at coin_based_value (both forms), buy two back.
		GameItem offer = System.Array.Find(pc.GetPrivateShop().GetDisplayList(), gi => gi.RefId == 9003);
		Assert.Equal("ok", Do(r => f.Client.BuyPrivateShopItemReq(r, offer.ItemUid, 1)));
		Assert.Equal(780, user.Gold);
		Assert.Equal(8, Item(9003).Count);
		Assert.Null(pc.GetPrivateShop().FindItemByUid(offer.ItemUid));
		long chest = Item(9201).ItemUid;
		Assert.Equal("ok", Do(r => f.Client.SellPrivateShopItemV1Req(r, chest, 2)));
		Assert.Equal(800, user.Gold);
		Assert.Equal(3, Item(9201).Count);
		Assert.Equal("ok", Do(r => f.Client.SellPrivateShopItemReq(r, chest, 1)));
		Assert.Equal(810, user.Gold);
		Assert.Equal(2, Item(9201).Count);
		Assert.Equal("ok", Do(r => f.Client.LoadPcPrivateShopBuybackReq(r)));
		GameItem sold = System.Array.Find(pc.GetPrivateShopBuyback().GetDisplayList(), gi => gi.Count == 2);
		Assert.Equal("ok", Do(r => f.Client.BuyPrivateShopItemReq(r, sold.ItemUid, 2)));
		Assert.Equal(790, user.Gold);
		Assert.Equal(4, Item(9201).Count);

		// Cash bought through HSP billing: unpaid, HSP answers a failure and nothing is delivered; paid, delivery credits what the receipt names.
		f.server.ItemCash["ruby_100"] = 100;
		Purchase purchase = new Purchase();
		HSPPayment.Purchase("ruby_100", purchase);
		Assert.False(purchase.result.IsSuccess());
		Assert.Equal(0, f.server.CountReceived("deliver_item_req"));
		Assert.Equal("ok", Do(r => f.Client.PurchaseCash(r, "1", "1", "ruby_100")));
		Assert.Equal(135, user.Cash);
	}

	[Fact]
	public void Smithy()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		long sword = pc.GetEquips().FindItemBySlotId(1).ItemUid;

		// Enchant the equipped sword melting the stones (fee: property_value 20 x item_enchant_fee_const 1), then V1 with one gem.
		Assert.Equal("ok", Do(r => f.Client.EnchantItemReq(r, sword, Item(9301).ItemUid, 0, 0, 2)));
		Assert.Equal(1, pc.GetEquips().FindItemBySlotId(1).EnchantedLevel);
		Assert.Equal(980, user.Gold);
		Assert.Null(Item(9301));
		Assert.Equal("ok", Do(r => f.Client.EnchantItemV1Req(r, sword, Item(9401).ItemUid, 2)));
		Assert.Equal(2, pc.GetEquips().FindItemBySlotId(1).EnchantedLevel);
		Assert.Equal(4, Item(9401).Count);
		// A material that is gone: the client sends nothing.
		Assert.Equal("", Do(r => f.Client.EnchantItemV1Req(r, sword, 12345, 2)));
		Assert.Equal(2, f.server.CountReceived("enchant_item_req"));

		// Reforge the sword (5 ruby, ref_reforging 1:1), open a socket (100 gold), set a gem, change its option (50 gold and an option stone), take the gem out with a hp potion.
		Assert.Equal("ok", Do(r => f.Client.UnequipItemReq(1, r)));
		Assert.Equal("ok", Do(r => f.Client.ReforgingItemReq(sword, r)));
		Assert.Equal(95, user.Cash);
		Assert.Equal(1, (int)pc.GetInventory().FindItemByUid(sword).ItemOptions[1].change_count);
		Assert.Equal("ok", Do(r => f.Client.OpenSocketSlotReq(false, sword, r)));
		Assert.Equal(880, user.Gold);
		long gem = Item(9401).ItemUid;
		Assert.Equal("ok", Do(r => f.Client.EquipSocketItemReq(false, sword, gem, r)));
		Assert.Equal(gem, pc.GetInventory().FindItemByUid(sword).GetAttachmentItem(1).ItemUid);
		Assert.Null(Item(9401));
		Assert.Equal("ok", Do(r => f.Client.ChangeSocketItemOptionReq(false, sword, gem, 1, r)));
		Assert.Equal(830, user.Gold);
		Assert.Equal(4, Item(80000).Count);
		Assert.Equal(1, (int)pc.GetInventory().FindItemByUid(sword).GetAttachmentItem(1).ItemOptions[1].change_count);
		Assert.Equal("ok", Do(r => f.Client.UnequipSocketItemReq(false, sword, 1, Item(9001).ItemUid, r)));
		Assert.Null(pc.GetInventory().FindItemByUid(sword).GetAttachmentItem(1));
		Assert.Equal(gem, Item(9401).ItemUid);
		Assert.Equal(4, Item(9001).Count);

		// Decompose the sword into 2 stones (100 gold, 60 minutes) and finish now (12 ruby); the plate into 1 stone at once.
		Assert.Equal("ok", Do(r => f.Client.StartDecomposingReq(r, sword, 2)));
		Assert.Equal(730, user.Gold);
		Assert.Null(pc.GetInventory().FindItemByUid(sword));
		Assert.True(pc.GetDecomposition().IsDecomposing());
		Assert.Equal("ok", Do(r => f.Client.FinishNowDecomposingReq(r)));
		Assert.Equal(83, user.Cash);
		Assert.Equal(2, Item(9301).Count);
		Assert.False(pc.GetDecomposition().IsDecomposing());
		long plate = pc.GetEquips().FindItemBySlotId(3).ItemUid;
		Assert.Equal("ok", Do(r => f.Client.UnequipItemReq(3, r)));
		Assert.Equal("ok", Do(r => f.Client.StartDecomposingReq(r, plate, 1)));
		Assert.Equal("ok", Do(r => f.Client.CompleteDecomposingReq(r, plate)));
		Assert.Equal(3, Item(9301).Count);
		Assert.Equal(680, user.Gold);
		Assert.Equal("ok", Do(r => f.Client.IncreaseDecomposingMaxSlotCountReq(r)));
		Assert.Equal(2, user.MaxDecomposingSlotCount);
		Assert.Equal(63, user.Cash);

		// Craft (ref_craft): 2 hp potions from a stone for 30 gold at once; a chest for 50 gold in 60 minutes, finished now (12 ruby);
		// the locked second slot opened (10 ruby).
		Assert.Equal("ok", Do(r => f.Client.LoadPcCraftReq(r)));
		Assert.Equal("ok", Do(r => f.Client.ProduceItemReq(1, 1, Item(9301).ItemUid, 1, r)));
		Assert.Equal(650, user.Gold);
		Assert.Equal(2, Item(9301).Count);
		Assert.Equal(1, pc.GetCraft().GetCraftSlot(1).craft_ref_id);
		Assert.Equal("ok", Do(r => f.Client.ProduceItemCompleteReq(1, 0, r)));
		Assert.Equal(6, Item(9001).Count);
		Assert.True(pc.GetCraft().GetCraftSlot(1).IsCraftingAble());
		Assert.Equal("ok", Do(r => f.Client.ProduceItemReq(1, 2, 0, 0, r)));
		Assert.Equal("ok", Do(r => f.Client.ProduceItemCompleteReq(1, 1, r)));
		Assert.Equal(6, Item(9201).Count);
		Assert.Equal(51, user.Cash);
		Assert.True(pc.GetCraft().GetCraftSlot(2).IsLocked());
		Assert.Equal("ok", Do(r => f.Client.ProduceItemExtendSlotReq(r)));
		Assert.True(pc.GetCraft().GetCraftSlot(2).IsCraftingAble());
		Assert.Equal(41, user.Cash);

		// Combination: hp potions in slot 1, energy potions in slot 2 and back; started (ref_combination 11:1, 30 minutes),
		// finished now (6 ruby), done: a grade 2 potion.
		Assert.Equal("ok", Do(r => f.Client.LoadPcCombinationReq(r)));
		long potions = Item(9001).ItemUid, energy = Item(9002).ItemUid;
		Assert.Equal("ok", Do(r => f.Client.SelectItemToCombineReq(1, potions, r)));
		Assert.Equal("ok", Do(r => f.Client.SelectItemToCombineReq(2, energy, r)));
		Assert.Null(Item(9001));
		Assert.NotNull(pc.GetCombination().FindItemByUid(energy));
		Assert.Equal("ok", Do(r => f.Client.CancelItemToCombineReq(2, energy, r)));
		Assert.Equal(5, Item(9002).Count);
		Assert.Null(pc.GetCombination().FindItemByUid(energy));
		Assert.Equal("ok", Do(r => f.Client.StartCombineReq(r)));
		Assert.True(pc.GetCombination().IsCombining());
		Assert.Equal(9004, pc.GetCombination().GetResultItem().RefId);
		Assert.Equal("ok", Do(r => f.Client.FinishNowCombineReq(r)));
		Assert.Equal(35, user.Cash);
		Assert.Equal("ok", Do(r => f.Client.CompleteCombineReq(r)));
		Assert.Equal(6, Item(9004).Count);
	}

	[Fact]
	public void SocketStoneMadeEnchantedAndPlateDisassembled()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		long sword = pc.GetEquips().FindItemBySlotId(1).ItemUid;

		// A gem made of 2 enchant stones for 50 gold (ref_socket_stone_making 1:12); a hp potion makes none.
		Assert.Equal("ok", Do(r => f.Client.MakeSocketItemReq(Item(9301).ItemUid, r)));
		Assert.Equal(6, Item(9401).Count);
		Assert.Equal(3, Item(9301).Count);
		Assert.Equal(950, user.Gold);
		Assert.Equal("invalid material", Do(r => f.Client.MakeSocketItemReq(Item(9001).ItemUid, r)));

		// Set in the equipped sword's new socket (100 gold), then enchanted melting the stones (20 gold).
		long gem = Item(9401).ItemUid;
		Assert.Equal("ok", Do(r => f.Client.OpenSocketSlotReq(true, sword, r)));
		Assert.Equal("ok", Do(r => f.Client.EquipSocketItemReq(true, sword, gem, r)));
		Assert.Equal("ok", Do(r => f.Client.EnchantSocketItemReq(true, sword, gem, Item(9301).ItemUid, 0, 0, r)));
		Assert.Equal(1, pc.GetEquips().FindItemBySlotId(1).GetAttachmentItem(1).EnchantedLevel);
		Assert.Null(Item(9301));
		Assert.Equal(830, user.Gold);

		// The plate disassembled at once into an enchant stone (ref_decomposition 1:1:0:1).
		long plate = pc.GetEquips().FindItemBySlotId(3).ItemUid;
		Assert.Equal("ok", Do(r => f.Client.UnequipItemReq(3, r)));
		Assert.Equal("ok", Do(r => f.Client.DisassebleEquipItemReq(plate, r)));
		Assert.Null(pc.GetInventory().FindItemByUid(plate));
		Assert.Equal(1, Item(9301).Count);
	}

	List<long> Uids(int ref_id)
	{
		return user.GetUserGuardianSlot().GetGuardianUidList(ref_id);
	}

	[Fact]
	public void Guardians()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		Assert.Equal("ok", Do(r => f.Client.LoadUserGuardianSlotReq(r)));
		Assert.Equal("ok", Do(r => f.Client.ExtendSlotOfUserGuardianReq(r)));
		Assert.Equal(21, user.GuardianSlotCount);
		Assert.Equal(90, user.Cash);

		// Summons (grade 1 of ref_guardian in turn: 800001, 7001, 7002): ruby (10), a guardian stone, the chosen one, advanced (10),
		// ten at once (50). Friendship points: none, nothing happens.
		Assert.Equal("ok", Do(r => f.Client.SummonGuardianReq(3, 1, r)));
		Assert.Equal(80, user.Cash);
		Assert.Equal("ok", Do(r => f.Client.SummonGuardianReq(1, Item(9501).ItemUid, r)));
		Assert.Equal(4, Item(9501).Count);
		Assert.Equal("not enough money", Do(r => f.Client.SummonGuardianReq(4, 1, r)));
		Assert.Equal(2, user.GetUserGuardianSlot().GetGuardianCount());
		Assert.Equal("ok", Do(r => f.Client.SummonGuardianSelectedReq(3, 1, 7001, r)));
		Assert.Equal("ok", Do(r => f.Client.AdvancedSummonGuardianReq(r)));
		Assert.Equal(60, user.Cash);
		Assert.Equal("ok", Do(r => f.Client.SummonMultipleGuardianReq(3, 1, r)));
		Assert.Equal(10, user.Cash);
		Assert.Equal(14, user.GetUserGuardianSlot().GetGuardianCount());
		Assert.Equal("ok", Do(r => f.Client.LoadUserGuardianBookReq(r)));
		Assert.True(UserGuardianBook.instance.Check(7001) && UserGuardianBook.instance.Check(7002));

		// Enchant (100 gold) and beyond (150) melting guardians; grow by a guardian (100 exp) and a soul stone (200 exp).
		long g = Uids(7001)[0];
		Guardian guardian = user.GetUserGuardianSlot().FindByUid(g);
		Assert.Equal("ok", Do(r => f.Client.EnchantGuardianReq(g, Uids(800001)[0], r)));
		Assert.Equal("ok", Do(r => f.Client.EnchantGuardianBeyondReq(g, Uids(800001)[0], r)));
		Assert.Equal(2, guardian.EnchantedLevel);
		Assert.Equal(750, user.Gold);
		Assert.Equal(12, user.GetUserGuardianSlot().GetGuardianCount());
		Assert.Equal("ok", Do(r => f.Client.GrowGuardianReq(1, g, Uids(800001)[0], r)));
		Assert.Equal(2, guardian.Level);
		Assert.Equal("ok", Do(r => f.Client.GrowGuardianReq(2, g, Item(9503).ItemUid, r)));
		Assert.Equal(3, guardian.Level);
		Assert.Equal(4, Item(9503).Count);

		// Evolve 7001 into 7003 melting a 7002 (200 gold); fuse two grade 1 into a grade 2, then again; sell one (100 gold); sacrifice one
		// (50 gold, a soul piece).
		List<long> melted = new List<long>();
		melted.Add(Uids(7002)[0]);
		Assert.Equal("ok", Do(r => f.Client.EvolveGuardianReq(g, melted, r)));
		Assert.Equal(7003, guardian.RefId);
		Assert.Equal(550, user.Gold);
		Assert.Equal("ok", Do(r => f.Client.FuseGuardianReq(Uids(7001)[0], Uids(7001)[1], 1, r)));
		Assert.Equal(2, Uids(7003).Count);
		long fused = Uids(7003).Find(u => u != g);
		Assert.Equal("ok", Do(r => f.Client.FuseGuardianAgainReq(fused, 2, r)));
		Assert.Null(user.GetUserGuardianSlot().FindByUid(fused));
		Assert.Equal(2, Uids(7003).Count);
		Assert.Equal("ok", Do(r => f.Client.SellGuardianReq(Uids(7001)[0], r)));
		Assert.Equal(650, user.Gold);
		// A guardian not held: the client sends nothing.
		Assert.Equal("", Do(r => f.Client.SellGuardianReq(12345, r)));
		Assert.Equal(1, f.server.CountReceived("sell_guardian_req"));
		Assert.Equal("ok", Do(r => f.Client.SacrificeGuardianReq(Uids(7002)[0], r)));
		Assert.Equal(700, user.Gold);
		Assert.Equal(6, Item(9502).Count);
		int count = user.GetUserGuardianSlot().GetGuardianCount();

		// Two soul pieces make a soul stone, two guardian pieces a 7002.
		Assert.Equal("ok", Do(r => f.Client.MakeSoulStoneReq((int)Item(9502).ItemUid, r)));
		Assert.Equal(4, Item(9502).Count);
		Assert.Equal(5, Item(9503).Count);
		int uids_7002 = Uids(7002).Count;
		Assert.Equal("ok", Do(r => f.Client.MakeEvolvingMaterialGuardianReq((int)Item(9504).ItemUid, r)));
		Assert.Equal(3, Item(9504).Count);
		Assert.Equal(uids_7002 + 1, Uids(7002).Count);

		// A rune on the guardian.
		GameItem rune = Item(9701);
		Assert.Equal("ok", Do(r => f.Client.EquipRuneItemReq(g, rune.ItemUid, 1, r)));
		Assert.Same(rune, guardian.GetEquipedItem(1));
		Assert.Null(Item(9701));

		// The rune enchanted on the guardian melting the stones (20 gold); a second rune slot (ref_guardian_grade_info grade 2: 200 gold,
		// a guardian melted); the rune taken off with an option stone.
		long gold = user.Gold;
		Assert.Equal("ok", Do(r => f.Client.EnchantRuneItemReq(g, rune.ItemUid, Item(9301).ItemUid, 0, 0, r)));
		Assert.Equal(1, guardian.GetEquipedItem(1).EnchantedLevel);
		Assert.Null(Item(9301));
		Assert.Equal("ok", Do(r => f.Client.ExtendRuneSocketReq(g, Uids(7002)[0], r)));
		Assert.Equal(gold - 220, user.Gold);
		Assert.Equal("ok", Do(r => f.Client.UnequipRuneItemReq(g, 1, Item(80000).ItemUid, r)));
		Assert.Null(guardian.GetEquipedItem(1));
		Assert.Equal(rune.ItemUid, Item(9701).ItemUid);
		Assert.Equal(4, Item(80000).Count);
		Assert.Equal("ok", Do(r => f.Client.EquipRuneItemReq(g, rune.ItemUid, 1, r)));

		// The V1 forms: enchant melting a guardian (100 gold), grow melting a soul stone and a guardian (200 + 100 exp).
		long g2 = Uids(7001)[0];
		Guardian second = user.GetUserGuardianSlot().FindByUid(g2);
		gold = user.Gold;
		Assert.Equal("ok", Do(r => f.Client.EnchantGuardianV1Req(g2, new List<long> { Uids(800001)[0] }, r)));
		Assert.Equal(1, second.EnchantedLevel);
		Assert.Equal(gold - 100, user.Gold);
		Assert.Equal("ok", Do(r => f.Client.GrowGuardianV1Req(g2, new List<long> { Item(9503).ItemUid }, new List<long> { Uids(800001)[0] }, r)));
		Assert.Equal(3, second.Level);
		Assert.Equal(4, Item(9503).Count);

		// Exceed: max level 3 to 5 (ref_guardian_level_exceed 2:3:1: a soul piece, 100 gold, a guardian melted); a recipe (ref_guardian_recipe 1:
		// 100 gold) makes a 7003 of two guardians (a 7001 and a 7003).
		gold = user.Gold;
		Assert.Equal("ok", Do(r => f.Client.ExceedGuardianReq(g, Uids(7002)[0], r)));
		Assert.Equal(5, guardian.MaxLevel);
		Assert.Equal(3, Item(9502).Count);
		List<List<long>> materials = new List<List<long>>();
		materials.Add(new List<long> { Uids(7001)[1] });
		materials.Add(new List<long> { Uids(7003).Find(u => u != g) });
		count = user.GetUserGuardianSlot().GetGuardianCount();
		Assert.Equal("ok", Do(r => f.Client.CombineGuardianReq(1, materials, r)));
		Assert.Equal(count - 1, user.GetUserGuardianSlot().GetGuardianCount());
		Assert.Null(user.GetUserGuardianSlot().FindByUid(materials[1][0]));
		Assert.Equal(gold - 200, user.Gold);
		count = user.GetUserGuardianSlot().GetGuardianCount();

		// A second start loads the same guardians back.
		Assert.Equal("ok", Do(r => f.Client.LoadUserGuardianSlotReq(r)));
		Assert.Equal(count, user.GetUserGuardianSlot().GetGuardianCount());
		Assert.Equal(rune.ItemUid, user.GetUserGuardianSlot().FindByUid(g).GetEquipedItem(1).ItemUid);
	}

	// UI_Guardian_BoardV2.RefreshGuardian (ShowType.Menu) lists these inventory types; the board itself needs
	// MainControl's character model, which only an asset bundle makes.
	[Fact]
	public void GuardianBoardListsTheGuardianStoneNotTheSword()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		// The sword taken off into the inventory, next to the guardian stone, soul piece and soul stone.
		Assert.Equal("ok", Do(r => f.Client.UnequipItemReq(1, r)));
		PcInventory inv = pc.GetInventory();
		Assert.Equal(1, Item(1001).GetItemType());

		List<short> stones = new List<short> { StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_COMMON, StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_TK,
			StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_SP, StaticDataType.ItemType.JEWELRY_GRID_SUMMON, StaticDataType.ItemType.JEWELRY_GRID };
		List<GameItem> listed = new List<GameItem>(inv.GetItemListByType(stones));
		listed.AddRange(inv.GetItemListByType(StaticDataType.ItemType.ADVANCED_GUARDIAN_PIECE));
		listed.AddRange(inv.GetItemListByType(StaticDataType.ItemType.GROW_STONE));
		listed.AddRange(inv.GetItemListByType(StaticDataType.ItemType.GUARDIAN_PIECE));
		Assert.Equal(new List<long> { 9501, 9502, 9503, 9504 }, listed.ConvertAll(gi => (long)gi.RefId));
	}

	// The main scene's controller with the character model, which an asset bundle makes.
	void MainScene()
	{
		GameObject scene = new GameObject("MainUI_Simple");
		scene.SetActive(false);
		CharModel model = scene.AddComponent<CharModel>();
		model.char_data = pc;
		MainControl.instance = scene.AddComponent<MainControl>();
		typeof(MainControl).GetField("cur_char_model", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MainControl.instance, model);
	}

	class Label : TelteLor.UI.TextLabel
	{
		public string Text { get { return string.Concat(System.Array.ConvertAll(text_blocks, b => b.text)); } }
	}

	// Each guardian piece kind as the client loads it: the board lists it by its piece type, the piece description
	// finds its making row, and the forge sends its make request, which spends the pieces.
	[Fact]
	public void GuardianPiecesGoFromTheBoardToTheForge()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		Assert.Equal("ok", Do(r => f.Client.LoadUserGuardianSlotReq(r)));
		MainScene();
		// The guardian screen the forge reports to.
		GameObject box = new GameObject("UI_GuardianBoxV2");
		box.SetActive(false);
		Resources.Add("ui/UI_GuardianBoxV2", GameServerFixture.Blank(box.AddComponent<UI_GuardianBoxV2>()).gameObject);
		UI_ItemGrid_Desc_Guardian_Piece desc = new GameObject("desc").AddComponent<UI_ItemGrid_Desc_Guardian_Piece>();
		desc.txt_desc = desc.gameObject.AddComponent<Label>();
		GameServerFixture.Blank(desc);
		GameObject forge_panel = new GameObject("UI_GuardianForge");
		forge_panel.SetActive(false);
		UI_GuardianForge forge = GameServerFixture.Blank(forge_panel.AddComponent<UI_GuardianForge>(), 1);
		GameServerFixture.Blank(forge.buildable_slot.star);
		forge_panel.SetActive(true);
		forge.SendMessage("InitSingleton");
		int layer = TelteLor.InputModule.layer;
		forge.Show();

		foreach (KeyValuePair<short, string> kind in new Dictionary<short, string> {
			{ StaticDataType.ItemType.GUARDIAN_PIECE, "make_evolving_material_guardian_req" },
			{ StaticDataType.ItemType.ADVANCED_GUARDIAN_PIECE, "make_soul_stone_req" } })
		{
			GameItem piece = Assert.Single(pc.GetInventory().GetItemListByType(kind.Key));
			int count = piece.Count;
			UI_ItemSlot slot = new GameObject("slot").AddComponent<UI_ItemSlot>();
			slot.game_item = piece;
			desc.Setup(slot);
			Assert.Equal(string.Format(RefGameText.GetDesc(piece.RefId), 2), ((Label)desc.txt_desc).Text);

			forge.Setup(piece);
			forge.btn_build.ForceClick();
			Assert.True(GameServerFixture.RunUntil(() => f.server.CountReceived(kind.Value) == 1 && Item(piece.RefId).Count == count - 2));
		}
		TelteLor.InputModule.layer = layer;
	}
}
