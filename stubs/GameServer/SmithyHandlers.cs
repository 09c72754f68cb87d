// The game server's plain stand-in: the smithy's messages (enchant, transfer, decomposition, reforging, sockets, combination, craft, runes).
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		void AddSmithyHandlers()
		{
			handlers["enchant_item_req"] = EnchantItem;
			handlers["transfer_item_req"] = TransferItem;
			handlers["load_pc_decomposition_req"] = (a, r) => Decomposition(a, r, "ok");
			handlers["start_decomposing_req"] = StartDecomposing;
			handlers["complete_decomposing_req"] = (a, r) => CompleteDecomposing(a, r, false);
			handlers["finish_now_decomposing_req"] = (a, r) => CompleteDecomposing(a, r, true);
			handlers["increase_decomposing_max_slot_count_req"] = IncreaseDecomposingSlots;
			handlers["reforing_item_req"] = ReforgeItem;
			handlers["open_socket_slot_req"] = OpenSocketSlot;
			handlers["equip_socket_item_req"] = EquipSocketItem;
			handlers["unequip_socket_item_req"] = UnequipSocketItem;
			handlers["change_socket_item_option_req"] = ChangeSocketItemOption;
			handlers["make_socket_item_req"] = MakeSocketItem;
			handlers["enchant_socket_item_req"] = EnchantSocketItem;
			handlers["disassemble_equip_item_req"] = DisassembleEquipItem;
			handlers["load_pc_combination_req"] = (a, r) => Combination(a, r, "ok");
			handlers["select_item_to_combine_req"] = (a, r) => CombineSlot(a, r, true);
			handlers["cancel_item_to_combine_req"] = (a, r) => CombineSlot(a, r, false);
			handlers["cancel_whole_items_to_combine_req"] = CancelWholeCombine;
			handlers["start_combine_req"] = StartCombine;
			handlers["complete_combine_req"] = (a, r) => CompleteCombine(a, r, false);
			handlers["finish_now_combine_req"] = (a, r) => CompleteCombine(a, r, true);
			handlers["load_pc_craft_req"] = (a, r) => Reply("ok", "_pc_craft", CraftSlots(a, r));
			handlers["produce_item_req"] = ProduceItem;
			handlers["produce_item_complete_req"] = ProduceItemComplete;
			handlers["produce_item_extend_slot_req"] = ProduceItemExtendSlot;
			handlers["enchant_rune_item_req"] = EnchantRuneItem;
			handlers["extend_rune_socket_req"] = ExtendRuneSocket;
			handlers["unequip_rune_item_req"] = UnequipRuneItem;
		}

		// An inventory item, or with at_equip (storage_type 2) an equipped one.
		static JsonDic Owned(Pc p, long item_uid, bool at_equip)
		{
			return FindItem(at_equip ? p.equip_items : p.items, item_uid);
		}

		// One level up for the fee of the materials (property_value each, times item_enchant_fee_const).
		// The first form melts up to three materials whole, V1 (item_uid_to_be_melted) one of a stack.
		JsonDic EnchantItem(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic gi = Owned(p, req.GetLong("item_uid_to_enchant"), req.GetInt("storage_type") == 2);
			if (gi == null)
				return Reply("no item");
			bool v1 = req.ContainsKey("item_uid_to_be_melted");
			List<JsonDic> materials = new List<JsonDic>();
			foreach (string key in v1 ? new[] { "item_uid_to_be_melted" } : new[] { "item_uid_to_be_melted1", "item_uid_to_be_melted2", "item_uid_to_be_melted3" })
				if (FindItem(p.items, req.GetLong(key)) != null)
					materials.Add(FindItem(p.items, req.GetLong(key)));
			double fee = 0;
			foreach (JsonDic m in materials)
				fee += RefRow("ref_items", m.GetInt("ref_id")).GetInt("property_value") * ConfigInt("item_enchant_fee_const");
			if (!Spend(a, "gold", (long)(fee + 0.5)))
				return Reply("not enough money");
			foreach (JsonDic m in materials)
				Take(p.items, m.GetLong("item_uid"), v1 ? 1 : 0);
			gi["enchanted_level"] = gi.GetInt("enchanted_level") + 1;
			gi["enchanted_count"] = gi.GetInt("enchanted_count") + 1;
			JsonDic melted = materials.Count > 0 ? materials[0] : new JsonDic();
			return Reply("ok", "_items", List(gi), "enchant_result", Row("gold", a.user.GetLong("gold")), "_user_achievement", List(),
				"_items_to_enchant", gi, "_items_to_be_melted", melted, "_user_game", a.user);
		}

		// The magic stone's enchanted level goes to the item; the stone is used up; the fee as for enchanting.
		JsonDic TransferItem(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic gi = Owned(p, req.GetLong("item_uid_to_enchant"), req.GetInt("storage_type") == 2);
			JsonDic stone = FindItem(p.items, req.GetLong("item_uid_to_be_melted"));
			if (gi == null || stone == null)
				return Reply("no item");
			if (!Spend(a, "gold", RefRow("ref_items", stone.GetInt("ref_id")).GetInt("property_value") * ConfigInt("item_enchant_fee_const")))
				return Reply("not enough money");
			Take(p.items, stone.GetLong("item_uid"), 1);
			gi["enchanted_level"] = Math.Max(gi.GetInt("enchanted_level"), stone.GetInt("enchanted_level"));
			return Reply("ok", "_items", List(gi), "transfer_result", Row("gold", a.user.GetLong("gold")));
		}

		JsonDic Decomposing(Account a, JsonDic req)
		{
			JsonDic d = State(a, "decomposition:" + req.GetInt("pc_uid"));
			if (!d.ContainsKey("is_decomposing"))
			{
				d["is_decomposing"] = 0; d["item_uid_to_decompose"] = 0L; d["last_start_decomposition_time"] = Now();
				d["result_count"] = 0; d["result_item_ref_id"] = 0;
			}
			return d;
		}

		JsonDic Decomposition(Account a, JsonDic req, string result, params object[] kv)
		{
			JsonDic d = Decomposing(a, req);
			JsonDic reply = Reply(result, kv);
			reply["_pc_decomposition"] = List(Copy(d));
			if (!reply.ContainsKey("_items"))
				reply["_items"] = d.ContainsKey("item") ? List(d["item"]) : List();
			((JsonDic)reply.GetArray("_pc_decomposition")[0]).Remove("item");
			return reply;
		}

		// The row of ref_decomposition for the item's season, grade, weapon (type 1) or not, and the count.
		JsonDic DecompositionRow(JsonDic gi, int count)
		{
			JsonDic item = RefRow("ref_items", gi.GetInt("ref_id"));
			return RefRow("ref_decomposition", item.GetInt("season_id") + ":" + item.GetInt("grade") + ":" + (item.GetInt("type") == 1 ? 1 : 0) + ":" + count);
		}

		// Decomposing starts for the gold of the row for the count asked.
		JsonDic StartDecomposing(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic gi = FindItem(p.items, req.GetLong("item_uid_to_decompose"));
			if (gi == null)
				return Reply("no item");
			JsonDic row = DecompositionRow(gi, req.GetInt("gain_count"));
			if (row == null)
				return Reply("invalid item");
			if (!Spend(a, "gold", row.GetLong("required_gold")))
				return Reply("not enough money");
			p.items.Remove(gi);
			JsonDic d = Decomposing(a, req);
			d["is_decomposing"] = 1; d["item_uid_to_decompose"] = gi["item_uid"]; d["last_start_decomposition_time"] = Now();
			d["result_count"] = row.GetInt("gain_count"); d["result_item_ref_id"] = row.GetInt("gain_item_ref_id");
			d["required_time"] = row.GetInt("required_time"); d["item"] = gi;
			return Decomposition(a, req, "ok", "decomposition_result", Row("gold", a.user.GetLong("gold")));
		}

		// Done: the gained items go to the inventory. Finishing now pays a ruby per min_per_cash minutes left.
		JsonDic CompleteDecomposing(Account a, JsonDic req, bool now)
		{
			JsonDic d = Decomposing(a, req);
			if (d.GetInt("is_decomposing") == 0)
				return Reply("not decomposing");
			double left = (DateTime.Parse(d.GetString("last_start_decomposition_time")).AddMinutes(d.GetInt("required_time")) - DateTime.UtcNow).TotalMinutes;
			if (!now && left > 0)
				return Reply("not yet");
			if (now && !Spend(a, "cash", (long)Math.Ceiling(Math.Max(0, left) / ConfigInt("min_per_cash"))))
				return Reply("not enough money");
			JsonDic gained = Give(PcOf(a, req), d.GetInt("result_item_ref_id"), d.GetInt("result_count"));
			d["is_decomposing"] = 0;
			d.Remove("item");
			return Decomposition(a, req, "ok", "_items", List(gained), "result_cash", Row("cash", a.user.GetLong("cash")), "cash", a.user.GetLong("cash"));
		}

		JsonDic IncreaseDecomposingSlots(Account a, JsonDic req)
		{
			int count = a.user.GetInt("max_decomposing_slot_count");
			if (!Spend(a, "cash", ConfigInt("increasing_fee_of_max_decomposing_slot_count") * (count + 1)))
				return Reply("not enough money");
			a.user["max_decomposing_slot_count"] = count + 1;
			return Reply("ok", "_user_game", List(a.user));
		}

		// New options for the ruby of ref_reforging (season:grade).
		JsonDic ReforgeItem(Account a, JsonDic req)
		{
			JsonDic gi = FindItem(PcOf(a, req).items, req.GetLong("item_uid_to_reforge"));
			if (gi == null)
				return Reply("no item");
			JsonDic item = RefRow("ref_items", gi.GetInt("ref_id"));
			JsonDic row = RefRow("ref_reforging", item.GetInt("season_id") + ":" + item.GetInt("grade"));
			if (row == null || !Spend(a, "cash", row.GetLong("cost_cash")))
				return Reply("not enough money");
			NewOption(gi, 1);
			return Reply("ok", "_items", List(gi), "cash", a.user.GetLong("cash"));
		}

		// Sets option option_index of the item to a new value, one change more.
		static void NewOption(JsonDic gi, int option_index)
		{
			if (gi.GetArray("_items_option") == null)
				gi["_items_option"] = List();
			List<object> options = gi.GetArray("_items_option");
			JsonDic option = null;
			foreach (JsonDic o in options)
				if (o.GetInt("option_index") == option_index)
					option = o;
			if (option == null)
				options.Add(option = Row("item_uid", gi["item_uid"], "option_index", option_index, "option_type", 1, "option_value", 0, "activation_status", 1, "change_count", 0));
			option["option_value"] = option.GetInt("option_value") % 10 + 1;
			option["change_count"] = option.GetInt("change_count") + 1;
		}

		// Sockets live in the item as the client reads them: _items_attachment (slot_id, attachment_item_uid) and _items.
		static List<object> Attachments(JsonDic gi, string key)
		{
			if (gi.GetArray("_items_attachment") == null)
			{
				gi["_items_attachment"] = List();
				gi["_items"] = List();
			}
			return gi.GetArray(key);
		}

		// The gold of ref_socket_slot_open_cost (season:grade).
		JsonDic OpenSocketSlot(Account a, JsonDic req)
		{
			JsonDic gi = Owned(Cur(a), req.GetLong("item_uid_to_open_socket_slot"), req.GetBool("at_equip_slot"));
			if (gi == null)
				return Reply("no item");
			JsonDic item = RefRow("ref_items", gi.GetInt("ref_id"));
			JsonDic row = RefRow("ref_socket_slot_open_cost", item.GetInt("season_id") + ":" + item.GetInt("grade"));
			if (row == null || !Spend(a, "gold", row.GetLong("cost")))
				return Reply("not enough money");
			List<object> slots = Attachments(gi, "_items_attachment");
			slots.Add(Row("slot_id", slots.Count + 1, "attachment_item_uid", 0L));
			return Reply("ok", "_items", gi, "_user_game", a.user);
		}

		// The gem leaves the inventory for the first open socket.
		JsonDic EquipSocketItem(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic gi = Owned(p, req.GetLong("equip_item_uid"), req.GetBool("at_equip_slot"));
			JsonDic gem = FindItem(p.items, req.GetLong("socket_item_uid"));
			if (gi == null || gem == null)
				return Reply("no item");
			foreach (JsonDic slot in Attachments(gi, "_items_attachment"))
			{
				if (slot.GetLong("attachment_item_uid") != 0)
					continue;
				p.items.Remove(gem);
				slot["attachment_item_uid"] = gem["item_uid"];
				Attachments(gi, "_items").Add(gem);
				return Reply("ok", "slot_id", slot.GetInt("slot_id"));
			}
			return Reply("no open socket");
		}

		// The gem goes back to the inventory; one of the removing item is used up.
		JsonDic UnequipSocketItem(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic gi = Owned(p, req.GetLong("equip_item_uid"), req.GetBool("at_equip_slot"));
			if (gi == null || Take(p.items, req.GetLong("remove_item_uid"), 1) == null)
				return Reply("no item");
			foreach (JsonDic slot in Attachments(gi, "_items_attachment"))
			{
				if (slot.GetInt("slot_id") != req.GetInt("slot_id") || slot.GetLong("attachment_item_uid") == 0)
					continue;
				JsonDic gem = FindItem(Attachments(gi, "_items"), slot.GetLong("attachment_item_uid"));
				Attachments(gi, "_items").Remove(gem);
				Give(p, gem.GetInt("ref_id"), gem.GetInt("count"), gem);
				slot["attachment_item_uid"] = 0L;
				return Reply("ok");
			}
			return Reply("empty slot");
		}

		// A new value for one option of the gem (attached or in the inventory) for the material and gold of
		// ref_socket_option_change (season:changes so far).
		JsonDic ChangeSocketItemOption(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic owner = req.GetLong("attached_item_uid") == 0 ? null : Owned(p, req.GetLong("attached_item_uid"), req.GetBool("at_equip_slot"));
			JsonDic gem = FindItem(owner == null ? p.items : Attachments(owner, "_items"), req.GetLong("item_uid_to_change_option"));
			if (gem == null)
				return Reply("no item");
			int changes = 0;
			foreach (JsonDic o in gem.GetArray("_items_option") ?? List())
				changes += o.GetInt("change_count");
			JsonDic row = RefRow("ref_socket_option_change", RefRow("ref_items", gem.GetInt("ref_id")).GetInt("season_id") + ":" + changes);
			JsonDic material = row == null ? null : p.items.Find(gi => ((JsonDic)gi).GetInt("ref_id") == row.GetInt("require_item_ref_id")) as JsonDic;
			if (material == null || material.GetInt("count") < row.GetInt("require_item_count") || !Spend(a, "gold", row.GetLong("cost")))
				return Reply("not enough material");
			Take(p.items, material.GetLong("item_uid"), row.GetInt("require_item_count"));
			NewOption(gem, req.GetInt("option_slot_id"));
			return Reply("ok", "changed_option_items", gem, "consumed_items", List(material), "_user_game", a.user);
		}

		// One stone of ref_socket_stone_making (season:type of the material) for its count of the material and its gold.
		JsonDic MakeSocketItem(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic material = FindItem(p.items, req.GetLong("item_uid_to_make"));
			if (material == null)
				return Reply("no item");
			JsonDic item = RefRow("ref_items", material.GetInt("ref_id"));
			JsonDic row = RefRow("ref_socket_stone_making", item.GetInt("season_id") + ":" + item.GetInt("type"));
			if (row == null)
				return Reply("invalid material");
			if (material.GetInt("count") < row.GetInt("require_count") || !Spend(a, "gold", row.GetLong("cost")))
				return Reply("not enough material");
			Take(p.items, material.GetLong("item_uid"), row.GetInt("require_count"));
			JsonDic made = Copy(Give(p, row.GetInt("item_ref_id"), 1));
			made["count"] = 1;
			return Reply("ok", "_items_result", made, "consumed_items", List(material), "_user_game", a.user);
		}

		// The gem (attached or in the inventory) goes up a level; the materials melt whole, the fee as for items.
		JsonDic EnchantSocketItem(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic owner = req.GetLong("attached_item_uid") == 0 ? null : Owned(p, req.GetLong("attached_item_uid"), req.GetBool("at_equip_slot"));
			JsonDic gem = FindItem(owner == null ? p.items : Attachments(owner, "_items"), req.GetLong("item_uid_to_enchant"));
			if (gem == null)
				return Reply("no item");
			return MeltInto(a, p, req, gem);
		}

		// At once, the gain of ref_decomposition's one-piece row (season:grade:weapon or not:1) for the item.
		JsonDic DisassembleEquipItem(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic gi = FindItem(p.items, req.GetLong("item_uid_to_disassemble"));
			if (gi == null)
				return Reply("no item");
			JsonDic row = DecompositionRow(gi, 1);
			if (row == null)
				return Reply("invalid item");
			p.items.Remove(gi);
			JsonDic gained = Give(p, row.GetInt("gain_item_ref_id"), row.GetInt("gain_count"));
			return Reply("ok", "_items", List(gained), "add_count", row.GetInt("gain_count"), "items_count", List(Row("item_ref_id", row.GetInt("gain_item_ref_id"), "item_count", row.GetInt("gain_count"))));
		}

		// Up to five items wait in slots 1-5; started, they make one item of their type and the next grade
		// (ref_combination type:grade gives the minutes); done or finished now (a ruby per min_per_cash minutes), it is in the inventory.
		JsonDic Combining(Account a, JsonDic req)
		{
			JsonDic c = State(a, "combination:" + req.GetInt("pc_uid"));
			if (!c.ContainsKey("items"))
			{
				c["is_combining"] = 0; c["last_start_combine_time"] = Now(); c["item_uid_combined"] = 0L; c["items"] = List();
				for (int i = 1; i <= 5; i++)
					c["item_uid" + i] = 0L;
			}
			return c;
		}

		JsonDic Combination(Account a, JsonDic req, string result, params object[] kv)
		{
			JsonDic row = Copy(Combining(a, req));
			row.Remove("items");
			JsonDic reply = Reply(result, kv);
			reply["_pc_combination"] = List(row);
			reply["_items"] = Combining(a, req).GetArray("items");
			return reply;
		}

		JsonDic CombineSlot(Account a, JsonDic req, bool select)
		{
			JsonDic c = Combining(a, req);
			List<object> items = c.GetArray("items");
			string slot = "item_uid" + req.GetInt("slot_id");
			if (!Move(select ? PcOf(a, req).items : items, select ? items : PcOf(a, req).items, req.GetLong("item_uid")).GetString("result").Equals("ok"))
				return Reply("no item");
			c[slot] = select ? req.GetLong("item_uid") : 0L;
			return Combination(a, req, "ok");
		}

		JsonDic CancelWholeCombine(Account a, JsonDic req)
		{
			JsonDic c = Combining(a, req);
			PcOf(a, req).items.AddRange(c.GetArray("items"));
			c.Remove("items");
			return Reply("ok");
		}

		JsonDic StartCombine(Account a, JsonDic req)
		{
			JsonDic c = Combining(a, req);
			List<object> items = c.GetArray("items");
			if (items.Count == 0)
				return Reply("no item");
			JsonDic first = RefRow("ref_items", ((JsonDic)items[0]).GetInt("ref_id"));
			JsonDic row = RefRow("ref_combination", first.GetInt("type") + ":" + first.GetInt("grade"));
			JsonDic made = Table("ref_items").Find(i => i.GetInt("type") == first.GetInt("type") && i.GetInt("grade") == first.GetInt("grade") + 1);
			if (row == null || made == null)
				return Reply("invalid combination");
			items.Clear();
			JsonDic gi = Row("item_uid", NewUid(), "ref_id", made.GetInt("ref_id"), "count", 1, "exp", 0, "enchanted_level", 0, "enchanted_count", 0, "max_enchantable_level", made.GetInt("max_enchantable_level"));
			items.Add(gi);
			c["is_combining"] = 1; c["last_start_combine_time"] = Now(); c["item_uid_combined"] = gi["item_uid"]; c["time"] = row.GetInt("time_to_combine");
			for (int i = 1; i <= 5; i++)
				c["item_uid" + i] = 0L;
			return Combination(a, req, "ok", "result_gold", a.user.GetLong("gold"));
		}

		JsonDic CompleteCombine(Account a, JsonDic req, bool now)
		{
			JsonDic c = Combining(a, req);
			if (c.GetInt("is_combining") == 0)
				return Reply("not combining");
			double left = (DateTime.Parse(c.GetString("last_start_combine_time")).AddMinutes(c.GetInt("time")) - DateTime.UtcNow).TotalMinutes;
			if (now)
			{
				if (!Spend(a, "cash", (long)Math.Ceiling(Math.Max(0, left) / ConfigInt("min_per_cash"))))
					return Reply("not enough money");
				c["last_start_combine_time"] = DateTime.UtcNow.AddMinutes(-c.GetInt("time")).ToString("yyyy-MM-dd HH:mm:ss");
				return Reply("ok", "result_finish_now", Row("last_start_combine_time", c["last_start_combine_time"]), "result_cash", Row("cash", a.user.GetLong("cash")), "cash", a.user.GetLong("cash"));
			}
			if (left > 0)
				return Reply("not yet");
			JsonDic gi = Give(PcOf(a, req), ((JsonDic)c.GetArray("items")[0]).GetInt("ref_id"), 1);
			c.Remove("items");
			return Reply("ok", "_items", List(gi));
		}

		// Craft slots 1 (open) and 2 (locked: craft_ref_id -1); a slot crafts one ref_craft recipe.
		List<object> CraftSlots(Account a, JsonDic req)
		{
			JsonDic c = State(a, "craft:" + req.GetInt("pc_uid"));
			if (!c.ContainsKey("slots"))
				c["slots"] = List(Row("slot_id", 1, "last_start_craft_time", Now(), "craft_ref_id", 0), Row("slot_id", 2, "last_start_craft_time", Now(), "craft_ref_id", -1));
			return c.GetArray("slots");
		}

		JsonDic CraftSlot(Account a, JsonDic req)
		{
			return CraftSlots(a, req).Find(s => ((JsonDic)s).GetInt("slot_id") == req.GetInt("slot_id")) as JsonDic;
		}

		// The recipe's material and its gold and ruby; the slot then works for craft_time_min minutes.
		JsonDic ProduceItem(Account a, JsonDic req)
		{
			JsonDic slot = CraftSlot(a, req);
			JsonDic row = RefRow("ref_craft", req.GetInt("craft_ref_id"));
			if (slot == null || row == null || slot.GetInt("craft_ref_id") != 0)
				return Reply("invalid slot");
			JsonDic material = FindItem(PcOf(a, req).items, req.GetLong("requirement_item_uid"));
			if (row.GetInt("requirement_count") > 0 && (material == null || material.GetInt("count") < row.GetInt("requirement_count")))
				return Reply("not enough material");
			if (a.user.GetLong("gold") < row.GetLong("cost_gold") || !Spend(a, "cash", row.GetLong("cost_cash")))
				return Reply("not enough money");
			Spend(a, "gold", row.GetLong("cost_gold"));
			if (material != null)
				Take(PcOf(a, req).items, material.GetLong("item_uid"), row.GetInt("requirement_count"));
			slot["craft_ref_id"] = row.GetInt("craft_ref_id");
			slot["last_start_craft_time"] = Now();
			return Reply("ok", "_pc_craft", List(slot), "produce_result", Row("cash", a.user.GetLong("cash"), "gold", a.user.GetLong("gold")));
		}

		JsonDic ProduceItemComplete(Account a, JsonDic req)
		{
			JsonDic slot = CraftSlot(a, req);
			JsonDic row = slot == null ? null : RefRow("ref_craft", slot.GetInt("craft_ref_id"));
			if (row == null)
				return Reply("invalid slot");
			double left = (DateTime.Parse(slot.GetString("last_start_craft_time")).AddMinutes(row.GetInt("craft_time_min")) - DateTime.UtcNow).TotalMinutes;
			if (req.GetInt("finish_now") == 0 && left > 0)
				return Reply("not yet");
			if (req.GetInt("finish_now") != 0 && !Spend(a, "cash", (long)Math.Ceiling(Math.Max(0, left) / ConfigInt("min_per_cash"))))
				return Reply("not enough money");
			JsonDic gi = Give(PcOf(a, req), row.GetInt("product_ref_id"), row.GetInt("product_count"));
			slot["craft_ref_id"] = 0;
			return Reply("ok", "_pc_craft", List(slot), "_items", List(gi), "result_cash", Row("cash", a.user.GetLong("cash")), "cash", a.user.GetLong("cash"));
		}

		JsonDic ProduceItemExtendSlot(Account a, JsonDic req)
		{
			JsonDic slot = CraftSlots(a, req).Find(s => ((JsonDic)s).GetInt("craft_ref_id") == -1) as JsonDic;
			if (slot == null)
				return Reply("no locked slot");
			if (!Spend(a, "cash", ConfigInt("cash_for_extending_slot_of_craft")))
				return Reply("not enough money");
			slot["craft_ref_id"] = 0;
			return Reply("ok", "_pc_craft", List(slot), "result_cash", Row("cash", a.user.GetLong("cash")));
		}

		// A rune in the inventory or on a guardian goes up a level; the materials melt whole, the fee as for items.
		JsonDic EnchantRuneItem(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic g = Guardian(a, req.GetLong("guardian_uid"));
			JsonDic rune = FindItem(g == null || g.GetArray("_items") == null ? p.items : g.GetArray("_items"), req.GetLong("item_uid_to_enchant"));
			if (rune == null)
				return Reply("no item");
			return MeltInto(a, p, req, rune);
		}

		// item_uid_to_be_melted1-3 melt whole for their fee, and the item goes up a level.
		JsonDic MeltInto(Account a, Pc p, JsonDic req, JsonDic item)
		{
			long fee = 0;
			for (int i = 1; i <= 3; i++)
			{
				JsonDic m = FindItem(p.items, req.GetLong("item_uid_to_be_melted" + i));
				if (m != null)
					fee += RefRow("ref_items", m.GetInt("ref_id")).GetInt("property_value") * ConfigInt("item_enchant_fee_const");
			}
			if (!Spend(a, "gold", fee))
				return Reply("not enough money");
			for (int i = 1; i <= 3; i++)
				Take(p.items, req.GetLong("item_uid_to_be_melted" + i), 0);
			item["enchanted_level"] = item.GetInt("enchanted_level") + 1;
			return Reply("ok", "_user_game", a.user, "_items", item, "_user_achievement", List());
		}

		// One rune slot more for the gold of ref_guardian_grade_info (extend_rune_slot_cost); the other guardian is melted.
		JsonDic ExtendRuneSocket(Account a, JsonDic req)
		{
			JsonDic g = Guardian(a, req.GetLong("guardian_uid_to_extend"));
			JsonDic melted = Guardian(a, req.GetLong("guardian_uid_to_be_melted"));
			if (g == null || melted == null)
				return Reply("no guardian");
			JsonDic grade = RefRow("ref_guardian_grade_info", RefRow("ref_guardian", g.GetInt("ref_id")).GetInt("grade"));
			if (!Spend(a, "gold", grade.GetLong("extend_rune_slot_cost")))
				return Reply("not enough money");
			Guardians(a).Remove(melted);
			if (g.GetArray("_guardians_equipslot") == null)
			{
				g["_guardians_equipslot"] = List();
				g["_items"] = List();
			}
			int slot_id = g.GetArray("_guardians_equipslot").Count + 1;
			g.GetArray("_guardians_equipslot").Add(Row("slot_id", slot_id, "item_uid", 0L));
			return Reply("ok", "_user_game", a.user, "slot_id", slot_id);
		}

		// The rune goes back to the inventory; one of the removing item is used up.
		JsonDic UnequipRuneItem(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic g = Guardian(a, req.GetLong("guardian_uid"));
			JsonDic slot = g == null || g.GetArray("_guardians_equipslot") == null ? null
				: g.GetArray("_guardians_equipslot").Find(s => ((JsonDic)s).GetInt("slot_id") == req.GetInt("slot_id")) as JsonDic;
			if (slot == null || slot.GetLong("item_uid") == 0 || Take(p.items, req.GetLong("item_uid"), 1) == null)
				return Reply("no item");
			JsonDic rune = FindItem(g.GetArray("_items"), slot.GetLong("item_uid"));
			g.GetArray("_items").Remove(rune);
			p.items.Add(rune);
			slot["item_uid"] = 0L;
			return Reply("ok");
		}
	}
}
