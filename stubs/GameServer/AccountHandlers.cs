// The game server's plain stand-in: quests, achievements, the postbox, coupons, the daily login event and account settings.
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		// The achievement a cleared field battle counts toward (0: none).
		public int StageClearAchievement = 0;

		void AddAccountHandlers()
		{
			handlers["load_user_quest_req"] = (a, r) => Reply("ok", "_user_quest", QuestRows(a, 0));
			handlers["user_quest_ready_req"] = QuestReady;
			handlers["user_quest_start_req"] = (a, r) => QuestStep(a, r.GetInt("quest_ref_id"), 0, -1, 0);
			handlers["user_quest_complete_sub_req"] = (a, r) => QuestStep(a, r.GetInt("quest_ref_id"), r.GetInt("sequence"), 0, 1);
			handlers["user_quest_complete_main_req"] = QuestCompleteMain;
			handlers["load_user_achievement_req"] = (a, r) => Reply("ok", "_user_achievement", Values(State(a, "achievements")));
			handlers["reward_user_achievement_req"] = RewardAchievement;

			handlers["load_user_postbox_req"] = (a, r) => Reply("ok", "revision_postbox", State(a, "postbox").Count, "_user_postbox", Values(State(a, "postbox")));
			handlers["confirm_user_message_req"] = ConfirmMessage;
			handlers["use_coupon_req"] = (a, r) => Coupons.Remove(r.GetString("coupon_id") ?? "") ? Mail(a, "coupon", "cash", ConfigInt("coupon_reward_cash")) : Reply("invalid coupon");
			handlers["load_event_daily_login_req"] = (a, r) => DailyLogin(a, false);
			handlers["load_event_daily_login_v1_req"] = (a, r) => DailyLogin(a, false);
			handlers["load_event_daily_login_v2_req"] = (a, r) => DailyLogin(a, true);
			handlers["save_user_req"] = SaveUser;
			handlers["save_user_config_req"] = (a, r) => { a.user["config"] = r.GetString("config"); return Reply("ok"); };
			handlers["rename_pc_req"] = RenamePc;
			handlers["review_app_req"] = ReviewApp;
			handlers["load_all_user_account_req"] = LoadAllUserAccount;
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Quests: one row per sub quest (ref_quest_sub); finished -1 ready, 0 performing, 1 completed, 2 closed.

		List<object> QuestRows(Account a, int quest_ref_id)
		{
			List<object> rows = List();
			foreach (KeyValuePair<string, object> q in State(a, "quests"))
				if (quest_ref_id == 0 || q.Key == quest_ref_id.ToString())
					rows.AddRange((List<object>)q.Value);
			return rows;
		}

		JsonDic QuestReady(Account a, JsonDic req)
		{
			JsonDic main = RefRow("ref_quest_main", req.GetInt("quest_ref_id"));
			if (main == null)
				return Reply("invalid quest");
			List<object> rows = List();
			foreach (JsonDic sub in Table("ref_quest_sub"))
				if (sub.GetInt("quest_ref_id") == main.GetInt("quest_ref_id"))
					rows.Add(Row("quest_type", main.GetInt("quest_type"), "quest_ref_id", main.GetInt("quest_ref_id"), "sequence", sub.GetInt("sequence"),
						"finished", -1, "repeated_count", 0, "issued_time", Now()));
			State(a, "quests")[main.GetString("quest_ref_id")] = rows;
			return Reply("ok", "_user_quest", rows);
		}

		// Moves the quest's sub rows (every one, or the given sequence) from one finished state to the next.
		JsonDic QuestStep(Account a, int quest_ref_id, int sequence, int from, int to)
		{
			List<object> rows = QuestRows(a, quest_ref_id);
			List<object> changed = List();
			foreach (JsonDic row in rows)
				if ((sequence == 0 || row.GetInt("sequence") == sequence) && row.GetInt("finished") == from)
					changed.Add(row);
			if (changed.Count == 0)
				return Reply(from == -1 ? "not ready" : "not performing");
			foreach (JsonDic row in changed)
				row["finished"] = to;
			return Reply("ok", "_user_quest", changed);
		}

		// Rewards of ref_quest_reward: 10 gold, 20 exp, 30 cash, 40 energy, 50 an item, 60 the item of the chosen slot.
		JsonDic QuestCompleteMain(Account a, JsonDic req)
		{
			List<object> rows = QuestRows(a, req.GetInt("quest_ref_id"));
			foreach (JsonDic row in rows)
				if (row.GetInt("finished") != 1)
					return Reply("not completed");
			if (rows.Count == 0)
				return Reply("not completed");
			Pc p = a.pcs[req.GetInt("pc_uid")];
			JsonDic info = Row("updated_item_list", List());
			int slot = 0;
			foreach (JsonDic r in Table("ref_quest_reward"))
			{
				if (r.GetInt("quest_ref_id") != req.GetInt("quest_ref_id"))
					continue;
				int type = r.GetInt("reward_type"), count = r.GetInt("reward_count");
				if (type == 10)
					a.user["gold"] = a.user.GetLong("gold") + count;
				else if (type == 20)
					AddExp(p, count);
				else if (type == 30)
					a.user["cash"] = a.user.GetLong("cash") + count;
				else if (type == 40)
					p.pc["energy"] = p.pc.GetInt("energy") + count;
				else if (type == 50 || (type == 60 && slot++ == req.GetInt("reward_slot_id")))
					info.GetArray("updated_item_list").Add(Give(p, r.GetInt("reward_ref_id"), count));
			}
			foreach (JsonDic row in rows)
				row["finished"] = 2;
			info["gold_info"] = Row("gold", a.user.GetLong("gold"));
			info["exp_info"] = Row("exp", p.pc.GetLong("exp"));
			info["cash_info"] = Row("cash", a.user.GetLong("cash"));
			info["energy_info"] = Row("energy", p.pc.GetInt("energy"));
			return Reply("ok", "_user_quest", rows, "reward_info", info);
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Achievements: {achievement_ref_id, sequence, repeated_count, finished}; ref_achievement gives the goal and the reward.

		JsonDic Achievement(Account a, int achievement_ref_id)
		{
			JsonDic all = State(a, "achievements");
			string key = achievement_ref_id.ToString();
			if (!all.ContainsKey(key))
				all[key] = Row("achievement_ref_id", achievement_ref_id, "sequence", 1, "repeated_count", 0, "finished", 0);
			return all.GetDic(key);
		}

		List<object> CountAchievement(Account a, int achievement_ref_id)
		{
			if (achievement_ref_id == 0)
				return List();
			JsonDic ach = Achievement(a, achievement_ref_id);
			if (ach.GetInt("finished") == 0)
				ach["repeated_count"] = ach.GetInt("repeated_count") + 1;
			return List(ach);
		}

		// The reward of the reached sequence (reward_type 10 gold, 20 exp, 30 cash, 40 energy); then the next sequence, or finished.
		JsonDic RewardAchievement(Account a, JsonDic req)
		{
			JsonDic ach = Achievement(a, req.GetInt("achievement_ref_id"));
			JsonDic goal = RefRow("ref_achievement", ach.GetInt("achievement_ref_id") + ":" + ach.GetInt("sequence"));
			if (goal == null || ach.GetInt("finished") == 1 || ach.GetInt("repeated_count") < goal.GetInt("goal_count"))
				return Reply("not completed");
			Pc p = a.pcs[req.GetInt("pc_uid")];
			int type = goal.GetInt("reward_type"), value = goal.GetInt("reward_param1");
			if (type == 10)
				a.user["gold"] = a.user.GetLong("gold") + value;
			else if (type == 20)
				AddExp(p, value);
			else if (type == 30)
				a.user["cash"] = a.user.GetLong("cash") + value;
			else if (type == 40)
				p.pc["energy"] = p.pc.GetInt("energy") + value;
			if (RefRow("ref_achievement", ach.GetInt("achievement_ref_id") + ":" + (ach.GetInt("sequence") + 1)) == null)
				ach["finished"] = 1;
			else
				ach["sequence"] = ach.GetInt("sequence") + 1;
			return Reply("ok", "_user_achievement", List(ach), "_items", List(), "achievement_result", Row("pc_exp", p.pc.GetLong("exp"),
				"energy", p.pc.GetInt("energy"), "gold", a.user.GetLong("gold"), "cash", a.user.GetLong("cash"), "friendship_point", a.user.GetInt("friendship_point")));
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Postbox: messages with one attachment (gold, cash, exp, energy, rp or friendship_point), kept until confirmed.

		JsonDic Mail(Account a, string title, string what, long amount)
		{
			long uid = NewUid();
			State(a, "postbox")[uid.ToString()] = Row("message_uid", uid, "user_uid", a.user.GetInt("user_uid"), "message_type", 1, "received_time", Now(),
				"confirmed_time", "", "expiration_time", DateTime.UtcNow.AddDays(7).ToString("yyyy-MM-dd HH:mm:ss"), "title", title,
				"param1", what, "param2", amount.ToString(), "param3", "", "message_text", "");
			return Reply("ok");
		}

		JsonDic ConfirmMessage(Account a, JsonDic req)
		{
			JsonDic msg = State(a, "postbox").GetDic(req.GetString("message_uid"));
			if (msg == null)
				return Reply("no message");
			State(a, "postbox").Remove(req.GetString("message_uid"));
			Pc p = a.pcs[req.GetInt("pc_uid")];
			string what = msg.GetString("param1");
			long amount = long.Parse(msg.GetString("param2"));
			JsonDic target = what == "exp" || what == "energy" || what == "rp" ? p.pc : a.user;
			if (what == "exp")
				AddExp(p, amount);
			else
				target[what] = target.GetLong(what) + amount;
			return Reply("ok", "attachment_info", Row(what, target.GetLong(what)), "_user_achievement", List());
		}

		// The first load of a day counts the login and mails that day's ref_event_daily_login_reward (10 gold, 30 cash).
		JsonDic DailyLogin(Account a, bool v2)
		{
			JsonDic ev = Table("ref_event_daily_login")[0];
			JsonDic days = State(a, "daily_login");
			string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
			bool rewarded = !days.ContainsKey(today);
			if (rewarded)
			{
				days[today] = Row("login_date", today, "repeated_count", days.Count + 1);
				JsonDic reward = RefRow("ref_event_daily_login_reward", ev.GetInt("event_ref_id") + ":" + days.Count);
				if (reward != null)
					Mail(a, "daily_login", reward.GetInt("reward_type") == 30 ? "cash" : "gold", reward.GetInt("reward_param1"));
			}
			if (v2)
				return Reply("ok", "event_ref_id", ev.GetInt("event_ref_id"), "login_count", days.Count, "rewarded", rewarded);
			return Reply("ok", "_user_event_daily_login", Values(days), "rewarded", rewarded);
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Account

		// The character played and the tutorial step, as the client holds them.
		JsonDic SaveUser(Account a, JsonDic req)
		{
			a.user["current_pc_uid"] = req.GetInt("current_pc_uid");
			a.user["tutorial_step"] = req.GetInt("tutorial_step");
			return Reply("ok");
		}

		// A CHANGE_HERO_NAME item (type 65) is used up; a name another character has is refused.
		JsonDic RenamePc(Account a, JsonDic req)
		{
			string name = req.GetString("char_name");
			lock (Accounts)
				foreach (Account o in Accounts.Values)
					foreach (Pc other in o.pcs.Values)
						if (other.pc.GetString("name") == name)
							return Reply("duplicated name");
			Pc p = CurPc(a);
			foreach (JsonDic gi in p.items)
				if (gi.GetLong("item_uid") == req.GetLong("item_uid") && RefRow("ref_items", gi.GetInt("ref_id")).GetInt("type") != 65)
					return Reply("invalid item");
			if (TakeItem(p, req.GetLong("item_uid")) == null)
				return Reply("no item");
			p.pc["name"] = name;
			return Reply("ok");
		}

		// Once per account: ref_config review_reward_cash.
		JsonDic ReviewApp(Account a, JsonDic req)
		{
			if (a.user.GetString("review_data") == "reviewed")
				return Reply("already reviewed");
			a.user["review_data"] = "reviewed";
			a.user["cash"] = a.user.GetLong("cash") + ConfigInt("review_reward_cash");
			return Reply("ok", "cash", a.user.GetLong("cash"));
		}

		// The other accounts of the asked account type.
		JsonDic LoadAllUserAccount(Account a, JsonDic req)
		{
			List<object> list = List();
			lock (Accounts)
				foreach (Account o in Accounts.Values)
					if (o != a && o.account_type == req.GetString("account_type_to_query"))
						list.Add(Row("account_id", o.account_id, "account_type", o.account_type));
			return Reply("ok", "account_list", list);
		}
	}
}
