// The game server's plain stand-in: skills (learn, reset, selection) and friends (in-game friends, energy, cool-down, dormant-friend invitations).
using System;
using System.Collections.Generic;
using System.Globalization;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		void AddSkillHandlers()
		{
			handlers["pc_skill_active_learn_req"] = (a, r) => LearnSkill(a, Row("pc_uid", r.GetInt("pc_uid"), "skill_id_to_learn", r.GetInt("skill_id_to_learn"), "level_to_learn", 1));
			handlers["pc_skill_active_learn_v1_req"] = LearnSkill;
			handlers["pc_skill_active_reset_req"] = ResetSkills;
			handlers["use_resetting_skill_item_req"] = ResetSkillsWithItem;
			handlers["save_pc_skill_selected_req"] = SaveSkillSelected;
		}

		void AddSocialHandlers()
		{
			handlers["load_ingame_friend_list_once_req"] = (a, r) => Reply("ok", "friend_list", FriendRows(a, State(a, "friends").Keys));
			handlers["get_recommend_friend_list_once_req"] = (a, r) => Reply("ok", "friend_list", FriendRows(a, Recommended(a)));
			handlers["load_ingame_friend_invitation_list_once_req"] = (a, r) => Reply("ok", "friend_list", FriendRows(a, State(a, "friend_invites").Keys));
			handlers["load_ingame_friend_invitation_count_req"] = (a, r) => Reply("ok", "invitation_count", State(a, "friend_invites").Count);
			handlers["invite_ingame_friend_req"] = InviteFriend;
			handlers["accept_ingame_friend_invitation_req"] = (a, r) => AnswerInvitation(a, r, true);
			handlers["reject_ingame_friend_invitation_req"] = (a, r) => AnswerInvitation(a, r, false);
			handlers["delete_ingame_friend_req"] = DeleteFriend;
			handlers["send_energy_to_ingame_friend_req"] = SendEnergy;
			handlers["load_friend_info_join_battle_time_req"] = (a, r) => Reply("ok", "_user_join_battle_time", Values(State(a, "join_battle_time")));
			handlers["reset_ingame_friend_cool_time_req"] = ResetFriendCoolTime;
			handlers["load_friend_info_guardians_req"] = (a, r) => FriendInfo(a, r, p => Reply("ok", "_guardians", List(), "_pc_skill_selected", p.skill_selected));
			handlers["load_friend_info_equip_req"] = (a, r) => FriendInfo(a, r, p => Reply("ok", "_pc_equipslot", p.equipslot, "_items", p.equip_items));
			handlers["load_friend_info_skill_active_req"] = (a, r) => FriendInfo(a, r, p => Reply("ok", "_pc_skill_active", p.skill_active, "_pc_skill_selected", p.skill_selected));
			handlers["load_dormancy_friend_invitation_list_req"] = (a, r) => Reply("ok", "_user_dormancy_friend_invitation", Values(State(a, "dormancy")));
			handlers["invite_dormancy_friend_req"] = InviteDormancyFriend;
			handlers["get_dormancy_friend_invitation_event_send_reward_req"] = DormancyReward;
			handlers["accept_dormancy_friend_invitation_event_req"] = AcceptDormancyInvitation;
			handlers["load_ingame_friend_invitation_list_req"] = (a, r) => Reply("ok", "account_list", AccountRows(State(a, "friend_invites")));
			handlers["load_ingame_friend_once_req"] = (a, r) => State(a, "friends").ContainsKey(r.GetString("friend_account_id") ?? "") ? Reply("ok", "friend_list", FriendRows(a, new[] { r.GetString("friend_account_id") })) : Reply("not friend");
			handlers["load_friend_info_player_characters_req"] = FriendPlayerCharacters;
			handlers["load_friend_info_guardian_leader_req"] = FriendLeaderGuardian;
			handlers["extend_slot_of_user_ingame_friend_req"] = (a, r) => Extend(a, "cash_for_expending_slot_of_friend", FriendSlots(a), "max_friend_count", ConfigInt("slot_count_for_expending_max_ingame_friend"));
			handlers["accept_friend_invitation_event_req"] = AcceptInvitationEvent;
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Skills: skill_active rows {skill_id, level, picked_point}; a level costs one passive skill point.

		static JsonDic SkillRow(Pc p, int skill_id)
		{
			foreach (JsonDic s in p.skill_active)
				if (s.GetInt("skill_id") == skill_id)
					return s;
			return null;
		}

		JsonDic LearnSkill(Account a, JsonDic req)
		{
			Pc p = a.pcs[req.GetInt("pc_uid")];
			JsonDic s = SkillRow(p, req.GetInt("skill_id_to_learn"));
			int n = req.GetInt("level_to_learn");
			if (s == null)
				return Reply("invalid skill");
			if (p.pc.GetInt("passive_skill_point") < n)
				return Reply("not enough skill point");
			if (s.GetInt("level") + n > RefRow("ref_skill_active", s.GetInt("skill_id")).GetInt("max_level"))
				return Reply("max level");
			s["level"] = s.GetInt("level") + n;
			s["picked_point"] = s.GetInt("picked_point") + n;
			p.pc["passive_skill_point"] = p.pc.GetInt("passive_skill_point") - n;
			return Reply("ok", "_pc_skill_active", List(s), "passive_skill_point", p.pc.GetInt("passive_skill_point"));
		}

		// Every picked point back to the pc; the skills back to level 1.
		static void ResetSkillPoints(Pc p)
		{
			foreach (JsonDic s in p.skill_active)
			{
				p.pc["passive_skill_point"] = p.pc.GetInt("passive_skill_point") + s.GetInt("picked_point");
				s["level"] = 1;
				s["picked_point"] = 0;
			}
		}

		JsonDic ResetSkills(Account a, JsonDic req)
		{
			Pc p = a.pcs[req.GetInt("pc_uid")];
			if (!Pay(a, 1, ConfigInt("cash_for_reset_skill")))
				return Reply("not enough cash");
			ResetSkillPoints(p);
			return Reply("ok", "_pc_skill_active", p.skill_active, "passive_skill_point", p.pc.GetInt("passive_skill_point"), "cash", a.user.GetLong("cash"));
		}

		// A RESET_SKILL_POINT item (type 36) is used up instead of cash.
		JsonDic ResetSkillsWithItem(Account a, JsonDic req)
		{
			Pc p = a.pcs[req.GetInt("pc_uid")];
			foreach (JsonDic gi in p.items)
				if (gi.GetLong("item_uid") == req.GetLong("item_uid") && RefRow("ref_items", gi.GetInt("ref_id")).GetInt("type") != 36)
					return Reply("invalid item");
			if (TakeItem(p, req.GetLong("item_uid")) == null)
				return Reply("no item");
			ResetSkillPoints(p);
			return Reply("ok", "_pc", p.pc, "_pc_skill_active", p.skill_active);
		}

		// skill_id1..6 into slots 1..6 of the slot set.
		JsonDic SaveSkillSelected(Account a, JsonDic req)
		{
			Pc p = a.pcs[req.GetInt("pc_uid")];
			int set = req.GetInt("slot_set_id");
			p.skill_selected.RemoveAll(o => ((JsonDic)o).GetInt("slot_set_id") == set && ((JsonDic)o).GetInt("slot_id") <= 6);
			for (int i = 1; i <= 6; i++)
				p.skill_selected.Add(Row("slot_set_id", set, "slot_id", i, "skill_id", req.GetLong("skill_id" + i)));
			return Reply("ok");
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Friends: "friends" and "friend_invites" (received) hold account ids.

		List<object> FriendRows(Account a, IEnumerable<string> ids)
		{
			List<object> rows = List();
			foreach (string id in new List<string>(ids))
			{
				Account o = Other(id);
				if (o == null)
					continue;
				rows.Add(Row("account_info", Row("account_id", o.account_id, "account_type", o.account_type, "user_uid", o.user.GetInt("user_uid")),
					"additional_info", Row("can_send_energy", State(a, "energy_sent").ContainsKey(id) ? 0 : 1, "config", o.user.GetString("config") ?? "",
						"last_map_ref_id_normal", 0, "last_map_ref_id_train", 0),
					"_pc", PcList(o), "_guardians", LeaderGuardian(o)));
			}
			return rows;
		}

		// {account_id, account_type} of each id held with its account type.
		static List<object> AccountRows(JsonDic ids)
		{
			List<object> rows = List();
			foreach (KeyValuePair<string, object> id in ids)
				rows.Add(Row("account_id", id.Key, "account_type", id.Value));
			return rows;
		}

		// The guardian in slot 4 of the current character's first slot set (the leader), as a list of one, or none.
		List<object> LeaderGuardian(Account o)
		{
			Pc p = CurPc(o);
			foreach (JsonDic s in p == null ? List() : p.skill_selected)
			{
				JsonDic g = Guardian(o, s.GetLong("skill_id"));
				if (s.GetInt("slot_set_id") == 1 && s.GetInt("slot_id") == 4 && g != null)
					return List(g);
			}
			return List();
		}

		// The account's friend slots: 20 at first, then what was extended (load_ingame_friend_base_info_req answers them).
		static JsonDic FriendSlots(Account a)
		{
			if (!a.user.ContainsKey("max_friend_count"))
				a.user["max_friend_count"] = 20;
			return a.user;
		}

		List<string> Recommended(Account a)
		{
			List<string> ids = new List<string>();
			lock (Accounts)
				foreach (Account o in Accounts.Values)
					if (o != a && CurPc(o) != null && !State(a, "friends").ContainsKey(o.account_id))
						ids.Add(o.account_id);
			return ids;
		}

		JsonDic InviteFriend(Account a, JsonDic req)
		{
			Account o = Other(req.GetString("friend_account_id"));
			if (o == null || o == a)
				return Reply("no user");
			if (State(a, "friends").ContainsKey(o.account_id))
				return Reply("already friend");
			State(o, "friend_invites")[a.account_id] = a.account_type;
			return Reply("ok");
		}

		JsonDic AnswerInvitation(Account a, JsonDic req, bool accept)
		{
			Account o = Other(req.GetString("friend_account_id"));
			if (o == null || !State(a, "friend_invites").Remove(o.account_id))
				return Reply("no invitation");
			if (accept)
			{
				State(a, "friends")[o.account_id] = o.account_type;
				State(o, "friends")[a.account_id] = a.account_type;
			}
			return Reply("ok");
		}

		JsonDic DeleteFriend(Account a, JsonDic req)
		{
			Account o = Other(req.GetString("friend_account_id"));
			if (o == null || !State(a, "friends").Remove(o.account_id))
				return Reply("not friend");
			State(o, "friends").Remove(a.account_id);
			return Reply("ok");
		}

		// Once a day per friend: ref_config energy_for_friend to the friend's current character.
		JsonDic SendEnergy(Account a, JsonDic req)
		{
			string id = req.GetString("friend_account_id");
			if (!State(a, "friends").ContainsKey(id))
				return Reply("not friend");
			if (State(a, "energy_sent").GetString(id) == DateTime.UtcNow.ToString("yyyy-MM-dd"))
				return Reply("already sent");
			State(a, "energy_sent")[id] = DateTime.UtcNow.ToString("yyyy-MM-dd");
			Pc p = CurPc(Other(id));
			p.pc["energy"] = p.pc.GetInt("energy") + ConfigInt("energy_for_friend");
			return Reply("ok", "_user_achievement", List());
		}

		// A friend who joined a battle rests for friend_join_battle_cool_time_hours; "join_battle_time" holds the rows.
		void StartFriendCoolTime(Account a, string friend_account_id)
		{
			Account o = Other(friend_account_id);
			if (o != null)
				State(a, "join_battle_time")[o.account_id] = Row("friend_account_id", o.account_id, "friend_account_type", o.account_type,
					"friend_user_uid", o.user.GetInt("user_uid"), "cooltime_until", DateTime.UtcNow.AddHours(ConfigInt("friend_join_battle_cool_time_hours")).ToString("yyyy-MM-dd HH:mm:ss"));
		}

		TimeSpan FriendCoolTime(Account a, string friend_account_id)
		{
			JsonDic t = State(a, "join_battle_time").GetDic(friend_account_id ?? "");
			return t == null ? TimeSpan.Zero : DateTime.Parse(t.GetString("cooltime_until"), CultureInfo.InvariantCulture) - DateTime.UtcNow;
		}

		// Cash: the remaining whole hours plus one, times cash_for_reset_friend_cool_time_per_hour (as the screen shows it).
		JsonDic ResetFriendCoolTime(Account a, JsonDic req)
		{
			string id = req.GetString("friend_account_id");
			TimeSpan left = FriendCoolTime(a, id);
			if (left <= TimeSpan.Zero)
				return Reply("not in cool time");
			if (!Pay(a, 1, ((int)left.TotalHours + 1) * ConfigInt("cash_for_reset_friend_cool_time_per_hour")))
				return Reply("not enough cash");
			JsonDic t = State(a, "join_battle_time").GetDic(id);
			t["cooltime_until"] = Now();
			return Reply("ok", "cash", a.user.GetLong("cash"), "cooltime_until", t.GetString("cooltime_until"), "friend_user_uid", t.GetInt("friend_user_uid"));
		}

		JsonDic FriendInfo(Account a, JsonDic req, Func<Pc, JsonDic> reply)
		{
			Account o = Other(req.GetString("friend_account_id"));
			return o == null || CurPc(o) == null ? Reply("no user") : reply(CurPc(o));
		}

		// Energy can be sent to a friend not yet sent to; config is the friend's notification setting.
		JsonDic FriendPlayerCharacters(Account a, JsonDic req)
		{
			Account o = Other(req.GetString("friend_account_id"));
			if (o == null || CurPc(o) == null)
				return Reply("no user");
			bool can_send = State(a, "friends").ContainsKey(o.account_id) && !State(a, "energy_sent").ContainsKey(o.account_id);
			return Reply("ok", "_pc", PcList(o), "can_send_energy", can_send ? 1 : 0, "config", o.user.GetString("config") ?? "");
		}

		JsonDic FriendLeaderGuardian(Account a, JsonDic req)
		{
			Account o = Other(req.GetString("friend_account_id"));
			if (o == null || CurPc(o) == null)
				return Reply("no user");
			return Reply("ok", "_guardians", LeaderGuardian(o), "account_id", o.account_id, "user_uid", o.user.GetInt("user_uid"));
		}

		// The player came in through the sender's invitation: the two become in-game friends.
		JsonDic AcceptInvitationEvent(Account a, JsonDic req)
		{
			Account o = Other(req.GetString("friend_account_id"));
			if (o == null || o == a)
				return Reply("no user");
			State(a, "friends")[o.account_id] = o.account_type;
			State(o, "friends")[a.account_id] = a.account_type;
			return Reply("ok");
		}

		// Dormant friends: status 1 invited, 0 the friend came back (reward open), 2 reward taken (dormancy_invitation_reward_cash).
		JsonDic InviteDormancyFriend(Account a, JsonDic req)
		{
			Account o = Other(req.GetString("friend_account_id"));
			if (o == null)
				return Reply("no user");
			if (State(a, "dormancy").ContainsKey(o.account_id))
				return Reply("already invited");
			State(a, "dormancy")[o.account_id] = Row("friend_account_id", o.account_id, "friend_account_type", o.account_type, "sent_time", Now(), "status", 1);
			return Reply("ok");
		}

		// The dormant friend's return: each of its inviters' entries opens its reward.
		JsonDic AcceptDormancyInvitation(Account a, JsonDic req)
		{
			lock (content)
				foreach (JsonDic all in content.Values)
					if (all.GetDic("dormancy") != null && all.GetDic("dormancy").GetDic(a.account_id) != null)
						all.GetDic("dormancy").GetDic(a.account_id)["status"] = 0;
			return Reply("ok");
		}

		JsonDic DormancyReward(Account a, JsonDic req)
		{
			JsonDic d = State(a, "dormancy").GetDic(req.GetString("friend_account_id") ?? "");
			if (d == null || d.GetInt("status") != 0)
				return Reply("no reward");
			d["status"] = 2;
			a.user["cash"] = a.user.GetLong("cash") + ConfigInt("dormancy_invitation_reward_cash");
			return Reply("ok", "cash", a.user.GetLong("cash"));
		}
	}
}
