// The game server's plain stand-in: the messages of the sign-in path and of the character load.
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		void AddSignInHandlers()
		{
			handlers["login_req"] = Login;
			handlers["load_ref_data_req"] = LoadRefData;
			handlers["load_ref_table_data_req"] = LoadRefTableData;
			handlers["load_user_req"] = LoadUser;
			handlers["enter_lobby_req"] = (a, r) => Reply("ok", "_pc", PcList(a));
			handlers["enter_chat_server_req"] = (a, r) => Reply("ok", "_chat", Row("ip", ChatIp, "port", ChatPort, "token", a.ruid));
			handlers["load_field_battle_info_req"] = (a, r) => Reply("ok", "_user_field_battle_info", List());
			handlers["load_friend_invitation_req"] = (a, r) => Reply("ok", "_user_friend_invitation", List());
			handlers["load_user_guardian_combination_info_req"] = (a, r) => Reply("ok", "guardian_combination_info", List());
			handlers["load_ingame_friend_base_info_req"] = (a, r) => Reply("ok", "max_friend_count", FriendSlots(a).GetInt("max_friend_count"));
			handlers["create_pc_req"] = CreatePc;
			handlers["load_pc_inventory_req"] = (a, r) => Reply("ok", "_pc_inventory", Inventory(PcOf(a, r)), "_items", PcOf(a, r).items);
			handlers["load_pc_equipslot_req"] = (a, r) => Reply("ok", "_pc_equipslot", PcOf(a, r).equipslot, "_items", PcOf(a, r).equip_items);
			handlers["load_pc_skill_active_req"] = (a, r) => Reply("ok", "_pc_skill_active", PcOf(a, r).skill_active);
			handlers["load_pc_skill_selected_req"] = (a, r) => Reply("ok", "_pc_skill_selected", PcOf(a, r).skill_selected);
			handlers["load_pc_skill_training_dummy_req"] = (a, r) => Reply("ok", "_pc_skill_training_dummy", TrainingSlots(), "_pc_skill_active", PcOf(a, r).skill_active);
		}

		JsonDic Login(Account a, JsonDic req)
		{
			if (req.GetInt("protocol_ver") != ProtocolVersion)
				return Reply("EHR06", "update_url_apple", "", "update_url_google", "");
			a.ruid = Guid.NewGuid().ToString("N");
			return Reply("ok", "ruid", a.ruid, "server_ref_data_version", RefRevision,
				"content_config", new JsonDic(), "version_config", Row("patch_list", List()));
		}

		JsonDic LoadRefData(Account a, JsonDic req)
		{
			if (req.GetInt("current_revision") == RefRevision)
				return Reply("same_revision");
			JsonDic tables = new JsonDic();
			foreach (string name in TableNames())
				tables[name] = RefRevision;
			return Reply("ok", "total", RefRevision, "tables", tables);
		}

		// The columns whose full-form key the client's Parse reads through EncryptUtil.FromXor (RefMonster, RefPcLevel, RefItems).
		static readonly Dictionary<string, string> HiddenColumns = new Dictionary<string, string>
		{
			{ "ref_monster.encoded_stat", "TFU=" }, { "ref_pc_level.hp", "TFU=" },
			{ "ref_items.guardian_attack", "Q1BCVkFKRUt8RVFXRUZI" }, { "ref_items.guardian_shield", "Q1BCVkFKRUt8V01KQUlH" },
			{ "ref_items.min_attack_min", "SUxNe0RXUERAT3pOTUs=" }, { "ref_items.min_attack_max", "SUxNe0RXUERAT3pORV0=" },
			{ "ref_items.max_attack_min", "SURbe0RXUERAT3pOTUs=" }, { "ref_items.max_attack_max", "SURbe0RXUERAT3pORV0=" },
			{ "ref_items.defense_min", "QEBFQUtQQXpOTUs=" }, { "ref_items.defense_max", "QEBFQUtQQXpORV0=" },
			{ "ref_items.hp_min", "TFV8SUxN" }, { "ref_items.hp_max", "TFV8SURb" },
			{ "ref_items.dodge_rate_min", "QEpHQ0B8VkRXQXpOTUs=" }, { "ref_items.dodge_rate_max", "QEpHQ0B8VkRXQXpORV0=" },
			{ "ref_items.critical_rate_min", "R1dKUExARUl8VkRXQXpOTUs=" }, { "ref_items.critical_rate_max", "R1dKUExARUl8VkRXQXpORV0=" },
			{ "ref_items.critical_damage_rate_min", "R1dKUExARUl8QERORUJGe1dCUEB8SUxN" }, { "ref_items.critical_damage_rate_max", "R1dKUExARUl8QERORUJGe1dCUEB8SURb" },
			{ "ref_items.double_turn_rate_min", "QEpWRklGe1FWVkt8VkRXQXpOTUs=" }, { "ref_items.double_turn_rate_max", "QEpWRklGe1FWVkt8VkRXQXpORV0=" },
		};

		// The full form of a shipped table (RefTableParser): {"table_content": {key: {column: value}}}.
		JsonDic LoadRefTableData(Account a, JsonDic req)
		{
			string name = req.GetString("table_name");
			if (!TableNames().Contains(name))
				return Reply("invalid table");
			JsonDic content = new JsonDic();
			foreach (JsonDic row in Table(name))
			{
				JsonDic record = new JsonDic();
				foreach (KeyValuePair<string, object> kv in row)
				{
					string key;
					if (kv.Key != "_key")
						record[HiddenColumns.TryGetValue(name + "." + kv.Key, out key) ? key : kv.Key] = kv.Value;
				}
				content[row.GetString("_key")] = record;
			}
			return Reply("ok", "table_content", content);
		}

		JsonDic LoadUser(Account a, JsonDic req)
		{
			string result = "ok";
			if (a.user == null)
			{
				a.user = Row("user_uid", (int)NewUid(), "cash", 100L, "gold", 1000L, "friendship_point", 0, "max_friendship_point", 100,
					"current_pc_uid", 0, "tutorial_step", 0, "guardian_slot_count", 20, "storage_size", 20, "max_decomposing_slot_count", 1);
				result = "created";
			}
			return Reply(result, "_user_game", List(a.user), "_user_time_service", Values(State(a, "time_service")), "_user_event_shop", List(), "review_data", "");
		}

		List<object> PcList(Account a)
		{
			List<object> list = new List<object>();
			foreach (Pc p in a.pcs.Values)
				list.Add(p.pc);
			return list;
		}

		Pc PcOf(Account a, JsonDic req)
		{
			return a.pcs[req.GetInt("pc_uid")];
		}

		JsonDic LevelRow(int class_type, int level)
		{
			foreach (JsonDic row in Table("ref_pc_level"))
				if (row.GetString("_key") == class_type + ":" + level)
					return row;
			return new JsonDic();
		}

		// A new character gets its class's items and skills from the shipped tables: equipment
		// in its slot (slot id = item type), the rest in the inventory.
		JsonDic CreatePc(Account a, JsonDic req)
		{
			int class_type = req.GetInt("class");
			int pc_uid = (int)NewUid();
			JsonDic level = LevelRow(class_type, 1);
			Pc p = new Pc();
			p.pc = Row("account_id", a.account_id, "account_type", a.account_type, "user_uid", a.user.GetInt("user_uid"),
				"pc_uid", pc_uid, "class_type", class_type, "name", req.GetString("char_name"), "level", 1, "exp", 0L,
				"passive_skill_point", 0, "energy", level.GetInt("max_energy"), "last_energy_charged_time", Now(),
				"rp", level.GetInt("max_rp"), "last_rp_charged_time", Now(), "inventory_size", 30);
			foreach (JsonDic item in Table("ref_items"))
			{
				int available = item.GetInt("available_class");
				if (available != 0 && available != class_type)
					continue;
				int type = item.GetInt("type");
				bool equipment = type >= 1 && type <= 9;
				JsonDic gi = Row("item_uid", NewUid(), "ref_id", item.GetInt("ref_id"), "count", equipment ? 1 : 5, "exp", 0,
					"enchanted_level", 0, "enchanted_count", 0, "max_enchantable_level", item.GetInt("max_enchantable_level"));
				if (equipment)
				{
					p.equipslot.Add(Row("slot_id", type, "item_uid", gi["item_uid"]));
					p.equip_items.Add(gi);
				}
				else
					p.items.Add(gi);
			}
			int slot = 1;
			foreach (JsonDic skill in Table("ref_skill_active"))
			{
				if (skill.GetInt("assoc_class") != class_type)
					continue;
				p.skill_active.Add(Row("skill_id", skill.GetInt("ref_id"), "level", 1, "picked_point", 0));
				if (slot < 4)
					p.skill_selected.Add(Row("slot_set_id", 1, "slot_id", slot++, "skill_id", skill.GetLong("ref_id")));
			}
			a.pcs[pc_uid] = p;
			a.user["current_pc_uid"] = pc_uid;
			return Reply("ok", "_pc", List(p.pc), "result_cash", Row("cash", a.user.GetLong("cash")), "cash", a.user.GetLong("cash"), "_user_achievement", List());
		}

		// Training slots 1 (free: learning_skill_id 0) and 2 (locked: -1), as the craft slots; skills are learnt at once
		// (pc_skill_active_learn_req), so no slot is training.
		static List<object> TrainingSlots()
		{
			return List(Row("slot_id", 1, "last_start_training_time", Now(), "learning_skill_id", 0), Row("slot_id", 2, "last_start_training_time", Now(), "learning_skill_id", -1));
		}

		// One row per inventory slot, item_uid 0 for an empty one.
		static List<object> Inventory(Pc p)
		{
			List<object> rows = new List<object>();
			int size = p.pc.GetInt("inventory_size");
			for (int i = 0; i < size; i++)
				rows.Add(Row("slot_id", i, "item_uid", i < p.items.Count ? ((JsonDic)p.items[i]).GetLong("item_uid") : 0L));
			return rows;
		}
	}
}
