// The game server's plain stand-in: the guardian messages (summon, enchant, grow, evolve, fuse, sacrifice, sell, soul stones, book, runes).
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		void AddGuardianHandlers()
		{
			handlers["load_user_guardian_slot_req"] = (a, r) => Guardians(a, "ok", Guardians(a));
			handlers["load_user_guardian_book_req"] = (a, r) => { Guardians(a); return Reply("ok", "_user_guardian_book", State(a, "guardians").GetArray("book")); };
			handlers["summon_guardian_req"] = (a, r) => Summon(a, r, 1);
			handlers["summon_multiple_guardians_req"] = (a, r) => Summon(a, r, 10);
			handlers["advanced_summon_guardian_req"] = AdvancedSummon;
			handlers["enchant_guardian_req"] = EnchantGuardian;
			handlers["enchant_guardian_beyond_req"] = EnchantGuardian;
			handlers["enchant_guardian_v1_req"] = EnchantGuardianV1;
			handlers["grow_guardian_req"] = GrowGuardian;
			handlers["evolve_guardian_req"] = EvolveGuardian;
			handlers["fuse_guardian_req"] = FuseGuardian;
			handlers["fuse_guardian_again_req"] = FuseGuardianAgain;
			handlers["exceed_guardian_req"] = ExceedGuardian;
			handlers["combine_guardian_req"] = CombineGuardian;
			handlers["sell_guardian_req"] = SellGuardian;
			handlers["sacrifice_guardian_req"] = SacrificeGuardian;
			handlers["make_soul_stone_req"] = (a, r) => MakeFromItems(a, r, "ref_guardian_making_soul_stone");
			handlers["make_evolving_material_guardian_req"] = (a, r) => MakeFromItems(a, r, "ref_guardian_making_evolving_material");
			handlers["equip_rune_item_req"] = EquipRuneItem;
		}

		// The account's guardians, and every guardian ref id it has had (the book).
		List<object> Guardians(Account a)
		{
			JsonDic s = State(a, "guardians");
			if (!s.ContainsKey("list"))
			{
				s["list"] = List();
				s["book"] = List();
			}
			return s.GetArray("list");
		}

		JsonDic Guardian(Account a, long guardian_uid)
		{
			return guardian_uid == 0 ? null : Guardians(a).Find(g => ((JsonDic)g).GetLong("guardian_uid") == guardian_uid) as JsonDic;
		}

		JsonDic NewGuardian(Account a, int ref_id)
		{
			JsonDic g = Row("guardian_uid", NewUid(), "ref_id", ref_id, "level", 1, "max_level", 3, "exp", 0L, "enchanted_level", 0,
				"max_enchantable_level", RefRow("ref_guardian", ref_id).GetInt("max_enchantable_level"), "enchant_point", 0);
			Guardians(a).Add(g);
			List<object> book = State(a, "guardians").GetArray("book");
			if (book.Find(b => ((JsonDic)b).GetInt("guardian_ref_id") == ref_id) == null)
				book.Add(Row("guardian_ref_id", ref_id));
			return g;
		}

		// The first guardian of the grade, the next one each time.
		int GuardianOfGrade(Account a, int grade)
		{
			List<JsonDic> rows = Table("ref_guardian").FindAll(g => g.GetInt("grade") == grade);
			return rows[Guardians(a).Count % rows.Count].GetInt("ref_id");
		}

		// The guardians as the client reads them: a slot row and the guardian for each.
		JsonDic Guardians(Account a, string result, List<object> guardians, params object[] kv)
		{
			List<object> slots = new List<object>();
			foreach (JsonDic g in guardians)
				slots.Add(Row("slot_id", Guardians(a).IndexOf(g), "guardian_uid", g["guardian_uid"]));
			JsonDic reply = Reply(result, kv);
			reply["_user_guardian_slot"] = slots;
			reply["_guardians"] = guardians;
			reply["_user_achievement"] = List();
			return reply;
		}

		// Type 1 uses a guardian stone (summon_param), 4 friendship points, the others ruby (ref_config).
		JsonDic Summon(Account a, JsonDic req, int count)
		{
			int type = req.GetInt("summon_type");
			bool paid;
			if (type == 1)
				paid = Take(PcOf(a, req).items, req.GetLong("summon_param"), 1) != null;
			else if (type == 4)
				paid = Spend(a, "friendship_point", ConfigInt("summon_guardian_by_friendship_point_1") * count);
			else
				paid = Spend(a, "cash", ConfigInt(count > 1 ? "summon_multiple_guardian_by_cash" : "summon_guardian_by_cash_1"));
			if (!paid)
				return Reply("not enough money");
			List<object> summoned = new List<object>();
			for (int i = 0; i < count; i++)
				summoned.Add(NewGuardian(a, req.GetInt("ref_guardian_id") != 0 ? req.GetInt("ref_guardian_id") : GuardianOfGrade(a, 1)));
			return Guardians(a, "ok", summoned, "cash", a.user.GetLong("cash"), "friendship_point", a.user.GetInt("friendship_point"));
		}

		JsonDic AdvancedSummon(Account a, JsonDic req)
		{
			if (!Spend(a, "cash", ConfigInt("summon_guardian_by_cash_1")))
				return Reply("not enough money");
			return Guardians(a, "ok", List(NewGuardian(a, GuardianOfGrade(a, 1))), "_user_game", a.user);
		}

		// One enchanted level more for the gold of ref_guardian_enchant_fee (grade:next level); the other guardian is melted.
		JsonDic EnchantGuardian(Account a, JsonDic req)
		{
			JsonDic g = Guardian(a, req.GetLong("guardian_uid_to_enchant"));
			JsonDic melted = Guardian(a, req.GetLong("guardian_uid_to_be_melted"));
			if (g == null || melted == null)
				return Reply("no guardian");
			JsonDic fee = RefRow("ref_guardian_enchant_fee", RefRow("ref_guardian", g.GetInt("ref_id")).GetInt("grade") + ":" + (g.GetInt("enchanted_level") + 1));
			if (fee == null || !Spend(a, "gold", fee.GetLong("price")))
				return Reply("not enough money");
			Guardians(a).Remove(melted);
			g["enchanted_level"] = g.GetInt("enchanted_level") + 1;
			return Guardians(a, "ok", List(g), "user_gold", a.user.GetLong("gold"));
		}

		// The V1 form: the materials all melted for one level, its keys without the leading '_'.
		JsonDic EnchantGuardianV1(Account a, JsonDic req)
		{
			JsonDic g = Guardian(a, req.GetLong("guardian_uid_to_enchant"));
			if (g == null)
				return Reply("no guardian");
			JsonDic fee = RefRow("ref_guardian_enchant_fee", RefRow("ref_guardian", g.GetInt("ref_id")).GetInt("grade") + ":" + (g.GetInt("enchanted_level") + 1));
			if (fee == null || !Spend(a, "gold", fee.GetLong("price")))
				return Reply("not enough money");
			foreach (object uid in req.GetArray("material_guardian_uids"))
				Guardians(a).Remove(Guardian(a, System.Convert.ToInt64(uid)));
			g["enchanted_level"] = g.GetInt("enchanted_level") + 1;
			JsonDic reply = Guardians(a, "ok", List(g), "user_gold", a.user.GetLong("gold"));
			reply["user_guardian_slot"] = reply["_user_guardian_slot"];
			reply["guardians"] = reply["_guardians"];
			return reply;
		}

		// Exp of ref_guardian_reinforcement_exp: type 1 melts a guardian (guardian_exp of its grade), type 2 uses
		// one soul stone item (soul_stone_exp of the grown guardian's grade); the level follows the curve.
		JsonDic GrowGuardian(Account a, JsonDic req)
		{
			if (req.ContainsKey("array_guardian_uid_to_be_melted"))
				return GrowGuardianV1(a, req);
			JsonDic g = Guardian(a, req.GetLong("guardian_uid_to_grow"));
			long melted_uid = req.GetLong("guardian_uid_to_be_melted");
			JsonDic melted = req.GetInt("grow_type") == 2 ? Take(PcOf(a, req).items, melted_uid, 1) : Guardian(a, melted_uid);
			if (g == null || melted == null)
				return Reply("no material");
			JsonDic exp;
			if (req.GetInt("grow_type") == 2)
				exp = RefRow("ref_guardian_reinforcement_exp", RefRow("ref_guardian", g.GetInt("ref_id")).GetInt("grade"));
			else
			{
				Guardians(a).Remove(melted);
				exp = RefRow("ref_guardian_reinforcement_exp", RefRow("ref_guardian", melted.GetInt("ref_id")).GetInt("grade"));
			}
			AddGuardianExp(g, exp.GetLong(req.GetInt("grow_type") == 2 ? "soul_stone_exp" : "guardian_exp"));
			return Guardians(a, "ok", List(g));
		}

		void AddGuardianExp(JsonDic g, long exp)
		{
			g["exp"] = g.GetLong("exp") + exp;
			int type = RefRow("ref_guardian", g.GetInt("ref_id")).GetInt("garrinex_type");
			JsonDic next;
			while ((next = RefRow("ref_guardian_garrinex_curve", type + ":" + (g.GetInt("level") + 1))) != null && next.GetLong("require_exp") <= g.GetLong("exp"))
				g["level"] = g.GetInt("level") + 1;
		}

		// The V1 form: any soul stone items (one of each) and guardians at once, the same exp each.
		JsonDic GrowGuardianV1(Account a, JsonDic req)
		{
			JsonDic g = Guardian(a, req.GetLong("guardian_uid_to_grow"));
			if (g == null)
				return Reply("no guardian");
			JsonDic exp = RefRow("ref_guardian_reinforcement_exp", RefRow("ref_guardian", g.GetInt("ref_id")).GetInt("grade"));
			foreach (JsonDic m in req.GetArray("array_item_uid_to_be_melted"))
				if (Take(Cur(a).items, m.GetLong("item_uid"), 1) != null)
					AddGuardianExp(g, exp.GetLong("soul_stone_exp"));
			foreach (JsonDic m in req.GetArray("array_guardian_uid_to_be_melted"))
				if (Guardians(a).Remove(Guardian(a, m.GetLong("guardian_uid"))))
					AddGuardianExp(g, exp.GetLong("guardian_exp"));
			return Reply("ok", "_guardian_to_grow", g, "_user_achievement", List(), "_user_gold", a.user.GetLong("gold"));
		}

		// The form of ref_guardian_evolution for the gold it asks; the material guardians are melted.
		JsonDic EvolveGuardian(Account a, JsonDic req)
		{
			JsonDic g = Guardian(a, req.GetLong("guardian_uid_to_evolve"));
			JsonDic row = g == null ? null : RefRow("ref_guardian_evolution", g.GetInt("ref_id"));
			if (row == null)
				return Reply("no evolution");
			if (!Spend(a, "gold", row.GetLong("gold")))
				return Reply("not enough money");
			for (int i = 1; i <= 5; i++)
				Guardians(a).Remove(Guardian(a, req.GetLong("guardian_uid_to_be_melted" + i)));
			g["ref_id"] = row.GetInt("result_guardian_ref_id");
			return Reply("ok", "_guardians", g, "_user_game", a.user);
		}

		// Two guardians of a grade make one of the next grade.
		JsonDic FuseGuardian(Account a, JsonDic req)
		{
			JsonDic g1 = Guardian(a, req.GetLong("guardian1_uid"));
			JsonDic g2 = Guardian(a, req.GetLong("guardian2_uid"));
			if (g1 == null || g2 == null)
				return Reply("no guardian");
			Guardians(a).Remove(g1);
			Guardians(a).Remove(g2);
			return Guardians(a, "ok", List(NewGuardian(a, GuardianOfGrade(a, RefRow("ref_guardian", g1.GetInt("ref_id")).GetInt("grade") + 1))));
		}

		// A higher max level from ref_guardian_level_exceed (grade:max level:type) for its material items and gold; the other guardian is melted.
		JsonDic ExceedGuardian(Account a, JsonDic req)
		{
			JsonDic g = Guardian(a, req.GetLong("guardian_uid_to_exceed"));
			JsonDic melted = Guardian(a, req.GetLong("guardian_uid_to_be_melted"));
			if (g == null || melted == null)
				return Reply("no guardian");
			JsonDic rg = RefRow("ref_guardian", g.GetInt("ref_id"));
			JsonDic row = RefRow("ref_guardian_level_exceed", rg.GetInt("grade") + ":" + g.GetInt("max_level") + ":" + rg.GetInt("type"));
			Pc p = PcOf(a, req);
			JsonDic mat = row == null ? null : p.items.Find(i => ((JsonDic)i).GetInt("ref_id") == row.GetInt("mat_item_ref_id")) as JsonDic;
			if (mat == null || mat.GetInt("count") < row.GetInt("mat_count") || !Spend(a, "gold", row.GetLong("gold")))
				return Reply("not enough material");
			Take(p.items, mat.GetLong("item_uid"), row.GetInt("mat_count"));
			Guardians(a).Remove(melted);
			g["max_level"] = row.GetInt("after_max_level");
			return Reply("ok", "_guardians", List(g), "_pc_inventory", Inventory(p), "_items", p.items, "gold", a.user.GetLong("gold"), "_user_achievement", List());
		}

		// The recipe's guardian (ref_guardian_recipe) for its gold; the material guardians are melted.
		JsonDic CombineGuardian(Account a, JsonDic req)
		{
			JsonDic row = RefRow("ref_guardian_recipe", req.GetInt("ref_guardian_recipe_id"));
			if (row == null)
				return Reply("invalid recipe");
			if (!Spend(a, "gold", row.GetLong("gold")))
				return Reply("not enough money");
			foreach (JsonDic group in req.GetArray("material_guardians"))
				foreach (object uid in group.GetArray("guardians"))
					Guardians(a).Remove(Guardian(a, System.Convert.ToInt64(uid)));
			return Guardians(a, "ok", List(NewGuardian(a, row.GetInt("target_guardian_ref_id"))), "user_gold", a.user.GetLong("gold"));
		}

		// The fused guardian given back for another of its grade (no table prices it).
		JsonDic FuseGuardianAgain(Account a, JsonDic req)
		{
			JsonDic g = Guardian(a, req.GetLong("guardian_uid_to_be_fused"));
			if (g == null)
				return Reply("no guardian");
			Guardians(a).Remove(g);
			return Guardians(a, "ok", List(NewGuardian(a, GuardianOfGrade(a, RefRow("ref_guardian", g.GetInt("ref_id")).GetInt("grade")))), "user_gold", a.user.GetLong("gold"));
		}

		JsonDic SellGuardian(Account a, JsonDic req)
		{
			JsonDic g = Guardian(a, req.GetLong("guardian_uid"));
			if (g == null)
				return Reply("no guardian");
			Guardians(a).Remove(g);
			a.user["gold"] = a.user.GetLong("gold") + RefRow("ref_guardian", g.GetInt("ref_id")).GetInt("sell_price");
			return Reply("ok", "user_gold", a.user.GetLong("gold"));
		}

		// The gold and first result item of ref_guardian_sacrifice (season:type:grade); the whole inventory is answered.
		JsonDic SacrificeGuardian(Account a, JsonDic req)
		{
			JsonDic g = Guardian(a, req.GetLong("guardian_uid_to_sacrifice"));
			if (g == null)
				return Reply("no guardian");
			JsonDic rg = RefRow("ref_guardian", g.GetInt("ref_id"));
			JsonDic row = RefRow("ref_guardian_sacrifice", rg.GetInt("season_id") + ":" + rg.GetInt("type") + ":" + rg.GetInt("grade"));
			if (row == null)
				return Reply("no sacrifice");
			Guardians(a).Remove(g);
			Pc p = PcOf(a, req);
			Give(p, row.GetInt("result_item1_ref_id"), 1);
			a.user["gold"] = a.user.GetLong("gold") + row.GetLong("gold");
			return Reply("ok", "_pc_inventory", Inventory(p), "_items", p.items, "user_gold", a.user.GetLong("gold"), "_user_achievement", List());
		}

		// require_count of the source item (row keyed by its ref id) make one result item or guardian.
		JsonDic MakeFromItems(Account a, JsonDic req, string table)
		{
			Pc p = PcOf(a, req);
			JsonDic source = FindItem(p.items, req.GetLong("item_uid_to_make"));
			JsonDic row = source == null ? null : RefRow(table, source.GetInt("ref_id"));
			if (row == null || source.GetInt("count") < row.GetInt("require_count"))
				return Reply("not enough material");
			Take(p.items, source.GetLong("item_uid"), row.GetInt("require_count"));
			if (row.ContainsKey("result_guardian_ref_id"))
				return Guardians(a, "ok", List(NewGuardian(a, row.GetInt("result_guardian_ref_id"))), "consumed_items", List(source));
			return Reply("ok", "result_item", Give(p, row.GetInt("result_item_ref_id"), 1), "consumed_items", List(source));
		}

		// The rune leaves the inventory for the guardian's slot (_guardians_equipslot and _items, as the client reads them).
		JsonDic EquipRuneItem(Account a, JsonDic req)
		{
			JsonDic g = Guardian(a, req.GetLong("guardian_uid"));
			Pc p = PcOf(a, req);
			JsonDic rune = FindItem(p.items, req.GetLong("item_uid"));
			if (g == null || rune == null)
				return Reply("no item");
			if (g.GetArray("_guardians_equipslot") == null)
			{
				g["_guardians_equipslot"] = List();
				g["_items"] = List();
			}
			p.items.Remove(rune);
			g.GetArray("_guardians_equipslot").Add(Row("slot_id", req.GetInt("slot_id"), "item_uid", rune["item_uid"]));
			g.GetArray("_items").Add(rune);
			return Reply("ok");
		}
	}
}
