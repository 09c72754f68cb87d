using System;
using System.Collections.Generic;
using GarriNex;
using GarriNex.MainUI;
using GarriNex.Popup;
using GarriNex.SandBox;
using TelteLor.MiniJSON;
using UnityEngine;
using Xunit;

// Account jobs part 2 through GarriNexSandBox.instance, signed in against the game server's stand-in.
public partial class AccountJobs2Tests : IDisposable
{
	readonly GameServerFixture f = new GameServerFixture();
	GameUser user;
	PlayerCharacter pc;

	public AccountJobs2Tests()
	{
		Assert.Equal("ok", f.SignIn());
		JsonDic result = new JsonDic();
		Assert.True(f.Run(f.Client.CreatePcReq("Robin", 1, result)));
		Assert.True(f.Run(f.Client.LoadCharacterData(result, null)));
		user = f.Client.GetGameUserInfo();
		pc = user.GetCurCharacter();
		BlankUi<GarriNex.MainUI.UI_Achievement_Completed>();
	}

	// A screen of the main scene with blank parts, made a singleton as the scene makes it.
	static T BlankUi<T>(bool singleton = true) where T : UnityEngine.Component
	{
		T c = GameServerFixture.Blank(new UnityEngine.GameObject(typeof(T).Name).AddComponent<T>());
		if (singleton)
			c.SendMessage("InitSingleton", UnityEngine.SendMessageOptions.DontRequireReceiver);
		else
			c.gameObject.SetActive(false);
		return c;
	}

	public void Dispose()
	{
		GarriNex.MainUI.UI_Achievement_Completed.instance = null;
		GarriNex.MainUI.UI_MoneyInfo.instance = null;
		GarriNex.MainUI.MainControl.instance = null;
		// The patch list and the event list outlive the test (statics): the patch and events a case sets go.
		((HashSet<string>)typeof(VersionConfig).GetField("patch_list", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Remove("new_challenge_mode");
		EventManager.GetInstance().Clear();
		TelteLor.UI.AlphaFader.SceneChangeBackButtonLock = false;
		TelteLor.InputModule.enable_collision = true;
		f.Dispose();
	}

	JsonDic Send(Func<JsonDic, UnityEngine.Coroutine> req)
	{
		JsonDic result = new JsonDic();
		Assert.True(f.Run(req(result)));
		return result;
	}

	GameItem Item(int ref_id)
	{
		return pc.GetInventory().FindItemByRefId(ref_id);
	}

	[Fact]
	public void StageEntryAndFieldBattleBookkeeping()
	{
		RefMap.RefMap_Record map = RefMap.GetInstance()._table_data[1001];
		FieldBattleContext ctx = user.GetFieldBattleContext();
		int energy = pc.Energy;

		// Normal map: the start request, the context it sets, the hand-over to EnterToField.
		UnityEngine.Resources.Add("ui/UI_Stage_Normal", BlankUi<GarriNex.MainUI.UI_Stage_Normal>(false).gameObject);
		BlankUi<GarriNex.MainUI.UI_MoneyInfo>();
		Assert.True(f.Run(f.Client.TryToEnterMap(FieldBattleMode.Normal, map)));
		// The scene changer's art (its prefab) is missing, so it stops after taking the target.
		UnityEngine.Object[] changers = UnityEngine.Object.FindObjectsOfType(typeof(EnterToField));
		Assert.Equal("map_1001", ((EnterToField)changers[changers.Length - 1]).target_scene);
		Assert.Equal(1001, ctx.map_ref_id);
		Assert.Equal(FieldBattleMode.Normal, ctx.battle_mode);
		Assert.Equal(1001, ctx.start_battle_info.map_ref_id);
		Assert.Single(ctx.battle_context_list);
		Assert.Equal(1, f.server.CountReceived("start_field_battle_v2_step1_req"));

		// The field's step 2 spends energy and an entrance.
		StartBattleInfo sbi = ctx.start_battle_info;
		Assert.Equal("ok", Send(r => f.Client.StartFieldBattleV2Step2Req(sbi.map_ref_id, sbi.team_type, sbi.account_id, sbi.account_type, sbi.team_member_uid, r)).GetString("result"));
		Assert.Equal(energy - map.play_energy, pc.Energy);

		// Finished: gold, exp, clear info.
		long gold = user.Gold;
		Assert.Equal("ok", Send(r => f.Client.FieldBattleFinishedReq(3, r)).GetString("result"));
		Assert.Equal(gold + map.gain_gold_min, user.Gold);
		Assert.Equal(map.gain_gold_min, ctx.GainGold);
		Assert.Equal(map.gain_exp, pc.Exp);
		Assert.Equal(map.gain_exp, ctx.PcExpNew - ctx.PcExpOld);
		Assert.True(user.GetFieldBattleClearedInfo().IsCleared(1001));
		Assert.True(ctx.IsClearNewMap());

		// Event map: same normal flow, event mode; then abandoned clears the context.
		RefMap.RefMap_Record event_map = RefMap.GetInstance()._table_data[1201];
		Assert.True(f.Run(f.Client.TryToEnterMap(FieldBattleMode.Normal, event_map)));
		Assert.Equal(FieldBattleMode.Event, ctx.battle_mode);
		Assert.Equal(1201, ctx.map_ref_id);
		changers = UnityEngine.Object.FindObjectsOfType(typeof(EnterToField));
		Assert.Equal("map_1201", ((EnterToField)changers[changers.Length - 1]).target_scene);
		Assert.Equal("ok", Send(r => f.Client.FieldBattleAbandonedReq(r)).GetString("result"));
		Assert.Equal(0, ctx.map_ref_id);

		// Entrance constraints: load, recharge (cash), extend (item).
		Assert.Equal("ok", Send(r => f.Client.LoadUserStageConstraintsReq(r)).GetString("result"));
		UserStageConstraints.StageConstraints sc = user.GetUserStageConstraints().Get(2);
		Assert.Equal(9, sc.count);
		long cash = user.Cash;
		Assert.Equal("ok", Send(r => f.Client.RechargeUserStageEntranceCountReq(2, r)).GetString("result"));
		sc = user.GetUserStageConstraints().Get(2);
		Assert.Equal(10, sc.count);
		Assert.Equal(1, sc.recharged_count);
		Assert.Equal(cash - 10, user.Cash);
		GameItem ticket = Item(9601);
		int tickets = ticket.Count;
		Assert.Equal("ok", Send(r => f.Client.ExtendUserStageEntranceMaxCountReq(ticket.ItemUid, r)).GetString("result"));
		Assert.Equal(15, user.GetUserStageConstraints().Get(2).max_count);
		Assert.Equal(tickets - 1, ticket.Count);

		// Charge energy and rp: 21 minutes since the last charge give 2 points (charge_energy_wait_time 10); rp is full.
		JsonDic spc = f.Account.pcs[pc.PcUid].pc;
		spc["energy"] = 25;
		spc["last_energy_charged_time"] = DateTime.UtcNow.AddMinutes(-21).ToString("yyyy-MM-dd HH:mm:ss");
		Assert.Equal("ok", Send(r => f.Client.ChargeEnergyReq(r)).GetString("result"));
		Assert.Equal(27, pc.Energy);
		Assert.Equal("not yet", Send(r => f.Client.ChargeRpReq(r)).GetString("result"));

		// Mistake: no energy left.
		spc["energy"] = 0;
		Assert.Equal("not enough energy", Send(r => f.Client.StartFieldBattleV2Step1Req(1001, 0, "", "", 0, r)).GetString("result"));
		Assert.Equal(0, ctx.map_ref_id);

		// An event boss tile linked to its event (as the weekday board links it), open with 2 days 23 hours left: it counts the 3 days to closing.
		UI_Stage_Normal_Item_Dungeon_Boss tile = BlankUi<UI_Stage_Normal_Item_Dungeon_Boss>(false);
		EventTimetable open_3_days = new EventTimetable { start_time = DateTime.UtcNow.AddHours(-1), end_time = DateTime.UtcNow.AddDays(30), min_keep = 3 * 1440, min_interval = 7 * 1440 };
		tile.SetLnkedEventItem(new UI_Stage_Event_Item.EventInfoLnk { cur = new EventInfo(new RefEventScheduled.RefEventScheduled_Record { start_time = "2000-01-01", end_time = "2100-01-01" },
			new List<EventTimetable> { open_3_days }, new List<EventStageInfo>(), null, null, null, null) });
		Assert.Equal(string.Format(TelteLor.UI.MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_TO_CLOSE"), string.Format(TelteLor.UI.MultiLangTable.GetString("SHOP_TIME_SERVICE_DAY"), "3")), tile.txt_remain_time.text);
	}

	// The money bar shown where no MainControl is (MainControlForTest's scene shows it so): it has no character, and still
	// draws the user's gold and friendship points.
	[Fact]
	public void MoneyBarWithoutMainControlDrawsTheUsersMoney()
	{
		new GameObject("camera").AddComponent<Camera>();
		GameObject bar = new GameObject("UI_MoneyInfo");
		bar.SetActive(false);
		UI_MoneyInfo money = GameServerFixture.Blank(bar.AddComponent<UI_MoneyInfo>());
		user.FriendshipPoint = 1234;
		money.Show();
		Assert.True(GameServerFixture.RunUntil(() => money.friend_point.text == "1,234" && money.coin.GetCurValue() == user.Gold));
	}

	[Fact]
	public void PvpInfoRankingRevengeAndBattles()
	{
		f.server.AddAccount("rival", "Rival", 2);
		UserPvpInfo info = user.GetUserPvpInfo();
		Assert.Equal("ok", Send(r => f.Client.LoadUserPvpInfoReq(r)).GetString("result"));
		Assert.Equal(0, (int)info.score);

		// Change first attack: gold pays for it; a second time is refused.
		long gold = user.Gold;
		Assert.Equal("ok", Send(r => f.Client.ChangeFirstAttackReq(r)).GetString("result"));
		Assert.Equal(1, (byte)info.first_attack);
		Assert.Equal(gold - 100, user.Gold);
		Assert.Equal("already first attack", Send(r => f.Client.ChangeFirstAttackReq(r)).GetString("result"));

		// Ranking: both accounts.
		Assert.Equal("ok", Send(r => f.Client.GetPvpRankingReq(0, r)).GetString("result"));
		Assert.Equal(2, PvpRanking.GetInstance().TotalUserCount);
		Assert.NotNull(PvpRanking.GetInstance().GetPvPInfo("rival:1"));

		// A matched battle: the opponent is loaded and set on the battle context; rp is spent; input is given back.
		UnityEngine.Resources.Add("ui/UI_PvP", BlankUi<GarriNex.MainUI.UI_PvP>(false).gameObject);
		int rp = pc.Rp, layer = TelteLor.InputModule.layer;
		FieldBattleContext ctx = user.GetFieldBattleContext();
		Assert.True(f.Run(f.Client.TryToStartPvPBattle(string.Empty, string.Empty, new JsonDic())));
		Assert.Equal(layer, TelteLor.InputModule.layer);
		Assert.Equal(FieldBattleMode.PVP, ctx.battle_mode);
		Assert.Equal("Rival", ctx.pvp_opponent_pc_data.Name);
		Assert.Equal(rp - 1, pc.Rp);

		// Lost: the rival goes on the revenge list.
		Assert.Equal("ok", Send(r => f.Client.PvpBattleFinishedReq(false, r)).GetString("result"));
		Assert.Equal(1, (int)info.lose);
		Assert.Equal("ok", Send(r => f.Client.LoadUserPvpRevengeReq(r)).GetString("result"));
		Assert.Single(PvpRevenge.GetInstance().GetRevengeData());
		Assert.Equal("rival", (string)PvpRevenge.GetInstance().GetRevengeData()[0]._account_id);

		// Revenge won: win point plus the revenge point.
		Assert.True(f.Run(f.Client.TryToStartPvPBattle("rival", "1", new JsonDic())));
		Assert.True(ctx.pvp_opponent_revenge);
		Assert.Equal("ok", Send(r => f.Client.PvpBattleFinishedReq(true, r)).GetString("result"));
		Assert.Equal(15, (int)info.score);
		Assert.Equal(5, ctx.pvp_revenge_bonus);
		Assert.Equal(10, ctx.pvp_score_to_add_basic);

		// Mistake: no rp left to match.
		f.Account.pcs[pc.PcUid].pc["rp"] = 0;
		Assert.Equal("not enough rp", Send(r => f.Client.StartPvpBattleV2Step1Req(string.Empty, string.Empty, r)).GetString("result"));
	}

	// The server refuses the revenge list once: the list screen hides its loading indicator, and its next refresh asks for the list again.
	[Fact]
	public void RefusedRevengeListLoadsOnTheNextRefresh()
	{
		UI_Popup popup = GameServerFixture.CommonPopup();
		UI_PvP_Revenge revenge = GameServerFixture.Blank(new GameObject("UI_PvP_Revenge").AddComponent<UI_PvP_Revenge>(), 1);
		int layer = TelteLor.InputModule.layer;

		f.server.AnswerNext("load_user_pvp_revenge_req", "no pvp info");
		revenge.Setup();
		Assert.True(GameServerFixture.RunUntil(() => f.server.CountReceived("load_user_pvp_revenge_req") == 1 && popup.gameObject.activeSelf));
		Assert.False(revenge.loading.gameObject.activeSelf);

		revenge.SetRefresh();
		Assert.True(GameServerFixture.RunUntil(() => f.server.CountReceived("load_user_pvp_revenge_req") == 2));
		TelteLor.InputModule.layer = layer;
	}

	// The PvP screen shows the saved deck (skills 101, 102, 110 at positions 1 to 3, guardians at 4 and 5): the first two skills
	// in skill slots 0 and 1, the leader in slot 2 with no skill, the other guardian in slot 3.
	[Fact]
	public void PvpDeckSlotsShowTheSavedDeck()
	{
		Assert.Equal("ok", Send(r => f.Client.LoadUserGuardianSlotReq(r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.SummonGuardianReq(3, 1, r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.SummonGuardianReq(3, 1, r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.LoadPcSkillSelectedReq(r)).GetString("result"));
		long[] guardians = user.GetUserGuardianSlot().GetDisplayList().ConvertAll(g => g.GuardianUid).ToArray();
		pc.GetSkillSelected().SetSelectedId(4, guardians[0]);
		pc.GetSkillSelected().SetSelectedId(5, guardians[1]);

		GameServerFixture.MainScene(pc);
		UI_PvP pvp = BlankUi<UI_PvP>(false);
		pvp.pvp_deck_slots = new UI_Select_Skill_Item[5];
		for (int i = 0; i < 5; i++)
			pvp.pvp_deck_slots[i] = GameServerFixture.Part<UI_Select_Skill_Item>(pvp.transform, "slot" + i);
		typeof(UI_PvP).GetMethod("SetRegistedPvpSkill", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(pvp, null);

		Assert.Equal(101, pvp.pvp_deck_slots[0].GetSkillActive().GetSkillID());
		Assert.Equal(102, pvp.pvp_deck_slots[1].GetSkillActive().GetSkillID());
		Assert.Null(pvp.pvp_deck_slots[2].GetSkillActive());
		Assert.Equal(guardians[0], pvp.pvp_deck_slots[2].GetGuardian().GuardianUid);
		Assert.Equal(guardians[1], pvp.pvp_deck_slots[3].GetGuardian().GuardianUid);
		Assert.Null(pvp.pvp_deck_slots[4].GetGuardian());
	}

	[Fact]
	public void RaidAndChallengeModes()
	{
		// Raid: start opens the raid, finish deals damage, the cleared raid gives its reward item.
		Assert.Equal("ok", Send(r => f.Client.LoadRaidBattleInfoReq(r)).GetString("result"));
		UserRaidBattleInfo raid = user.GetRaidBattleInfo();
		Assert.Equal(0, (int)raid.map_ref_id);
		Assert.Equal("ok", Send(r => f.Client.StartRaidBattleV2Step1Req(FieldBattleMode.Raid, 0, "", "", 0, r)).GetString("result"));
		Assert.Equal(1301, (int)raid.map_ref_id);
		Assert.Equal(60, (int)raid.monster1_hp);
		Assert.Equal(FieldBattleMode.Raid, user.GetFieldBattleContext().battle_mode);
		int energy = pc.Energy;
		Assert.Equal("ok", Send(r => f.Client.StartRaidBattleV2Step2Req(FieldBattleMode.Raid, 0, "", "", 0, r)).GetString("result"));
		Assert.Equal(energy - 1, pc.Energy);
		Assert.Equal("ok", Send(r => f.Client.RaidBattleFinishedReq(40, 0, 0, 0, 0, 0, r)).GetString("result"));
		Assert.Equal(20, (int)raid.monster1_hp);
		Assert.Equal(0, (int)raid.cleared);

		// Claim the reward on a fail: the reward item (a sword, the raid map's drop_id) arrives, the raid closes.
		int swords = pc.GetInventory().GetItemTotalCount(1001);
		Assert.Equal("ok", Send(r => f.Client.ClaimRaidRewardOnFail(r)).GetString("result"));
		Assert.Equal(swords + 1, pc.GetInventory().GetItemTotalCount(1001));
		Assert.Equal(0, (int)raid.map_ref_id);
		Assert.Equal("no raid", Send(r => f.Client.ClaimRaidRewardOnFail(r)).GetString("result"));

		// A new raid beaten: cleared, its reward item dropped; a cleared raid can't be started again.
		Assert.Equal("ok", Send(r => f.Client.StartRaidBattleV2Step1Req(FieldBattleMode.Raid, 0, "", "", 0, r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.RaidBattleFinishedReq(60, 0, 0, 0, 0, 0, r)).GetString("result"));
		Assert.Equal(1, (int)raid.cleared);
		Assert.Equal(swords + 2, pc.GetInventory().GetItemTotalCount(1001));
		Assert.Equal("raid cleared", Send(r => f.Client.StartRaidBattleV2Step1Req(FieldBattleMode.Raid, 0, "", "", 0, r)).GetString("result"));

		// Challenge mode: info, two joins a day, reward list and reward.
		ChallengeModeInfo challenge = user.GetChallengeModeInfo();
		Assert.Equal("ok", Send(r => f.Client.LoadChallengeModeInfoReq(r)).GetString("result"));
		Assert.Equal(1, challenge.RefId);
		Assert.Equal(2, challenge.GetRemainJoinCount());
		Assert.Equal("ok", Send(r => f.Client.StartChallengeModeBattleV2Step1Req(r)).GetString("result"));
		Assert.Equal(FieldBattleMode.Challenge, user.GetFieldBattleContext().battle_mode);
		Assert.Equal("map_challenge_1", user.GetFieldBattleContext().ref_map_data.res_obj);
		Assert.Equal("ok", Send(r => f.Client.StartChallengeModeBattleV2Step2Req(r)).GetString("result"));
		Assert.Equal(1, challenge.JoinCount);
		Assert.Equal("ok", Send(r => f.Client.StartChallengeModeBattleReq(r)).GetString("result"));
		Assert.Equal(0, challenge.GetRemainJoinCount());
		Assert.Equal("no join count", Send(r => f.Client.StartChallengeModeBattleReq(r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.GetChallengeModeRewardList(r)).GetString("result"));
		Assert.Equal(2, ChallengeModeReward.GetInstance().reward_list.Count);
		long cash0 = user.Cash, gold0 = user.Gold;
		Assert.Equal("ok", Send(r => f.Client.GetChallengeModeRewardReq(r)).GetString("result"));
		Assert.Equal(cash0 + 30, user.Cash);
		Assert.Equal(gold0 + 500, user.Gold);
		Assert.Equal("no reward", Send(r => f.Client.GetChallengeModeRewardReq(r)).GetString("result"));

		// New challenge mode: info (its map, which the challenge entry reads, and the event turn the field reads), a battle, recharge.
		UserNewChallengeMode nc = user.GetNewChallengeModeInfo();
		Assert.Equal("ok", Send(r => f.Client.LoadNewChallengeModeInfoReq(r)).GetString("result"));
		Assert.Equal(1, nc.RefId);
		Assert.Equal("map_new_challenge_1", nc.RefMap.res_obj);
		Assert.Equal(10, nc.EventTurn);
		Assert.Equal(3, nc.RemainCount);
		Assert.Equal("ok", Send(r => f.Client.StartNewChallengeModeBattleStep1Req(1, r)).GetString("result"));
		Assert.Equal("map_new_challenge_1", user.GetFieldBattleContext().ref_map_data.res_obj);
		long gold = user.Gold;
		Assert.Equal("ok", Send(r => f.Client.NewChallengeModeBattleFinishedReq(120, r)).GetString("result"));
		Assert.Equal(gold + 120, user.Gold);
		long cash = user.Cash;
		Assert.Equal("ok", Send(r => f.Client.RechargeNewChallengeModeCountReq(r)).GetString("result"));
		Assert.Equal(3, nc.RemainCount);
		Assert.Equal(1, nc.RechargeCount);
		Assert.Equal(cash - 10, user.Cash);

		// The challenge screen with no challenge event open or coming: its boss info opens and counts down " - " each second.
		GameObject challenge_prefab = new GameObject("UI_Challenge");
		challenge_prefab.SetActive(false);
		GameServerFixture.Blank(challenge_prefab.AddComponent<UI_Challenge>(), 1).boss_info.size_boss_name = new Vector3[2];
		foreach (TelteLor.UI.TextLabel label in challenge_prefab.GetComponentsInChildren<TelteLor.UI.TextLabel>(true))
			label.font = new Font();
		UnityEngine.Resources.Add("ui/UI_Challenge", challenge_prefab);
		UI_Challenge.instance.Show();
		Assert.True(GameServerFixture.RunUntil(() => Time.time > 2));
		Assert.Equal(" - ", UI_Challenge.instance.boss_info.remain_time.text);

		// The new challenge screen (patch "new_challenge_mode") opened on boss 1's open event, closed and opened again before
		// the boss model loaded: its board keeps one model. The event closes before the info arrives, so the boss info never
		// ran Setup: it still opens on boss 1's score, and the screen goes on to load the reward list (both times).
		VersionConfig.LoadVersionConfig(new JsonDic { { "patch_list", new List<object> { "new_challenge_mode" } } });
		EventManager.GetInstance().RegisterEvent(new RefEventScheduled.RefEventScheduled_Record { event_ref_id = 1, event_type = 101, start_time = "2000-01-01", end_time = "2100-01-01" });
		List<EventTimetable> boss_times = EventManager.GetInstance().GetEventsByType(101)[0].timetable_list;
		boss_times.Add(new EventTimetable { start_time = DateTime.UtcNow.AddHours(-1), end_time = DateTime.UtcNow.AddDays(1), min_keep = 120, min_interval = 1440 });
		// The monster bundles are loaded, so the boss models load.
		for (int i = 0; i < TelteLor.Scene.AssetManager.asset_hash_count; i++)
			TelteLor.Scene.AssetManager.GetInstance().GetBundleDic(TelteLor.Scene.AssetType.monster)[i] = new AssetBundle();
		new GameObject("camera").AddComponent<Camera>();
		GameObject new_challenge_prefab = new GameObject("UI_NewChallenge");
		new_challenge_prefab.SetActive(false);
		GameServerFixture.Blank(new_challenge_prefab.AddComponent<UI_NewChallenge>(), 1);
		foreach (TelteLor.UI.TextLabel label in new_challenge_prefab.GetComponentsInChildren<TelteLor.UI.TextLabel>(true))
			label.font = new Font();
		UnityEngine.Resources.Add("ui/UI_NewChallenge", new_challenge_prefab);
		int layer = TelteLor.InputModule.layer, rewards = f.server.CountReceived("challenge_mode_reward_list_req");
		UI_NewChallenge.instance.Show();
		UI_NewChallenge.instance.Hide();
		UI_NewChallenge.instance.Show();
		boss_times.Clear();
		UI_NewChallenge_BossBoard board = Array.Find(UI_NewChallenge.instance.scroll_root.GetComponentsInChildren<UI_NewChallenge_BossBoard>(), b => b.GetBossData() != null);
		Assert.True(GameServerFixture.RunUntil(() => !board.ui_loading.gameObject.activeSelf && f.server.CountReceived("challenge_mode_reward_list_req") == rewards + 2));
		Assert.Equal(1, board.model_pos.childCount);
		TelteLor.InputModule.layer = layer;
	}

	[Fact]
	public void ChallengeRankingDeckInfoAndBattleRecord()
	{
		// The rival scores 300, the player joins with none: the first page ranks the rival, then the player.
		f.server.AddAccount("rival", "Rival", 2);
		f.server.SendAs("rival", "start_challenge_mode_battle_req");
		f.server.SendAs("rival", "challenge_mode_battle_finished_req", "battle_score", 300);
		Assert.Equal("ok", Send(r => f.Client.StartChallengeModeBattleReq(r)).GetString("result"));
		ChallengeRanking.instance = null;
		Assert.Equal("ok", Send(r => f.Client.LoadChallengeModeRankingReq(1, r)).GetString("result"));
		Assert.Equal(2, ChallengeRanking.GetInstance().total_count);
		Assert.Equal("Rival", ChallengeRanking.GetInstance().GetRankingData(1).PcName);
		Assert.Equal(300, ChallengeRanking.GetInstance().GetRankingData(1).AccumulatedScore);
		Assert.Equal("Robin", ChallengeRanking.GetInstance().GetRankingData(2).PcName);

		// The rival's deck: its character with its equipment; an unknown account has none.
		Assert.Equal("ok", Send(r => f.Client.LoadChallengeModeBattleInfoReq("rival", "1", r)).GetString("result"));
		PlayerCharacter rival = Friends.instance.GetPlayerCharacter("rival:1");
		Assert.Equal("Rival", rival.Name);
		Assert.Equal(2001, rival.GetEquips().FindItemBySlotId(1).RefId);
		Assert.Equal("no user", Send(r => f.Client.LoadChallengeModeBattleInfoReq("nobody", "1", r)).GetString("result"));

		// A wave's battle record reaches the server under its sequence.
		user.BattleRecorder.Sequence = 1;
		user.BattleRecorder.Record("1", "pc", "m1", 101, 50, 20, 12);
		Assert.True(f.Run(f.Client.SendChallengeModeBattleRecordReq()));
		JsonDic kept = f.server.State(f.Account, "challenge_record").GetDic("1");
		Assert.Equal(12, ((JsonDic)kept.GetArray("battle_records")[0]).GetInt("result_value"));
	}

	[Fact]
	public void SkillsLearnResetAndSelection()
	{
		// Three skill points from the account (as after level-ups), read back through enter_lobby.
		f.Account.pcs[pc.PcUid].pc["passive_skill_point"] = 3;
		Assert.Equal("ok", Send(r => f.Client.EnterLobbyReq(r)).GetString("result"));
		Assert.Equal(3, pc.PassiveSkillPoint);

		// Learn (V1): two levels of skill 101.
		Assert.Equal("ok", Send(r => f.Client.PcSkillActiveLearnV1Req(101, 2, r)).GetString("result"));
		Assert.Equal(3, pc.GetSkillActive().FindSkill(101).GetLevel());
		Assert.Equal(1, pc.PassiveSkillPoint);
		// Mistake: more levels than points.
		Assert.Equal("not enough skill point", Send(r => f.Client.PcSkillActiveLearnV1Req(102, 2, r)).GetString("result"));
		Assert.Equal(1, pc.GetSkillActive().FindSkill(102).GetLevel());

		// Reset with cash: the points come back.
		long cash = user.Cash;
		Assert.Equal("ok", Send(r => f.Client.PcSkillActiveResetReq(r)).GetString("result"));
		Assert.Equal(3, pc.PassiveSkillPoint);
		Assert.Equal(1, pc.GetSkillActive().FindSkill(101).GetLevel());
		Assert.Equal(cash - 20, user.Cash);

		// Save the selected skills and the leader guardian; a reload gives them back.
		List<long> deck = new List<long> { 0, 110, 101, 102, 777, 0, 0, 0 };
		Assert.Equal("ok", Send(r => f.Client.SavePcSkillSelectedReq(1, deck, r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.LoadPcSkillSelectedReq(r)).GetString("result"));
		Assert.Equal(new List<int> { 110, 101, 102 }, pc.GetSkillSelected().GetSkills());
		Assert.Equal(777, pc.GetSkillSelected().GetLeaderGuardianUid());
	}

	// The skill box's reset popup shows the held reset items (5 of item 223) against the one needed, and its use-item button spends one of them to give the points back.
	[Fact]
	public void ResetSkillPopupShowsTheItemCountAndUsesOne()
	{
		f.Account.pcs[pc.PcUid].pc["passive_skill_point"] = 3;
		Assert.Equal("ok", Send(r => f.Client.EnterLobbyReq(r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.PcSkillActiveLearnV1Req(101, 2, r)).GetString("result"));
		Assert.Equal(1, pc.PassiveSkillPoint);
		GameItem reset_item = Item(223);
		Assert.Equal(5, reset_item.Count);

		// Spawned as UI_SkillBox's reset button does, with the points the skills hold.
		UI_Popup_ResetSkill popup = BlankUi<UI_Popup_ResetSkill>();
		popup.icon_texs = new UnityEngine.Texture[] { new UnityEngine.Texture2D(1, 1), new UnityEngine.Texture2D(1, 1) };
		popup.frame_texs = new UnityEngine.Texture[] { new UnityEngine.Texture2D(1, 1), new UnityEngine.Texture2D(1, 1) };
		foreach (TelteLor.UI.TextLabel label in popup.GetComponentsInChildren<TelteLor.UI.TextLabel>(true))
			label.font = new UnityEngine.Font();
		int layer = TelteLor.InputModule.layer;
		UI_Popup_ResetSkill.Spawn_ResetSkillPoint(pc.GetSkillActive().GetUsedSkillPoint());
		Assert.Equal("2", popup.txt_restore_point.text);
		Assert.Equal("5/1", popup.txt_use_item.text);
		Assert.True(popup.btn_use_item.btn_enable);
		Assert.True(GameServerFixture.RunUntil(() => !popup.IsFadingIn()));

		// Use the item: its request carries 223's uid, the points come back, one item is spent, the popup closes.
		popup.btn_use_item.ForceClick();
		Assert.True(GameServerFixture.RunUntil(() => !popup.gameObject.activeSelf));
		Assert.Equal(1, f.server.CountReceived("use_resetting_skill_item_req"));
		Assert.Equal(reset_item.ItemUid, f.LastSent("use_resetting_skill_item_req").GetLong("item_uid"));
		Assert.Equal(3, pc.PassiveSkillPoint);
		Assert.Equal(1, pc.GetSkillActive().FindSkill(101).GetLevel());
		Assert.Equal(4, reset_item.Count);
		Assert.Equal(layer, TelteLor.InputModule.layer);
	}

	[Fact]
	public void FriendsInvitationsEnergyCoolDownAndDormantFriends()
	{
		f.server.AddAccount("amy", "Amy", 2);
		f.server.AddAccount("bob", "Bob", 3);
		FriendData friends = user.Friend;
		string me = f.Client.GetAccountId();

		// Recommendations: both other accounts.
		Assert.Equal("ok", Send(r => f.Client.GetIngameRecommendFriendListOnceReq(r)).GetString("result"));
		Assert.True(friends.RecommendFriendList.ContainsKey("amy", "1"));
		Assert.True(friends.RecommendFriendList.ContainsKey("bob", "1"));

		// Invite amy; amy and bob invite the player; accept amy's, reject bob's.
		Assert.Equal("ok", Send(r => f.Client.InviteIngameFriendReq("amy", "1", r)).GetString("result"));
		Assert.True(friends.InvitedFriendList.ContainsKey("amy", "1"));
		f.server.SendAs("amy", "invite_ingame_friend_req", "friend_account_id", me);
		f.server.SendAs("bob", "invite_ingame_friend_req", "friend_account_id", me);
		Assert.Equal("ok", Send(r => f.Client.LoadIngameFriendInvitationListOnceReq(r)).GetString("result"));
		Assert.Equal(2, friends.NewInvitationCount);
		Assert.Equal("ok", Send(r => f.Client.AcceptIngameFriendInvitationReq("amy", "1", r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.RejectIngameFriendInvitationReq("bob", "1", r)).GetString("result"));
		Assert.Empty(friends.InviterFriendList.data);
		Assert.Equal("no invitation", Send(r => f.Client.RejectIngameFriendInvitationReq("bob", "1", r)).GetString("result"));

		// The friend list: amy with her character.
		Assert.Equal("ok", Send(r => f.Client.LoadIngameFriendListOnceReq(r)).GetString("result"));
		Assert.Single(friends.IngameFriendList.data);
		PlayerCharacter amy = Friends.instance.GetPlayerCharacterByAccountId("amy");
		Assert.Equal("Amy", amy.Name);
		Assert.True(amy.CanSendEnergy);

		// Send energy once a day.
		int amy_energy = f.server.Accounts["amy"].pcs[amy.PcUid].pc.GetInt("energy");
		Assert.Equal("ok", Send(r => f.Client.SendEnergyToIngameFriend("amy", "1", r)).GetString("result"));
		Assert.False(amy.CanSendEnergy);
		Assert.Equal(amy_energy + 1, f.server.Accounts["amy"].pcs[amy.PcUid].pc.GetInt("energy"));
		Assert.Equal("already sent", Send(r => f.Client.SendEnergyToIngameFriend("amy", "1", r)).GetString("result"));

		// A battle with amy's help puts her on cool-down; a second is refused; the cash reset ends it.
		Assert.Equal("ok", Send(r => f.Client.StartFieldBattleV2Step1Req(1001, 1, "amy", "1", amy.UserUid, r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.StartFieldBattleV2Step2Req(1001, 1, "amy", "1", amy.UserUid, r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.LoadFriendInfoJoinBattleTimeReq(r)).GetString("result"));
		Assert.False(UserJoinBattleTime.instance.Find("1", "amy").IsCompleted());
		Assert.Equal("friend cool time", Send(r => f.Client.StartFieldBattleV2Step1Req(1001, 1, "amy", "1", amy.UserUid, r)).GetString("result"));
		long cash = user.Cash;
		Assert.Equal("ok", Send(r => f.Client.ResetFriendCoolTimeReq("amy", "1", r)).GetString("result"));
		Assert.Equal(cash - 10, user.Cash);
		Assert.True(UserJoinBattleTime.instance.Find("1", "amy").IsCompleted());

		// A friend battle against amy.
		UnityEngine.Resources.Add("ui/UI_FriendInfo", BlankUi<GarriNex.MainUI.UI_FriendInfo>(false).gameObject);
		int layer = TelteLor.InputModule.layer;
		Assert.True(f.Run(f.Client.TryToStartFriendBattle("amy", "1", new JsonDic())));
		Assert.Equal(layer, TelteLor.InputModule.layer);
		FieldBattleContext ctx = user.GetFieldBattleContext();
		Assert.True(ctx.friend_battle);
		Assert.Equal(FieldBattleMode.PVP, ctx.battle_mode);
		Assert.Same(amy, ctx.pvp_opponent_pc_data);

		// Delete the friend.
		Assert.Equal("ok", Send(r => f.Client.DeleteIngameFriendReq("amy", "1", r)).GetString("result"));
		Assert.Empty(friends.IngameFriendList.data);

		// Dormant friend: invited, comes back, the reward once.
		Assert.Equal("ok", Send(r => f.Client.InviteDormancyFriendReq("bob", "1", r)).GetString("result"));
		f.server.SendAs("bob", "accept_dormancy_friend_invitation_event_req");
		Assert.Equal("ok", Send(r => f.Client.LoadDormancyFriendInvitationListReq(r)).GetString("result"));
		Assert.Equal(UserDormancyFriendInvitationInfo.INVITE_COMPLETED, user.GetUserDormancyFriendInvitation().GetInvitationInfo("bob", "1").Status);
		cash = user.Cash;
		Assert.Equal("ok", Send(r => f.Client.GetDormancyFriendInvitationEventSendRewardReq("bob", "1", r)).GetString("result"));
		Assert.Equal(cash + 10, user.Cash);
		Assert.Equal("no reward", Send(r => f.Client.GetDormancyFriendInvitationEventSendRewardReq("bob", "1", r)).GetString("result"));
	}

	// Send energy to all with amy first and bob, who already got today's energy, last: amy gets hers, bob is skipped, and the
	// popup closes and gives the input layer back.
	[Fact]
	public void SendEnergyToAllClosesWhenTheLastFriendIsSkipped()
	{
		f.server.AddAccount("amy", "Amy", 2);
		f.server.AddAccount("bob", "Bob", 3);
		string me = f.Client.GetAccountId();
		f.server.SendAs("amy", "invite_ingame_friend_req", "friend_account_id", me);
		f.server.SendAs("bob", "invite_ingame_friend_req", "friend_account_id", me);
		Assert.Equal("ok", Send(r => f.Client.LoadIngameFriendInvitationListOnceReq(r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.AcceptIngameFriendInvitationReq("amy", "1", r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.AcceptIngameFriendInvitationReq("bob", "1", r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.LoadIngameFriendListOnceReq(r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.SendEnergyToIngameFriend("bob", "1", r)).GetString("result"));
		PlayerCharacter amy = Friends.instance.GetPlayerCharacterByAccountId("amy");
		PlayerCharacter bob = Friends.instance.GetPlayerCharacterByAccountId("bob");
		Assert.True(amy.CanSendEnergy);
		Assert.False(bob.CanSendEnergy);

		UI_Popup_SendEnergyAll popup = BlankUi<UI_Popup_SendEnergyAll>();
		foreach (TelteLor.UI.TextLabel label in popup.GetComponentsInChildren<TelteLor.UI.TextLabel>(true))
			label.font = new Font();
		UI_FriendInfo_Item amy_item = BlankUi<UI_FriendInfo_Item>(false);
		UI_FriendInfo_Item bob_item = BlankUi<UI_FriendInfo_Item>(false);
		amy_item.gameObject.SetActive(true);
		bob_item.gameObject.SetActive(true);
		amy_item.pc_data = amy;
		bob_item.pc_data = bob;
		int layer = TelteLor.InputModule.layer;
		popup.Show(new TelteLor.UI.ScrollBoardItem[] { amy_item, bob_item });

		Assert.True(GameServerFixture.RunUntil(() => TelteLor.InputModule.layer == layer));
		Assert.False(amy.CanSendEnergy);
		Assert.Equal(2, f.server.CountReceived("send_energy_to_ingame_friend_req"));
	}

	[Fact]
	public void FriendInvitationListFriendInfoSlotsAndInvitationEvent()
	{
		int amy_pc = f.server.AddAccount("amy", "Amy", 2).user.GetInt("current_pc_uid");
		f.server.AddAccount("bob", "Bob", 3);
		FriendData friends = user.Friend;

		// The invitations tab: bob's invitation.
		f.server.SendAs("bob", "invite_ingame_friend_req", "friend_account_id", f.Client.GetAccountId());
		Assert.Equal("ok", Send(r => f.Client.LoadIngameFriendInvitationListReq(r)).GetString("result"));
		Assert.Equal(1, friends.NewInvitationCount);
		Assert.True(friends.InviterFriendList.ContainsKey("bob", "1"));

		// The app opened from amy's invitation: sign-in's accept makes her a friend; refreshed once, she is on the list.
		AppControl.instance.kakao_execute_url_dic = new Dictionary<string, string> { { "kakao_action", "invite" }, { "kakao_sender_id", "amy" } };
		Assert.True(f.Run(f.Client.StartCoroutine(f.Client.Check_n_Send_AcceptFriendInvitationEventReq())));
		Assert.Equal("ok", Send(r => f.Client.LoadIngameFriendOnceReq("amy", "1", r)).GetString("result"));
		Assert.True(friends.IngameFriendList.ContainsKey("amy", "1"));
		Assert.Equal("Amy", Friends.instance.GetPlayerCharacter("amy:1").Name);

		// Her characters, and her leader guardian (slot 4 of her deck).
		long leader = ((JsonDic)f.server.SendAs("amy", "summon_guardian_req", "summon_type", 2).GetArray("_guardians")[0]).GetLong("guardian_uid");
		f.server.SendAs("amy", "save_pc_skill_selected_req", "pc_uid", amy_pc, "slot_set_id", 1, "skill_id4", leader);
		Assert.Equal("ok", Send(r => f.Client.LoadFriendInfoPlayerCharactersReq("amy", "1", r)).GetString("result"));
		Assert.True(Friends.instance.GetPlayerCharacter("amy:1").CanSendEnergy);
		Assert.Equal("ok", Send(r => f.Client.LoadFriendInfoGuardianLeaderReq("amy", "1", r)).GetString("result"));
		Assert.Equal(leader, Friends.instance.GetFriendLeaderGuardian("amy").GuardianUid);

		// Friend slots: 20, five more for 10 cash.
		long cash = user.Cash;
		Assert.Equal("ok", Send(r => f.Client.ExtendSlotOfUserIngameFriendReq(r)).GetString("result"));
		Assert.Equal(25, friends.MaxFriendCount);
		Assert.Equal(cash - 10, user.Cash);

		// Mistake: refreshing bob, who is no friend.
		Assert.Equal("not friend", Send(r => f.Client.LoadIngameFriendOnceReq("bob", "1", r)).GetString("result"));
		Assert.False(friends.IngameFriendList.ContainsKey("bob", "1"));
	}

	[Fact]
	public void QuestsAndAchievements()
	{
		// The client readies its first key quest itself (ref_quest_main 10, one sub quest).
		UserQuest quests = UserQuest.GetInstance();
		Assert.True(f.Run(f.Client.StartCoroutine(quests.RenewQuest_Key())));
		QuestMainData key = quests.GetQuestMainData(1);
		Assert.Equal(10, key._ref_quest_main.quest_ref_id);
		Assert.False(key.IsPerforming());

		// Mistake: completing a sub quest that was not started.
		Assert.Equal("not performing", Send(r => f.Client.UserQuestCompleteSubReq(10, 1, r)).GetString("result"));

		// Start, complete the sub quest, complete the main quest with its rewards.
		Assert.Equal("ok", Send(r => f.Client.UserQuestStartReq(10, r)).GetString("result"));
		Assert.True(key.IsPerforming());
		Assert.Equal("ok", Send(r => f.Client.UserQuestCompleteSubReq(10, 1, r)).GetString("result"));
		Assert.True(key.IsCompleted());
		long gold = user.Gold;
		int potions = pc.GetInventory().GetItemTotalCount(9001);
		Assert.Equal("ok", Send(r => f.Client.UserQuestCompleteMainReq(10, 0, r)).GetString("result"));
		Assert.Equal(gold + 100, user.Gold);
		Assert.Equal(30, pc.Exp);
		Assert.Equal(potions + 2, pc.GetInventory().GetItemTotalCount(9001));
		// The reward joins the potion stack on both sides: one stack, one uid, one count.
		List<object> held = f.Account.pcs[pc.PcUid].items.FindAll(o => ((JsonDic)o).GetInt("ref_id") == 9001);
		Assert.Equal(new[] { Item(9001).ItemUid + ":" + Item(9001).Count }, held.ConvertAll(o => ((JsonDic)o).GetLong("item_uid") + ":" + ((JsonDic)o).GetInt("count")).ToArray());
		Assert.True(key.IsClosed());

		// Achievements: a cleared stage counts toward 100; its reward then moves it to sequence 2.
		f.server.StageClearAchievement = 100;
		UserAchievement achievements = user.GetUserAchievement();
		Assert.Equal("0/1", achievements.GetAchievementCountingStr(100, 1));
		Assert.Equal("not completed", Send(r => f.Client.RewardUserAchievementReq(100, r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.StartFieldBattleV2Step1Req(1001, 0, "", "", 0, r)).GetString("result"));
		Assert.Equal("ok", Send(r => f.Client.FieldBattleFinishedReq(1, r)).GetString("result"));
		Assert.Equal("1/1", achievements.GetAchievementCountingStr(100, 1));
		gold = user.Gold;
		Assert.Equal("ok", Send(r => f.Client.RewardUserAchievementReq(100, r)).GetString("result"));
		Assert.Equal(gold + 200, user.Gold);
		Assert.True(achievements.IsRewarded(100, 1));
		Assert.Equal("1/3", achievements.GetAchievementCountingStr(100, 2));
	}

	[Fact]
	public void MailCouponDailyLoginAndAccount()
	{
		// Daily login: the first load of the day counts and mails the day's reward (300 gold).
		EventDailyLoginContext daily = user.GetEventDaliyLoginContext();
		Assert.Equal("ok", Send(r => f.Client.LoadEventDailyLoginReq(r)).GetString("result"));
		Assert.True(daily.rewarded);
		Assert.Single(daily.event_daily_login_list);
		Assert.Equal("ok", Send(r => f.Client.LoadEventDailyLoginV2Req(r)).GetString("result"));
		Assert.False(daily.rewarded);
		Assert.Equal(1, daily.login_count);
		Assert.Equal(1, daily.event_ref_id);

		// Postbox: load, confirm (gold arrives, the message goes); a second confirm is refused.
		UserPostbox postbox = user.GetUserPostbox();
		Assert.Equal("ok", Send(r => f.Client.LoadUserPostboxReq(true, r)).GetString("result"));
		Assert.Equal(1, postbox.GetUnreadCount());
		long uid = postbox.GetDisplayList()[0].message_uid;
		long gold = user.Gold;
		Assert.Equal("ok", Send(r => f.Client.ConfirmUserMessageReq(uid, r)).GetString("result"));
		Assert.Equal(gold + 300, user.Gold);
		Assert.Equal(0, postbox.GetUnreadCount());
		Assert.Equal("no message", Send(r => f.Client.ConfirmUserMessageReq(uid, r)).GetString("result"));

		// Coupon: its cash comes by mail (confirmed with V1); a used coupon is refused.
		f.server.Coupons.Add("WELCOME");
		Assert.Equal("ok", Send(r => f.Client.UseCouponReq(0, "WELCOME", r)).GetString("result"));
		Assert.Equal(1, postbox.GetUnreadCount());
		long cash = user.Cash;
		Assert.Equal("ok", Send(r => f.Client.ConfirmUserMessageV1Req(postbox.GetDisplayList()[0].message_uid, r)).GetString("result"));
		Assert.Equal(cash + 50, user.Cash);
		Assert.Equal("invalid coupon", Send(r => f.Client.UseCouponReq(0, "WELCOME", r)).GetString("result"));

		// Save the user config.
		Assert.Equal("ok", Send(r => f.Client.SaveUserConfigReq("{\"kakao\":0}", r)).GetString("result"));
		Assert.Equal("{\"kakao\":0}", user.Config);
		Assert.Equal("{\"kakao\":0}", f.Account.user.GetString("config"));

		// Rename with the item; a name already taken is refused.
		GameItem rename = Item(9603);
		int count = rename.Count;
		Assert.Equal("ok", Send(r => f.Client.RenamePcReq("Robyn", rename.ItemUid, r)).GetString("result"));
		Assert.Equal("Robyn", pc.Name);
		Assert.Equal(count - 1, rename.Count);
		Assert.Equal("duplicated name", Send(r => f.Client.RenamePcReq("Robyn", rename.ItemUid, r)).GetString("result"));

		// Review the app once.
		cash = user.Cash;
		Assert.Equal("ok", Send(r => f.Client.ReviewAppReq(r)).GetString("result"));
		Assert.True(user.UserAppReviewed);
		Assert.Equal(cash + 15, user.Cash);
		Assert.Equal("already reviewed", Send(r => f.Client.ReviewAppReq(r)).GetString("result"));

		// All user accounts of a type.
		f.server.AddAccount("amy", "Amy", 2);
		Assert.Equal("ok", Send(r => f.Client.LoadAllUserAccountReq("1", r)).GetString("result"));
		Assert.Single(user.other_user_account_list);
	}

	[Fact]
	public void TimeServiceItemAndSaveUser()
	{
		// A speed item (ref_time_service 3001: service type 30, ratio 2, one hour) used from the inventory.
		GameItem speed_item = Item(9604);
		int count = speed_item.Count;
		Assert.Equal("ok", Send(r => f.Client.UseTimeServiceItemReq(speed_item.ItemUid, r)).GetString("result"));
		Assert.Equal(count - 1, speed_item.Count);
		Assert.Equal(2.0, (double)user.GetUserTimeService().GetTimeService_Speed().ratio);

		// Mistake: a potion is no time-service item.
		GameItem potion = Item(9001);
		Assert.Equal("invalid item", Send(r => f.Client.UseTimeServiceItemReq(potion.ItemUid, r)).GetString("result"));
		Assert.Equal(5, potion.Count);

		// A second character became current; the first is chosen again with the tutorial step, and the user reloaded as the lobby does reads them back.
		Assert.True(f.Run(f.Client.CreatePcReq("Arrow", 2, new JsonDic())));
		int arrow_uid = user.CurrentPcUid;
		user.CurrentPcUid = pc.PcUid;
		user.TutorialStep = 3;
		Assert.Equal("ok", Send(r => f.Client.SaveUserReq(r)).GetString("result"));
		user.CurrentPcUid = arrow_uid;
		user.TutorialStep = 0;
		Assert.True(f.Run(f.Client.LoadUserReq(new JsonDic())));
		Assert.Equal(pc.PcUid, user.GetCurCharacter().PcUid);
		Assert.Equal(3, user.TutorialStep);
	}
}
