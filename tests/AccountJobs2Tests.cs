using System;
using System.Collections.Generic;
using GarriNex;
using GarriNex.SandBox;
using TelteLor.MiniJSON;
using Xunit;

// Account jobs part 2 through GarriNexSandBox.instance, signed in against the game server's stand-in.
public class AccountJobs2Tests : IDisposable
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
	}

	public void Dispose()
	{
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
		Assert.True(f.Run(f.Client.TryToEnterMap(FieldBattleMode.Normal, map)));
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

		// Charge energy and rp: 20 minutes since the last charge give 2 points.
		JsonDic spc = f.Account.pcs[pc.PcUid].pc;
		spc["last_energy_charged_time"] = DateTime.UtcNow.AddMinutes(-21).ToString("yyyy-MM-dd HH:mm:ss");
		Assert.Equal("ok", Send(r => f.Client.ChargeEnergyReq(r)).GetString("result"));
		Assert.Equal(energy - map.play_energy + 2 > 30 ? 30 : energy - map.play_energy + 2, pc.Energy);
		Assert.Equal("not yet", Send(r => f.Client.ChargeRpReq(r)).GetString("result"));

		// Mistake: no energy left.
		spc["energy"] = 0;
		Assert.Equal("not enough energy", Send(r => f.Client.StartFieldBattleV2Step1Req(1001, 0, "", "", 0, r)).GetString("result"));
		Assert.Equal(0, ctx.map_ref_id);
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

		// A matched battle: the opponent is loaded and set on the battle context; rp is spent.
		int rp = pc.Rp;
		FieldBattleContext ctx = user.GetFieldBattleContext();
		Assert.True(f.Run(f.Client.TryToStartPvPBattle(string.Empty, string.Empty, new JsonDic())));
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

		// Claim the reward on a fail: the reward item arrives, the raid closes.
		int potions = pc.GetInventory().GetItemTotalCount(9001);
		Assert.Equal("ok", Send(r => f.Client.ClaimRaidRewardOnFail(r)).GetString("result"));
		Assert.Equal(potions + 1, pc.GetInventory().GetItemTotalCount(9001));
		Assert.Equal(0, (int)raid.map_ref_id);
		Assert.Equal("no raid", Send(r => f.Client.ClaimRaidRewardOnFail(r)).GetString("result"));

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

		// New challenge mode: info, a battle, recharge.
		UserNewChallengeMode nc = user.GetNewChallengeModeInfo();
		Assert.Equal("ok", Send(r => f.Client.LoadNewChallengeModeInfoReq(r)).GetString("result"));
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
	}
}
