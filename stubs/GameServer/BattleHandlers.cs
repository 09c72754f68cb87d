// The game server's plain stand-in: PvP, raid, challenge mode and new challenge mode bookkeeping.
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		void AddBattleHandlers()
		{
			handlers["load_user_pvp_info_req"] = (a, r) => Reply("ok", "_user_pvp_info", Pvp(a));
			handlers["change_attack_first_req"] = ChangeAttackFirst;
			handlers["get_pvp_ranking_req"] = PvpRanking;
			handlers["load_user_pvp_revenge_req"] = (a, r) => Reply("ok", "_user_pvp_revenge", Values(State(a, "pvp_revenge")));
			handlers["start_pvp_battle_req"] = (a, r) => StartPvp(a, r, true);
			handlers["start_pvp_battle_v2_step1_req"] = (a, r) => StartPvp(a, r, true);
			handlers["start_pvp_battle_v2_step2_req"] = (a, r) => StartPvp(a, r, false);
			handlers["load_pvp_battle_info_req"] = (a, r) => BattleInfo("opponent_battle_info", Other(State(a, "pvp_battle").GetString("opponent_account_id")));
			handlers["load_pvp_battle_info_by_account_req"] = (a, r) => BattleInfo("opponent_battle_info", Other(r.GetString("opponent_account_id")));
			handlers["pvp_battle_finished_req"] = PvpFinished;
			handlers["pvp_battle_abandoned_req"] = (a, r) => PvpFinished(a, Row("battle_result", 0));

			handlers["load_raid_battle_info_req"] = (a, r) => Reply("ok", "_user_raid_battle_info", RaidList(a));
			handlers["start_raid_battle_req"] = (a, r) => StartRaid(a, r, true, true);
			handlers["start_raid_battle_v2_step1_req"] = (a, r) => StartRaid(a, r, true, false);
			handlers["start_raid_battle_v2_step2_req"] = (a, r) => StartRaid(a, r, false, true);
			handlers["raid_battle_finished_req"] = RaidFinished;
			handlers["claim_raid_reward_on_fail_req"] = ClaimRaidReward;

			handlers["load_challenge_mode_req"] = (a, r) => Reply("ok", "_user_challenge_mode_info", List(Challenge(a)));
			handlers["start_challenge_mode_battle_req"] = (a, r) => StartChallenge(a, true);
			handlers["start_challenge_mode_battle_v1_req"] = (a, r) => StartChallenge(a, true);
			handlers["start_challenge_mode_battle_v2_step1_req"] = (a, r) => StartChallenge(a, false);
			handlers["start_challenge_mode_battle_v2_step2_req"] = (a, r) => StartChallenge(a, true);
			handlers["challenge_mode_battle_finished_req"] = ChallengeFinished;
			handlers["challenge_mode_reward_list_req"] = (a, r) => Reply("ok", "reward_list", ChallengeRewards(a));
			handlers["get_challenge_mode_reward_req"] = GetChallengeReward;
			handlers["load_challenge_ranking_req"] = ChallengeRanking;
			handlers["load_challenge_mode_battle_info_req"] = (a, r) => BattleInfo("battle_info", Other(r.GetString("target_account_id")));
			handlers["challenge_mode_battle_record_req"] = ChallengeRecord;

			handlers["load_new_challenge_mode_req"] = (a, r) => Reply("ok", "_user_new_challenge_mode", NewChallenge(a), "_user_new_challenge_mode_score", Values(State(a, "new_challenge_score")));
			handlers["start_new_challenge_mode_battle_step1_req"] = StartNewChallenge;
			handlers["start_new_challenge_mode_battle_step2_req"] = (a, r) => Reply("ok");
			handlers["new_challenge_mode_battle_finished_req"] = NewChallengeFinished;
			handlers["recharge_new_challenge_mode_count_req"] = RechargeNewChallenge;
		}

		// Another account of the stand-in with a first character (an opponent or a friend for tests).
		public Account AddAccount(string account_id, string name, int class_type)
		{
			Account o = new Account();
			o.account_id = account_id;
			o.account_type = "1";
			LoadUser(o, null);
			CreatePc(o, Row("class", class_type, "char_name", name));
			lock (Accounts)
				Accounts[account_id] = o;
			return o;
		}

		// A request of another account, as its own client would send it (another player's move in a test).
		public JsonDic SendAs(string account_id, string message_id, params object[] kv)
		{
			JsonDic req = Row(kv);
			req["account_id"] = account_id;
			return Handle(message_id, req);
		}

		Account Other(string account_id)
		{
			Account o;
			lock (Accounts)
				Accounts.TryGetValue(account_id ?? "", out o);
			return o;
		}

		static Pc CurPc(Account a)
		{
			Pc p;
			a.pcs.TryGetValue(a.user.GetInt("current_pc_uid"), out p);
			return p;
		}

		static JsonDic BattleInfo(string key, Account o)
		{
			if (o == null || CurPc(o) == null)
				return Reply("no user");
			Pc p = CurPc(o);
			return Reply("ok", "seed", 1, key, Row("pc", p.pc, "equips", p.equipslot, "items", p.equip_items, "skill_selected", p.skill_selected,
				"skill_active", p.skill_active, "guardians", List()));
		}

		///////////////////////////////////////////////////////////////////////////////////
		// PvP

		JsonDic Pvp(Account a)
		{
			JsonDic pvp = State(a, "pvp");
			if (!pvp.ContainsKey("score"))
				pvp.CopyFrom(Row("score", 0, "win", 0, "lose", 0, "join_count", 0, "straight_victories", 0, "first_attack", 0, "rank", 0, "guardian_point", 0));
			return pvp;
		}

		// Every account with a character, by pvp score.
		List<Account> PvpRanked()
		{
			List<Account> list = new List<Account>();
			lock (Accounts)
				foreach (Account o in Accounts.Values)
					if (CurPc(o) != null)
						list.Add(o);
			list.Sort((x, y) => Pvp(y).GetInt("score").CompareTo(Pvp(x).GetInt("score")));
			for (int i = 0; i < list.Count; i++)
				Pvp(list[i])["rank"] = i + 1;
			return list;
		}

		JsonDic ChangeAttackFirst(Account a, JsonDic req)
		{
			if (Pvp(a).GetInt("first_attack") == 1)
				return Reply("already first attack");
			if (!Pay(a, 2, ConfigInt("pvp_gold_to_change_attack_first")))
				return Reply("not enough gold");
			Pvp(a)["first_attack"] = 1;
			return Reply("ok", "_user_game", a.user);
		}

		JsonDic PvpRanking(Account a, JsonDic req)
		{
			List<object> rows = new List<object>();
			List<Account> ranked = PvpRanked();
			int page = req.GetInt("rank_page");
			for (int i = page * 10; i < ranked.Count && i < page * 10 + 10; i++)
				rows.Add(Row("_pc", CurPc(ranked[i]).pc, "_user_pvp_info", Pvp(ranked[i])));
			return Reply("ok", "rank_info", Row("list", rows), "total_user_count", ranked.Count);
		}

		// Step 1 picks the opponent (the revenge target, else the account ranked next to the player) and spends rp.
		JsonDic StartPvp(Account a, JsonDic req, bool step1)
		{
			Pc p = CurPc(a);
			JsonDic battle = State(a, "pvp_battle");
			string revenge = req.GetString("revenge_account_id");
			if (!step1)
				return Reply("ok", "_pc", p.pc, "_user_achievement", List());
			Account o = string.IsNullOrEmpty(revenge) ? null : Other(revenge);
			if (o == null)
				foreach (Account c in PvpRanked())
					if (c != a && o == null)
						o = c;
			if (o == null)
				return Reply("no opponent");
			int rp = ConfigInt(string.IsNullOrEmpty(revenge) ? "pvp_rp_to_match" : "pvp_rp_to_revenge");
			if (p.pc.GetInt("rp") < rp)
				return Reply("not enough rp");
			p.pc["rp"] = p.pc.GetInt("rp") - rp;
			battle.CopyFrom(Row("opponent_account_id", o.account_id, "opponent_account_type", o.account_type, "is_revenge", !string.IsNullOrEmpty(revenge)));
			return Reply("ok", "_pc", p.pc, "opponent_account_id", o.account_id, "opponent_account_type", o.account_type, "battle_id", NewUid(),
				"opponent_score", Pvp(o).GetInt("score"), "is_revenge", !string.IsNullOrEmpty(revenge), "opponent_straight_victories", Pvp(o).GetInt("straight_victories"),
				"_user_achievement", List());
		}

		// A win adds pvp_win_point (and the revenge point); a loss puts the opponent on the revenge list.
		JsonDic PvpFinished(Account a, JsonDic req)
		{
			JsonDic battle = State(a, "pvp_battle");
			if (!battle.ContainsKey("opponent_account_id"))
				return Reply("no battle");
			JsonDic pvp = Pvp(a);
			bool won = req.GetInt("battle_result") == 1;
			int revenge = won && battle.GetBool("is_revenge") ? ConfigInt("pvp_revenge_additional_point") : 0;
			int add = won ? ConfigInt("pvp_win_point") + revenge : 0;
			pvp["join_count"] = pvp.GetInt("join_count") + 1;
			pvp[won ? "win" : "lose"] = pvp.GetInt(won ? "win" : "lose") + 1;
			pvp["straight_victories"] = won ? pvp.GetInt("straight_victories") + 1 : 0;
			pvp["score"] = pvp.GetInt("score") + add;
			Account o = Other(battle.GetString("opponent_account_id"));
			JsonDic revenges = State(a, "pvp_revenge");
			if (won && battle.GetBool("is_revenge"))
				revenges.Remove(o.account_id);
			else if (!won)
			{
				if (!revenges.ContainsKey(o.account_id))
					revenges[o.account_id] = Row("lose_count", 0, "_pc", CurPc(o).pc, "_user_pvp_info", Pvp(o));
				revenges.GetDic(o.account_id)["lose_count"] = revenges.GetDic(o.account_id).GetInt("lose_count") + 1;
			}
			battle.Clear();
			return Reply("ok", "won", won, "score_to_add", add, "revenge_additional_point", revenge, "straight_victories_additional_point", 0,
				"friendship_point", 0, "_user_pvp_info", pvp, "_user_game", a.user, "_user_achievement", List());
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Raid: the first raid map of ref_map (map_type 0), its monster's hp from ref_monster; the map's drop_id is the reward item.

		List<object> RaidList(Account a)
		{
			JsonDic raid = State(a, "raid");
			return raid.ContainsKey("map_ref_id") ? List(raid) : List();
		}

		JsonDic StartRaid(Account a, JsonDic req, bool step1, bool step2)
		{
			Pc p = a.pcs[req.GetInt("pc_uid")];
			JsonDic raid = State(a, "raid");
			if (!raid.ContainsKey("map_ref_id"))
			{
				JsonDic map = null;
				foreach (JsonDic m in Table("ref_map"))
					if (m.GetInt("map_type") == 0 && map == null)
						map = m;
				if (map == null)
					return Reply("no raid");
				JsonDic monster = RefRow("ref_monster", map.GetInt("monster_ref_id"));
				raid.CopyFrom(Row("user_uid", a.user.GetInt("user_uid"), "map_ref_id", map.GetInt("ref_id"), "monster_level", monster.GetInt("level"),
					"start_time", Now(), "finish_time", DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"), "cleared", 0, "reward_item_ref_id", map.GetInt("drop_id"),
					"SUpNV1FGVhR8VkBFe0xH", monster.GetInt("ref_id"), "SUpNV1FGVhR8TFU=", monster.GetInt("encoded_stat"), "SUpNV1FGVhR8V01KQUlH", monster.GetInt("shield")));
			}
			JsonDic raid_map = RefRow("ref_map", raid.GetInt("map_ref_id"));
			if (raid.GetInt("cleared") == 1)
				return Reply("raid cleared");
			if (p.pc.GetInt("energy") < raid_map.GetInt("play_energy"))
				return Reply("not enough energy");
			JsonDic reply = Reply("ok");
			if (step1)
				reply["_user_raid_battle_info"] = List(raid);
			if (step2)
			{
				p.pc["energy"] = p.pc.GetInt("energy") - raid_map.GetInt("play_energy");
				Step2Info(reply, a, p, req);
			}
			return reply;
		}

		// The dealt damage comes off the monster's hp; at 0 the raid is cleared and its reward item given.
		JsonDic RaidFinished(Account a, JsonDic req)
		{
			JsonDic raid = State(a, "raid");
			if (!raid.ContainsKey("map_ref_id"))
				return Reply("no raid");
			raid["SUpNV1FGVhR8TFU="] = Math.Max(0, raid.GetInt("SUpNV1FGVhR8TFU=") - req.GetInt("dealt_hp_damage1"));
			raid["SUpNV1FGVhR8V01KQUlH"] = Math.Max(0, raid.GetInt("SUpNV1FGVhR8V01KQUlH") - req.GetInt("dealt_shield_damage1"));
			List<object> dropped = List();
			if (raid.GetInt("SUpNV1FGVhR8TFU=") == 0)
			{
				raid["cleared"] = 1;
				dropped.Add(Give(a.pcs[req.GetInt("pc_uid")], raid.GetInt("reward_item_ref_id"), 1));
			}
			return Reply("ok", "_user_raid_battle_info", List(raid), "dropped_item_list", dropped, "item_count", List(), "_user_achievement", List());
		}

		// A raid not cleared: its reward item all the same, and the raid closes.
		JsonDic ClaimRaidReward(Account a, JsonDic req)
		{
			JsonDic raid = State(a, "raid");
			if (!raid.ContainsKey("map_ref_id") || raid.GetInt("cleared") == 1)
				return Reply("no raid");
			JsonDic gi = Give(a.pcs[req.GetInt("pc_uid")], raid.GetInt("reward_item_ref_id"), 1);
			raid.Clear();
			return Reply("ok", "_user_raid_battle_info", List(), "dropped_item_list", List(gi));
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Challenge mode: the first row of ref_challenge_mode_v1, playable_count_a_day joins.

		JsonDic Challenge(Account a)
		{
			JsonDic c = State(a, "challenge");
			if (!c.ContainsKey("challenge_mode_ref_id"))
				c.CopyFrom(Row("challenge_mode_ref_id", Table("ref_challenge_mode_v1")[0].GetInt("ref_id"), "user_uid", a.user.GetInt("user_uid"),
					"account_id", a.account_id, "account_type", a.account_type, "join_count", 0, "total_join_count", 0, "accumulated_score", 0L, "last_join_time", "", "rank", 0));
			Pc p = CurPc(a);
			if (p != null)
			{
				c["pc_uid"] = p.pc.GetInt("pc_uid");
				c["class_type"] = p.pc.GetInt("class_type");
				c["name"] = p.pc.GetString("name");
			}
			return c;
		}

		JsonDic StartChallenge(Account a, bool count)
		{
			JsonDic c = Challenge(a);
			if (c.GetInt("join_count") >= RefRow("ref_challenge_mode_v1", c.GetInt("challenge_mode_ref_id")).GetInt("playable_count_a_day"))
				return Reply("no join count");
			if (count)
			{
				c["join_count"] = c.GetInt("join_count") + 1;
				c["total_join_count"] = c.GetInt("total_join_count") + 1;
				c["last_join_time"] = Now();
			}
			return Reply("ok", "seed", 1, "challenge_info", c, "join_count", c.GetInt("join_count"), "last_join_time", c.GetString("last_join_time"));
		}

		JsonDic ChallengeFinished(Account a, JsonDic req)
		{
			JsonDic c = Challenge(a);
			c["accumulated_score"] = c.GetLong("accumulated_score") + req.GetInt("battle_score");
			return Reply("ok", "challenge_finished_info", Row("accumulated_score", c.GetLong("accumulated_score"), "battle_score", req.GetInt("battle_score")),
				"accumulated_score", c.GetLong("accumulated_score"));
		}

		// The ref_challenge_reward rows whose rank range holds the account's rank (by accumulated score, once joined), until claimed.
		List<object> ChallengeRewards(Account a)
		{
			List<object> list = List();
			JsonDic c = Challenge(a);
			int rank = c.GetInt("total_join_count") == 0 ? 0 : 1;
			lock (content)
				foreach (JsonDic all in content.Values)
					if (all.GetDic("challenge") != null && all.GetDic("challenge").GetLong("accumulated_score") > c.GetLong("accumulated_score") && rank > 0)
						rank++;
			c["rank"] = rank;
			if (rank == 0 || State(a, "challenge_reward").GetBool("claimed"))
				return list;
			foreach (JsonDic row in Table("ref_challenge_reward"))
				if (row.GetInt("rank_min") <= rank && rank <= row.GetInt("rank_max"))
					list.Add(row);
			return list;
		}

		// Every account that joined, by accumulated score; rank_page 1 is the first 20.
		JsonDic ChallengeRanking(Account a, JsonDic req)
		{
			List<JsonDic> ranked = new List<JsonDic>();
			lock (content)
				foreach (JsonDic all in content.Values)
					if (all.GetDic("challenge") != null && all.GetDic("challenge").GetInt("total_join_count") > 0)
						ranked.Add(all.GetDic("challenge"));
			ranked.Sort((x, y) => y.GetLong("accumulated_score").CompareTo(x.GetLong("accumulated_score")));
			List<object> rows = List();
			int page = req.GetInt("rank_page");
			for (int i = 0; i < ranked.Count; i++)
			{
				ranked[i]["rank"] = i + 1;
				if (i >= (page - 1) * 20 && i < page * 20)
					rows.Add(ranked[i]);
			}
			return Reply("ok", "rank_data", rows, "total_count", ranked.Count);
		}

		// The records of the battle's waves are kept by their sequence.
		JsonDic ChallengeRecord(Account a, JsonDic req)
		{
			JsonDic record = req.GetDic("battle_record");
			State(a, "challenge_record")[record.GetString("sequence")] = record;
			return Reply("ok");
		}

		// reward_type 1 is ruby (cash), else gold.
		JsonDic GetChallengeReward(Account a, JsonDic req)
		{
			List<object> rewards = ChallengeRewards(a);
			if (rewards.Count == 0)
				return Reply("no reward");
			long ruby = 0, gold = 0;
			foreach (JsonDic row in rewards)
			{
				if (row.GetInt("reward_type") == 1)
					ruby += row.GetInt("reward_value");
				else
					gold += row.GetInt("reward_value");
			}
			a.user["cash"] = a.user.GetLong("cash") + ruby;
			a.user["gold"] = a.user.GetLong("gold") + gold;
			State(a, "challenge_reward")["claimed"] = true;
			return Reply("ok", "reward_ruby", ruby, "reward_gold", gold);
		}

		///////////////////////////////////////////////////////////////////////////////////
		// New challenge mode: new_challenge_mode_initial_count tries, recharged at ref_new_challenge_mode_recharge_cost.

		JsonDic NewChallenge(Account a)
		{
			JsonDic c = State(a, "new_challenge");
			if (!c.ContainsKey("challenge_mode_ref_id"))
				c.CopyFrom(Row("challenge_mode_ref_id", Table("ref_new_challenge_mode")[0].GetInt("ref_id"), "prev_score", 0,
					"count", ConfigInt("new_challenge_mode_initial_count"), "recharge_count", 0));
			return c;
		}

		JsonDic StartNewChallenge(Account a, JsonDic req)
		{
			JsonDic c = NewChallenge(a);
			if (RefRow("ref_new_challenge_mode", req.GetInt("challenge_mode_ref_id")) == null)
				return Reply("invalid challenge mode");
			if (c.GetInt("count") <= 0)
				return Reply("no try count");
			c["count"] = c.GetInt("count") - 1;
			c["challenge_mode_ref_id"] = req.GetInt("challenge_mode_ref_id");
			return Reply("ok", "seed", 1, "challenge_info", Row("challenge_mode_ref_id", c.GetInt("challenge_mode_ref_id"), "count", c.GetInt("count")));
		}

		// The score is the battle's; a new best is kept per challenge mode. Gold: the score itself.
		JsonDic NewChallengeFinished(Account a, JsonDic req)
		{
			JsonDic c = NewChallenge(a);
			JsonDic scores = State(a, "new_challenge_score");
			string key = c.GetString("challenge_mode_ref_id");
			if (!scores.ContainsKey(key))
				scores[key] = Row("challenge_mode_ref_id", c.GetInt("challenge_mode_ref_id"), "score", 0);
			int prev = c.GetInt("prev_score"), score = req.GetInt("battle_score"), best = scores.GetDic(key).GetInt("score");
			bool updated = score > best;
			if (updated)
				scores.GetDic(key)["score"] = best = score;
			c["prev_score"] = score;
			a.user["gold"] = a.user.GetLong("gold") + score;
			return Reply("ok", "prev_score", prev, "score", score, "best_score", best, "gold", score, "grade_updated", false, "new_best", updated,
				"reward_items_to_score", List(), "reward_item_count_to_score", List());
		}

		JsonDic RechargeNewChallenge(Account a, JsonDic req)
		{
			JsonDic c = NewChallenge(a);
			List<JsonDic> costs = Table("ref_new_challenge_mode_recharge_cost");
			JsonDic cost = RefRow("ref_new_challenge_mode_recharge_cost", Math.Min(c.GetInt("recharge_count") + 1, costs[costs.Count - 1].GetInt("recharge_count")));
			if (!Pay(a, cost.GetInt("cost_type"), cost.GetLong("cost")))
				return Reply("not enough cash");
			c["count"] = ConfigInt("new_challenge_mode_initial_count");
			c["recharge_count"] = c.GetInt("recharge_count") + 1;
			return Reply("ok", "_user_new_challenge_mode", c, "_user_game", a.user);
		}
	}
}
