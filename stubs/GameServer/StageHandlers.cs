// The game server's plain stand-in: stage entry, field battle bookkeeping, entrance constraints, energy and rp charging.
using System;
using System.Collections.Generic;
using System.Globalization;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		void AddStageHandlers()
		{
			handlers["start_field_battle_req"] = (a, r) => StartFieldBattle(a, r, true, true);
			handlers["start_field_battle_v2_step1_req"] = (a, r) => StartFieldBattle(a, r, true, false);
			handlers["start_field_battle_v2_step2_req"] = (a, r) => StartFieldBattle(a, r, false, true);
			handlers["field_battle_finished_req"] = FieldBattleFinished;
			handlers["field_battle_abandoned_req"] = (a, r) => { State(a, "battle").Clear(); return Reply("ok", "user_stage_constraints", Values(Constraints(a))); };
			handlers["load_field_battle_cleared_req"] = (a, r) => Reply("ok", "_user_field_battle_cleared", Values(State(a, "cleared")));
			handlers["load_user_stage_constraints_req"] = (a, r) => Reply("ok", "_user_stage_constraints", Values(Constraints(a)));
			handlers["recharge_user_stage_entrance_count_req"] = RechargeEntrance;
			handlers["extend_user_stage_entrance_max_count_req"] = ExtendEntrance;
			handlers["charge_energy_req"] = (a, r) => ChargeByTime(a.pcs[r.GetInt("pc_uid")], "energy", "max_energy");
			handlers["charge_rp_req"] = (a, r) => ChargeByTime(a.pcs[r.GetInt("pc_uid")], "rp", "max_rp");
		}

		// One entry per map type of ref_stage_entrance_recharge_cost, full at the configured max count.
		JsonDic Constraints(Account a)
		{
			JsonDic cs = State(a, "constraints");
			foreach (JsonDic row in Table("ref_stage_entrance_recharge_cost"))
			{
				string t = row.GetString("map_type");
				if (!cs.ContainsKey(t))
					cs[t] = Row("map_type", row.GetInt("map_type"), "count", ConfigInt("stage_entrance_max_count"), "max_count", ConfigInt("stage_entrance_max_count"),
						"recharge_count", 0, "max_count_extension_expire_time", "", "waiting_time", "", "next_reset_time", "");
			}
			return cs;
		}

		// Step 1 checks the map, the entrance count, energy and rp and answers the battle and its monsters;
		// step 2 spends them and answers the pc's energy and rp.
		JsonDic StartFieldBattle(Account a, JsonDic req, bool step1, bool step2)
		{
			Pc p = a.pcs[req.GetInt("pc_uid")];
			JsonDic map = RefRow("ref_map", req.GetInt("map_ref_id"));
			if (map == null)
				return Reply("invalid map");
			JsonDic c = Constraints(a).GetDic(map.GetString("map_type"));
			if (c != null && c.GetInt("count") <= 0)
				return Reply("no entrance count");
			if (p.pc.GetInt("energy") < map.GetInt("play_energy"))
				return Reply("not enough energy");
			if (p.pc.GetInt("rp") < map.GetInt("play_rp"))
				return Reply("not enough rp");
			if (FriendCoolTime(a, req.GetString("team_member_account_id")) > TimeSpan.Zero)
				return Reply("friend cool time");
			JsonDic reply = Reply("ok");
			if (step1)
			{
				State(a, "battle").CopyFrom(Row("map_ref_id", map.GetInt("ref_id"), "pc_uid", p.pc.GetInt("pc_uid")));
				reply["_user_field_battle_info"] = List(Row("map_ref_id", map.GetInt("ref_id"), "finished_sequence_id", 0));
				reply["_field_monster_info"] = List(Row("sequence_id", 1, "slot_id", 1, "monster_ref_id", map.GetInt("monster_ref_id")));
			}
			if (step2)
			{
				p.pc["energy"] = p.pc.GetInt("energy") - map.GetInt("play_energy");
				p.pc["rp"] = p.pc.GetInt("rp") - map.GetInt("play_rp");
				if (c != null)
					c["count"] = c.GetInt("count") - 1;
				if (req.GetInt("team_type") == 1)
					StartFriendCoolTime(a, req.GetString("team_member_account_id"));
				Step2Info(reply, a, p, req);
			}
			return reply;
		}

		// What a battle's step 2 answers: energy, rp, the team and the achievements.
		void Step2Info(JsonDic reply, Account a, Pc p, JsonDic req)
		{
			reply["energy_info"] = Row("energy", p.pc.GetInt("energy"), "last_energy_charged_time", p.pc.GetString("last_energy_charged_time"));
			reply["rp_info"] = Row("rp", p.pc.GetInt("rp"), "last_rp_charged_time", p.pc.GetString("last_rp_charged_time"));
			reply["team_info"] = Row("team_type", req.GetInt("team_type"), "team_member_account_id", req.GetString("team_member_account_id"),
				"team_member_account_type", req.GetString("team_member_account_type"), "team_member_uid", req.GetInt("team_member_uid"));
			reply["friendship_point"] = a.user.GetInt("friendship_point");
			reply["_user_achievement"] = List();
		}

		// The started map's exp and gold (ref_map gain_exp, gain_gold_min) and its clear record.
		JsonDic FieldBattleFinished(Account a, JsonDic req)
		{
			JsonDic battle = State(a, "battle");
			if (battle.GetInt("map_ref_id") == 0)
				return Reply("no battle");
			Pc p = a.pcs[req.GetInt("pc_uid")];
			JsonDic map = RefRow("ref_map", battle.GetInt("map_ref_id"));
			a.user["gold"] = a.user.GetLong("gold") + map.GetLong("gain_gold_min");
			AddExp(p, map.GetLong("gain_exp"));
			JsonDic cleared = State(a, "cleared");
			string key = map.GetString("ref_id");
			if (!cleared.ContainsKey(key))
				cleared[key] = Row("map_ref_id", map.GetInt("ref_id"), "clear_count", 0, "best_cleared_trophy", 0, "first_clear_time", Now(), "intended_item_ref_id", 0, "last_intended_item_updated", Now());
			JsonDic clear = cleared.GetDic(key);
			clear["clear_count"] = clear.GetInt("clear_count") + 1;
			clear["last_clear_time"] = Now();
			battle.Clear();
			JsonDic level = LevelRow(p.pc.GetInt("class_type"), p.pc.GetInt("level"));
			return Reply("ok", "_user_field_battle_cleared", List(clear), "dropped_item_list", List(), "updated_item_list", List(),
				"user_gold", a.user.GetLong("gold"), "cash", a.user.GetLong("cash"), "friendship_point", a.user.GetInt("friendship_point"),
				"pc_exp", p.pc.GetLong("exp"), "pc_level", p.pc.GetInt("level"), "pc_hp", level.GetInt("hp"), "pc_energy", p.pc.GetInt("energy"),
				"rp", p.pc.GetInt("rp"), "pc_passive_skill_point", p.pc.GetInt("passive_skill_point"), "_user_achievement", CountAchievement(a, StageClearAchievement),
				"user_stage_constraints", Values(Constraints(a)));
		}

		// Back to max_count, at the cost of the next row of ref_stage_entrance_recharge_cost (the last row past the end).
		JsonDic RechargeEntrance(Account a, JsonDic req)
		{
			JsonDic c = Constraints(a).GetDic(req.GetString("map_type"));
			if (c == null)
				return Reply("invalid map type");
			JsonDic cost = null;
			for (int i = 1; i <= c.GetInt("recharge_count") + 1; i++)
				cost = RefRow("ref_stage_entrance_recharge_cost", c.GetInt("map_type") + ":" + i) ?? cost;
			if (!Pay(a, cost.GetInt("cost_type"), cost.GetLong("cost")))
				return Reply("not enough cash");
			c["count"] = c.GetInt("max_count");
			c["recharge_count"] = c.GetInt("recharge_count") + 1;
			return Reply("ok", "_user_stage_constraints", List(c), "_user_game", a.user);
		}

		// An EXTEND_MAP_TRY_COUNT item: its sub_type is the map type, its property_value the added count.
		JsonDic ExtendEntrance(Account a, JsonDic req)
		{
			Pc p = a.pcs[a.user.GetInt("current_pc_uid")];
			JsonDic gi = TakeItem(p, req.GetLong("item_uid"));
			if (gi == null)
				return Reply("no item");
			JsonDic item = RefRow("ref_items", gi.GetInt("ref_id"));
			JsonDic c = Constraints(a).GetDic(item.GetString("sub_type"));
			c["max_count"] = c.GetInt("max_count") + item.GetInt("property_value");
			c["count"] = c.GetInt("count") + item.GetInt("property_value");
			c["max_count_extension_expire_time"] = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
			return Reply("ok", "_user_stage_constraints", List(c));
		}

		// One point per ref_config charge_<what>_wait_time minutes since the last charge, up to the level's max; "not yet" when none is due.
		JsonDic ChargeByTime(Pc p, string what, string max_key)
		{
			int max = LevelRow(p.pc.GetInt("class_type"), p.pc.GetInt("level")).GetInt(max_key);
			int wait = ConfigInt("charge_" + what + "_wait_time");
			DateTime last = DateTime.Parse(p.pc.GetString("last_" + what + "_charged_time"), CultureInfo.InvariantCulture);
			int due = (int)((DateTime.UtcNow - last).TotalMinutes / wait);
			string result = "not yet";
			if (p.pc.GetInt(what) < max && due > 0)
			{
				p.pc[what] = Math.Min(max, p.pc.GetInt(what) + due);
				p.pc["last_" + what + "_charged_time"] = (p.pc.GetInt(what) < max ? last.AddMinutes(due * wait) : DateTime.UtcNow).ToString("yyyy-MM-dd HH:mm:ss");
				result = "ok";
			}
			return Reply(result, "charge_result", Row(what, p.pc.GetInt(what), "last_" + what + "_charged_time", p.pc.GetString("last_" + what + "_charged_time"), "server_time", Now()));
		}
	}
}
