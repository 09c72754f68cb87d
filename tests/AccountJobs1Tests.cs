using System.Collections.Generic;
using GarriNex.MainUI;
using GarriNex.Popup;
using GarriNex.SandBox;
using TelteLor.MiniJSON;
using TelteLor.UI;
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
		Assert.Equal("ok", Do(r => f.Client.BreakItemReq(UI_Popup.BACK_INVEN_STO, potion, r)));
		Assert.Null(user.GetStorage().FindItemByUid(potion));
		Assert.Equal("ok", Do(r => f.Client.BreakItemReq(UI_Popup.BACK_INVEN, Item(9101).ItemUid, r)));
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

	// Two stacks of the energy potion (5 and 3): using one from the first leaves 4 and 3, not the first stack merged into the second.
	[Fact]
	public void UsingAPotionFromOneOfTwoStacksKeepsBoth()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		GameServer.GameServerStandIn.Pc server_pc = f.Account.pcs[pc.PcUid];
		JsonDic first = (JsonDic)server_pc.items.Find(o => ((JsonDic)o).GetInt("ref_id") == 9002);
		JsonDic second = new JsonDic();
		second.CopyFrom(first);
		second["item_uid"] = 777001L;
		second["count"] = 3;
		server_pc.items.Add(second);
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		long first_uid = first.GetLong("item_uid");
		Assert.Equal(5, pc.GetInventory().FindItemByUid(first_uid).Count);

		Assert.Equal("ok", Do(r => f.Client.UsePotionReq(first_uid, r)));
		Assert.Equal(4, pc.GetInventory().FindItemByUid(first_uid).Count);
		Assert.Equal(3, pc.GetInventory().FindItemByUid(777001L).Count);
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

	// The socket screen's unlock button pressed before an item is set (Show empties the slot): nothing is sent, and input is given back.
	[Fact]
	public void SocketUnlockWithNoItemGivesInputBack()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		UI_SocketWork socket = GameServerFixture.Blank(new GameObject("UI_SocketWork").AddComponent<UI_SocketWork>());
		int layer = TelteLor.InputModule.layer;
		f.Run(socket.StartCoroutine(socket.OnBtnUnlockSocket()));
		Assert.Equal(layer, TelteLor.InputModule.layer);
		Assert.False(socket.IsProcessig);
		Assert.Equal(0, f.server.CountReceived("open_socket_slot_req"));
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
		// No current character: the request stops without an exception (the engine logs a coroutine's as "Exception") and sends nothing.
		List<string> logged = new List<string>();
		Engine.Logged += (kind, text) => logged.Add(kind);
		int pc_uid = user.CurrentPcUid;
		user.CurrentPcUid = 0;
		Assert.Equal("", Do(r => f.Client.EquipRuneItemReq(g, rune.ItemUid, 1, r)));
		user.CurrentPcUid = pc_uid;
		Assert.DoesNotContain("Exception", logged);
		Assert.Equal(0, f.server.CountReceived("equip_rune_item_req"));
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
		// The second (a Star) sold through the sell popup's confirm: the discard's type event goes to analytics too.
		UI_Popup_Buy popup = GameServerFixture.Blank(new GameObject("UI_Popup_Buy").AddComponent<UI_Popup_Buy>());
		popup.ref_btn_pos = new Vector3[2];
		popup.icon_texs = new Texture[3];
		foreach (TextLabel label in popup.GetComponentsInChildren<TextLabel>(true))
			label.font = new Font();
		// The shop and friend slots the other popups of it name are not part of this one.
		foreach (Component other in new Component[] { popup.parent_slot, popup.parent_package_slot, popup.refresh_slot })
			Object.DestroyImmediate(other.gameObject);
		popup.SendMessage("InitSingleton");
		UI_Popup_Buy.Spawn_SellGuardian(second);
		Assert.True(GameServerFixture.RunUntil(() => !popup.IsFadingIn()));
		popup.btn_buy.ForceClick();
		Assert.True(GameServerFixture.RunUntil(() => !popup.gameObject.activeSelf));
		Assert.Null(user.GetUserGuardianSlot().FindByUid(g2));
		Assert.Contains("Design|Guardian:Discarded:Type:Star", GA.events);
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
		GameServerFixture.MainScene(pc);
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

	// A grid row as the inventory's row prefab has it: four blank slots.
	static UI_ItemGrid_Row GridRow(Transform parent)
	{
		UI_ItemGrid_Row row = GameServerFixture.Part<UI_ItemGrid_Row>(parent, "row");
		row.items = new UI_ItemSlot[4];
		for (int i = 0; i < 4; i++)
			row.items[i] = GameServerFixture.Part<UI_ItemSlot>(row.transform, "slot" + i);
		return row;
	}

	// Guardian slots with their grade stars.
	static UI_Guardian_Item[] Slots(Transform parent, int count)
	{
		UI_Guardian_Item[] slots = new UI_Guardian_Item[count];
		for (int i = 0; i < count; ++i)
			slots[i] = GameServerFixture.Part<UI_Guardian_Item>(parent, "slot" + i, 1);
		return slots;
	}

	// The inventory's Open on a chest: with a common key it sends open_chest_req naming the key and the hp potion comes; keyless, an alert and no request.
	[Fact]
	public void ChestOpensFromTheInventoryWithAKey()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		GameServerFixture.MainScene(pc);
		new GameObject("camera").AddComponent<Camera>();
		// The inventory prefab: its grid rows and the chest panel with its three buttons.
		GameObject prefab = new GameObject("UI_Inventory");
		prefab.SetActive(false);
		UI_Inventory screen = prefab.AddComponent<UI_Inventory>();
		screen.tabs = new UI_Stage_Tab[0];
		screen.row_source = GridRow(prefab.transform);
		screen.row_source_addslot = GridRow(prefab.transform);
		screen.desc_chest = GameServerFixture.Part<UI_ItemGrid_Desc_Chest>(prefab.transform, "desc_chest");
		screen.desc_chest.op_btns = new UI_ItemGrid_Desc_Button[3];
		for (int i = 0; i < 3; i++)
			screen.desc_chest.op_btns[i] = GameServerFixture.Part<UI_ItemGrid_Desc_Button>(screen.desc_chest.transform, "btn" + i);
		Resources.Add("ui/UI_Inventory", GameServerFixture.Blank(screen).gameObject);
		// The item tab: the guardian and skill boards hidden, as Show's SetTab(0) leaves them.
		screen.guardian_board.gameObject.SetActive(false);
		screen.skill_board.gameObject.SetActive(false);
		// The open-chest screen and the common popup of the main scene.
		UI_OpenChest open_chest = GameServerFixture.Blank(new GameObject("UI_OpenChest").AddComponent<UI_OpenChest>(), 1);
		open_chest.descs = new UI_ItemGrid_Desc_Base[0];
		open_chest.SendMessage("InitSingleton");
		UI_Popup popup = GameServerFixture.CommonPopup();
		int layer = TelteLor.InputModule.layer;

		// The screen opened on the inventory, the chest's slot picked, its Open button pressed.
		UI_Inventory inventory = UI_Inventory.instance;
		inventory.gameObject.SetActive(true);
		inventory.Check_n_Refresh();
		long chest = Item(9201).ItemUid, key = Item(9202).ItemUid;
		inventory.OnSlotSelChanged(inventory.FindItem(chest));
		inventory.GetCurDescButton(UI_ItemGrid_Desc_Button.ButtonType.Open).ForceClick();
		Assert.True(GameServerFixture.RunUntil(() => open_chest.item_slot.game_item != null));
		JsonDic req = f.LastSent("open_chest_req");
		Assert.Equal(chest, req.GetLong("item_uid_chest"));
		Assert.Equal(key, req.GetLong("item_uid_key"));
		Assert.Equal(4, Item(9201).Count);
		Assert.Equal(4, Item(9202).Count);
		Assert.Equal(6, Item(9001).Count);
		Assert.Equal(9001, open_chest.item_slot.game_item.RefId);

		// The keys thrown away: Open again shows the alert and sends nothing.
		Assert.Equal("ok", Do(r => f.Client.BreakItemReq(UI_Popup.BACK_INVEN, key, r)));
		inventory.Check_n_Refresh();
		inventory.OnSlotSelChanged(inventory.FindItem(chest));
		inventory.GetCurDescButton(UI_ItemGrid_Desc_Button.ButtonType.Open).ForceClick();
		Assert.True(popup.gameObject.activeSelf);
		Assert.Equal("POPUP_ITEM_NOT_ENOUGH_KEY", popup.desc.text);
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		Assert.Equal(1, f.server.CountReceived("open_chest_req"));
		Assert.Equal(4, Item(9201).Count);
		TelteLor.InputModule.layer = layer;
	}

	// The guardian screen's growth: the growth board lists the soul stone, the stone picked from it goes in the growth screen's
	// material slot, and its grow button grows the guardian with it; a grow the server refuses leaves the screen taking taps, the stone in its slot.
	[Fact]
	public void SoulStoneFromTheGrowthBoardGrowsAGuardian()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		Assert.Equal("ok", Do(r => f.Client.LoadUserGuardianSlotReq(r)));
		Assert.Equal("ok", Do(r => f.Client.SummonGuardianSelectedReq(3, 1, 7001, r)));
		Guardian guardian = user.GetUserGuardianSlot().FindByUid(Uids(7001)[0]);
		GameServerFixture.MainScene(pc);
		int layer = TelteLor.InputModule.layer;
		new GameObject("camera").AddComponent<Camera>();
		// The main scene's town (its guardian stand; its own frames off) and HUD, which the guardian screen hides and shows.
		GameObject town = new GameObject("BgManager");
		town.SetActive(false);
		BgManager bg = GameServerFixture.Blank(town.AddComponent<BgManager>());
		bg.ref_guardian_tr = new Transform[5];
		for (int i = 0; i < 5; ++i)
			bg.ref_guardian_tr[i] = new GameObject("ref_guardian_tr" + i).transform;
		town.SetActive(true);
		bg.enabled = false;
		foreach (System.Type hud in new[] { typeof(UI_CashSummon), typeof(UI_MenuShortCut), typeof(UI_MoveToWorld), typeof(UI_MoveToChallenge),
			typeof(UI_MoveToEvent), typeof(UI_MoveToRaid), typeof(UI_MoveToCashEvent), typeof(UI_MovetoRecallEvent), typeof(UI_Notification),
			typeof(UI_EventNotifier), typeof(UI_Menu), typeof(UI_MoveToGoblin), typeof(UI_QuestList), typeof(UI_SpeechList), typeof(UI_HSPCGP_Button), typeof(UI_Tutorial) })
		{
			Component part = GameServerFixture.Blank(new GameObject(hud.Name).AddComponent(hud), 1);
			if (part is UI_SpeechList speech)
				speech.icons = System.Array.ConvertAll(new int[8], i => GameServerFixture.Part<UI_SpeechList_Icon>(speech.transform, "icon"));
			part.SendMessage("InitSingleton");
		}

		// The inventory screen, which a picked stone tells to rebuild.
		GameObject inventory = new GameObject("UI_Inventory");
		inventory.SetActive(false);
		GameServerFixture.Blank(inventory.AddComponent<UI_Inventory>());
		Resources.Add("ui/UI_Inventory", inventory);

		// The guardian screen: its board makes rows of slots from a row source; the guardian panel's growth button and the stone
		// panel's material button are the screen's.
		GameObject box_obj = new GameObject("UI_GuardianBoxV2");
		box_obj.SetActive(false);
		UI_GuardianBoxV2 box = box_obj.AddComponent<UI_GuardianBoxV2>();
		box.tab_list_sel = new[] { GameServerFixture.Part<UI_Stage_Tab>(box_obj.transform, "tab_guardian"), GameServerFixture.Part<UI_Stage_Tab>(box_obj.transform, "tab_rune") };
		box.tab_list_sel[1].tab_index = 1;
		foreach (UI_Stage_Tab tab in box.tab_list_sel)
			tab.board_texs = new Texture[2];
		box.guardian = new GameObject("guardian").AddComponent<UI_Guardian_BoardV2>();
		box.guardian.transform.parent = box_obj.transform;
		UI_Guardian_Desc_Guardian desc_guardian = GameServerFixture.Part<UI_Guardian_Desc_Guardian>(box.guardian.transform, "desc_guardian", 1);
		desc_guardian.skill_info.skill_slots = new[] { GameServerFixture.Part<UI_Equip_Guardian_Skill>(desc_guardian.transform, "skill", 1) };
		desc_guardian.skill_info.skill_poses = new Vector3[1];
		UI_Guardian_Desc_Etc desc_etc = GameServerFixture.Part<UI_Guardian_Desc_Etc>(box.guardian.transform, "desc_etc", 1);
		box.guardian.desc_guardian = desc_guardian;
		box.guardian.desc_etc = desc_etc;
		GameServerFixture.Blank(box.guardian, 1);
		GameServerFixture.Blank(box, 2);
		box.guardian.parent_obj = box_obj;
		box.guardian.row_source.slots = Slots(box.guardian.row_source.transform, 4);
		desc_guardian.btn_growth.btn = box.btn_guardian_growth;
		desc_etc.btn_select_material.btn = box.btn_select_ston_material;
		box.equip_manager.slots = Slots(box.equip_manager.transform, 4);
		box.equip_manager.unactivate_slots = new TelteLor.UI.MeshSprite[4];
		Resources.Add("ui/UI_GuardianBoxV2", box_obj);

		// The growth screen: its guardian info (its stat labels pulse with an animation) and three material slots.
		GameObject evolution_obj = new GameObject("UI_Guardian_Evolution");
		evolution_obj.SetActive(false);
		UI_GuardianEvolution evolution = GameServerFixture.Blank(evolution_obj.AddComponent<UI_GuardianEvolution>(), 1);
		GameServerFixture.Blank(evolution.info.slot, 1);
		evolution.mat_slots = Slots(evolution.root_mat, 3);
		foreach (TelteLor.UI.TextLabel pulsed in new[] { evolution.info.txt_force, evolution.info.txt_shield, evolution.info.txt_force_add,
			evolution.info.txt_shield_add, evolution.info.txt_cost_add })
			pulsed.gameObject.AddComponent<Animation>();
		evolution.mat_slot_poses = new Vector3[3];
		Resources.Add("ui/UI_Guardian_Evolution", evolution_obj);

		// The screen opens on the rune tab (Show's sel_item 0 is ItemTargetType.GuardianStone); the guardian tab pressed and the guardian
		// picked, the guardian panel's growth button opens the growth screen, whose board lists the soul stone.
		box = UI_GuardianBoxV2.instance;
		box.Show();
		box.tab_list_sel[0].ForceClick();
		box.PostSelectGuardian(guardian);
		Assert.Same(guardian, box.guardian.GetSelectedGuardianSlot().GetGuardian());
		box.btn_guardian_growth.ForceClick();
		Assert.Equal(UI_Guardian_BoardV2.ShowType.Growth, box.cur_show_type);
		UI_Guardian_Item listed = Assert.Single(box.guardian.GetGuardianStoneList(9503));
		GameItem stone = listed.GetGuardianStone();
		Assert.Same(Item(9503), stone);

		// The stone picked on the board goes in a material slot, which lights the grow button. (After the grow the screen's effect,
		// art from the etc bundle, is missing: it stops at UI_GuardianEvolution.cs:526.)
		box.PostSelect(listed);
		box.btn_select_ston_material.ForceClick();
		Assert.Same(stone, UI_GuardianEvolution.instance.mat_slots[0].GetGuardianStone());
		long exp = guardian.Exp;
		int level = guardian.Level;
		// Refused: the screen lowers the input layer it raised, and the stone still in its slot grows the guardian on the next press.
		int before = TelteLor.InputModule.layer;
		f.server.AnswerNext("grow_guardian_req", "not enough money");
		UI_GuardianEvolution.instance.btn_growth.ForceClick();
		Assert.True(GameServerFixture.RunUntil(() => f.server.CountReceived("grow_guardian_req") == 1 && TelteLor.InputModule.layer == before));
		Assert.Equal(exp, guardian.Exp);
		Assert.Equal(5, Item(9503).Count);
		Assert.Same(stone, UI_GuardianEvolution.instance.mat_slots[0].GetGuardianStone());
		UI_GuardianEvolution.instance.btn_growth.ForceClick();
		Assert.True(GameServerFixture.RunUntil(() => f.server.CountReceived("grow_guardian_req") == 2 && guardian.Exp > exp));
		JsonDic sent = f.LastSent("grow_guardian_req");
		Assert.Equal(guardian.GuardianUid, sent.GetLong("guardian_uid_to_grow"));
		Assert.Equal(stone.ItemUid, ((JsonDic)Assert.Single(sent.GetArray("array_item_uid_to_be_melted"))).GetLong("item_uid"));
		Assert.Empty(sent.GetArray("array_guardian_uid_to_be_melted"));
		Assert.Equal(exp + 200, guardian.Exp);
		Assert.Equal(level + 1, guardian.Level);
		Assert.Equal(4, Item(9503).Count);
		TelteLor.InputModule.layer = layer;
	}

	// The event panel slid in hides the menu and the speech list; when its last event ends while it is in, it hides and they come back.
	[Fact]
	public void EventPanelEmptiedWhileInShowsTheMenuAgain()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		foreach (System.Type hud in new[] { typeof(UI_Menu), typeof(UI_SpeechList), typeof(UI_QuestList), typeof(UI_MoveToRaid), typeof(UI_EventNotifier) })
		{
			GameObject go = new GameObject(hud.Name);
			Component part = go.AddComponent(hud);
			// The menu's and the event panel's fader sits on them, as in their prefabs.
			if (part is UI_Menu menu)
				menu.popup_pannel = go.AddComponent<PopupPanel>();
			if (part is UI_EventNotifier events)
				events.popup_pannel = go.AddComponent<PopupPanel>();
			GameServerFixture.Blank(part, 1);
			if (part is UI_SpeechList speech)
				speech.icons = System.Array.ConvertAll(new int[8], i => GameServerFixture.Part<UI_SpeechList_Icon>(speech.transform, "icon"));
			part.SendMessage("InitSingleton");
		}
		UI_Menu.instance.Show();
		UI_SpeechList.instance.Show();
		UI_EventNotifier notifier = UI_EventNotifier.instance;
		notifier.gameObject.SetActive(true);
		notifier.items = new ScrollBoardItem[] { GameServerFixture.Part<UI_EventNotifier_Item>(notifier.transform, "event") };
		notifier.btn_open.ForceClick();
		Assert.True(GameServerFixture.RunUntil(() => !UI_Menu.instance.gameObject.activeSelf && !UI_SpeechList.instance.gameObject.activeSelf));
		notifier.RemoveItem(notifier.items[0]);
		Assert.True(UI_Menu.instance.gameObject.activeSelf && UI_SpeechList.instance.gameObject.activeSelf);
	}

	// The removing-item popup takes a guardian's rune off for a 220 (from the rune menu's button) and the sword's gem out for a 221;
	// with none held it shows "0/1" and its confirm sends nothing.
	[Fact]
	public void RuneAndGemComeOffThroughTheRemovingItemPopup()
	{
		Assert.Equal("ok", Do(r => f.Client.LoadCharacterData(r, null)));
		Assert.Equal("ok", Do(r => f.Client.LoadUserGuardianSlotReq(r)));
		// A grade 2 guardian (one rune slot, ref_guardian_grade_info) fused of two 7001.
		Assert.Equal("ok", Do(r => f.Client.SummonGuardianSelectedReq(3, 1, 7001, r)));
		Assert.Equal("ok", Do(r => f.Client.SummonGuardianSelectedReq(3, 1, 7001, r)));
		Assert.Equal("ok", Do(r => f.Client.FuseGuardianReq(Uids(7001)[0], Uids(7001)[1], 1, r)));
		Guardian guardian = user.GetUserGuardianSlot().FindByUid(Uids(7003)[0]);
		GameItem rune = Item(9701), gem = Item(9401), rune_remover = Item(220), gem_remover = Item(221);
		long sword = pc.GetEquips().FindItemBySlotId(1).ItemUid;
		Assert.Equal("ok", Do(r => f.Client.EquipRuneItemReq(guardian.GuardianUid, rune.ItemUid, 1, r)));
		Assert.Equal("ok", Do(r => f.Client.OpenSocketSlotReq(true, sword, r)));
		Assert.Equal("ok", Do(r => f.Client.EquipSocketItemReq(true, sword, gem.ItemUid, r)));

		// The guardian screen showing the guardian's runes, its rune menu; the popup.
		GameServerFixture.MainScene(pc);
		GameObject box = new GameObject("UI_GuardianBoxV2");
		box.SetActive(false);
		UI_Guardian_Equip equip = GameServerFixture.Blank(GameServerFixture.Blank(box.AddComponent<UI_GuardianBoxV2>()).equip_manager);
		equip.slots = Slots(equip.transform, 4);
		equip.unactivate_slots = new MeshSprite[4];
		UI_Guardian_Equip_Menu_Enchant menu = GameServerFixture.Blank(equip.popup_menu_enchant, 1);
		menu.options = new UI_Guardian_Rune_option[5];
		for (int i = 0; i < 5; i++)
			menu.options[i] = GameServerFixture.Part<UI_Guardian_Rune_option>(menu.transform, "option" + i);
		Resources.Add("ui/UI_GuardianBoxV2", box);
		// The shop, whose being shown the menu's options read.
		GameObject shop = new GameObject("UI_Shop");
		shop.SetActive(false);
		Resources.Add("ui/UI_Shop", GameServerFixture.Blank(shop.AddComponent<UI_Shop>()).gameObject);
		equip = UI_GuardianBoxV2.instance.equip_manager;
		equip.Show(guardian);
		Assert.Same(guardian.GetEquipedItem(1), equip.slots[1].GetGuardianStone());
		UI_Popup_UnEquipItem popup = GameServerFixture.Blank(new GameObject("UI_Popup_UnEquipItem").AddComponent<UI_Popup_UnEquipItem>());
		GameServerFixture.Blank(popup.item_slot);
		foreach (TextLabel label in popup.GetComponentsInChildren<TextLabel>(true))
			label.font = new Font();
		popup.SendMessage("InitSingleton");
		int layer = TelteLor.InputModule.layer;

		// The rune from the menu's unequip button: "5/1"; confirm spends a 220, the rune goes back to the inventory and the rune slots are redrawn.
		// The rune menu, shown on the guardian screen.
		UI_GuardianBoxV2.instance.gameObject.SetActive(true);
		equip.popup_menu_enchant.Show();
		equip.popup_menu_enchant.Setup(guardian, 1);
		equip.popup_menu_enchant.btn_unequip_rune.ForceClick();
		Assert.Equal("5/1", popup.item_slot.stock_count.text);
		Assert.True(GameServerFixture.RunUntil(() => !popup.IsFadingIn()));
		popup.btn_confirm.ForceClick();
		Assert.True(GameServerFixture.RunUntil(() => !popup.gameObject.activeSelf));
		Assert.Equal(rune_remover.ItemUid, f.LastSent("unequip_rune_item_req").GetLong("item_uid"));
		Assert.Equal(4, rune_remover.Count);
		Assert.Null(guardian.GetEquipedItem(1));
		Assert.Equal(rune.ItemUid, Item(9701).ItemUid);
		Assert.Null(equip.slots[1].GetGuardianStone());
		Assert.Equal(layer, TelteLor.InputModule.layer);

		// The worn sword's gem, as the forge's socket button spawns it: confirm spends a 221 and the gem goes back to the inventory.
		UI_Popup_UnEquipItem.Spawn_UnEquipSocketGem(true, sword, (short)FieldDefine.PC_ELEMENT.EQUIP_ELEM_SOCKET_1);
		Assert.True(GameServerFixture.RunUntil(() => !popup.IsFadingIn()));
		popup.btn_confirm.ForceClick();
		Assert.True(GameServerFixture.RunUntil(() => !popup.gameObject.activeSelf));
		Assert.Equal(gem_remover.ItemUid, f.LastSent("unequip_socket_item_req").GetLong("remove_item_uid"));
		Assert.Equal(4, gem_remover.Count);
		Assert.Null(pc.GetEquips().FindItemByUid(sword).GetAttachmentItem(1));
		Assert.Equal(gem.ItemUid, Item(9401).ItemUid);

		// The removing items broken, the rune set again: the popup shows "0/1", confirm sends nothing and it stays open.
		Assert.Equal("ok", Do(r => f.Client.BreakItemReq(UI_Popup.BACK_INVEN, Item(220).ItemUid, r)));
		Assert.Equal("ok", Do(r => f.Client.EquipRuneItemReq(guardian.GuardianUid, rune.ItemUid, 1, r)));
		UI_Popup_UnEquipItem.Spawn_UnEquipGuardianRune(guardian.GuardianUid, 1);
		Assert.Equal("0/1", popup.item_slot.stock_count.text);
		Assert.True(GameServerFixture.RunUntil(() => !popup.IsFadingIn()));
		popup.btn_confirm.ForceClick();
		int frames = 0;
		GameServerFixture.RunUntil(() => ++frames > 30);
		Assert.True(popup.gameObject.activeSelf && !popup.IsFadingOut());
		Assert.Equal(1, f.server.CountReceived("unequip_rune_item_req"));
		Assert.Equal(rune.ItemUid, guardian.GetEquipedItem(1).ItemUid);
		popup.btn_close.ForceClick();
		Assert.True(GameServerFixture.RunUntil(() => !popup.gameObject.activeSelf));
		Assert.Equal(layer, TelteLor.InputModule.layer);
	}
}
