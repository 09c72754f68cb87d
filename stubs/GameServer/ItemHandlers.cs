// The game server's plain stand-in: inventory and storage messages, and the item helpers the smithy, guardian and shop handlers share.
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		void AddItemHandlers()
		{
			handlers["equip_item_req"] = EquipItem;
			handlers["unequip_item_req"] = (a, r) => Unequip(PcOf(a, r), r.GetInt("slot_id"));
			handlers["load_user_storage_req"] = (a, r) => Reply("ok", "_user_storage", Slots(StorageOf(a), a.user.GetInt("storage_size")), "_items", StorageOf(a));
			handlers["store_item_req"] = (a, r) => Move(PcOf(a, r).items, StorageOf(a), r.GetLong("item_uid"));
			handlers["withdraw_item_req"] = (a, r) => Move(StorageOf(a), PcOf(a, r).items, r.GetLong("item_uid"));
			handlers["break_item_req"] = (a, r) => Take(r.GetInt("storage_type") == 2 ? StorageOf(a) : PcOf(a, r).items, r.GetLong("item_uid"), 0) == null ? Reply("no item") : Reply("ok");
			handlers["use_potion_req"] = UsePotion;
			handlers["use_exp_item_req"] = UseExpItem;
			handlers["open_chest_req"] = OpenChest;
			handlers["open_chest_v1_req"] = OpenChestV1;
			handlers["open_chest_v2_req"] = OpenChestV1;
			handlers["extend_slot_of_user_storage_req"] = (a, r) => Extend(a, "cash_for_extending_slot_of_storage", a.user, "storage_size");
			handlers["extend_slot_of_pc_inventory_req"] = (a, r) => Extend(a, "cash_for_extending_slot_of_inventory", PcOf(a, r).pc, "inventory_size");
			handlers["extend_slot_of_user_guardian_req"] = (a, r) => Extend(a, "cash_for_extending_slot_of_guardian", a.user, "guardian_slot_count");
			handlers["use_time_service_item_req"] = UseTimeServiceItem;
			AddSmithyHandlers();
			AddGuardianHandlers();
			AddShopHandlers();
		}

		List<object> StorageOf(Account a)
		{
			JsonDic s = State(a, "storage");
			if (!s.ContainsKey("items"))
				s["items"] = List();
			return s.GetArray("items");
		}

		// For requests that name no character: the current one.
		static Pc Cur(Account a)
		{
			return a.pcs[a.user.GetInt("current_pc_uid")];
		}

		static List<object> Slots(List<object> items, int size)
		{
			List<object> rows = new List<object>();
			for (int i = 0; i < size; i++)
				rows.Add(Row("slot_id", i, "item_uid", i < items.Count ? ((JsonDic)items[i]).GetLong("item_uid") : 0L));
			return rows;
		}

		static JsonDic Copy(JsonDic d)
		{
			JsonDic c = new JsonDic();
			foreach (KeyValuePair<string, object> kv in d)
				c[kv.Key] = kv.Value;
			return c;
		}

		static JsonDic FindItem(List<object> items, long item_uid)
		{
			foreach (JsonDic gi in items)
				if (gi.GetLong("item_uid") == item_uid)
					return gi;
			return null;
		}

		// Takes count of the item (0: all of it); the item as it is left, its count 0 when it is gone.
		static JsonDic Take(List<object> items, long item_uid, int count)
		{
			JsonDic gi = FindItem(items, item_uid);
			if (gi == null)
				return null;
			int left = count == 0 ? 0 : gi.GetInt("count") - count;
			gi["count"] = left;
			if (left <= 0)
				items.Remove(gi);
			return gi;
		}

		// Adds to a stack of the same item with room, else a new item (own: the item itself); the item as the client keeps it.
		JsonDic Give(Pc p, int ref_id, int count, JsonDic own = null)
		{
			JsonDic item = RefRow("ref_items", ref_id);
			int stack = item.GetInt("stackable_amount");
			foreach (JsonDic gi in p.items)
			{
				if (stack > 1 && gi.GetInt("ref_id") == ref_id && gi.GetInt("count") + count <= stack)
				{
					gi["count"] = gi.GetInt("count") + count;
					return gi;
				}
			}
			JsonDic added = own ?? Row("item_uid", NewUid(), "ref_id", ref_id, "count", count, "exp", 0, "enchanted_level", 0,
				"enchanted_count", 0, "max_enchantable_level", item.GetInt("max_enchantable_level"));
			p.items.Add(added);
			return added;
		}

		// Pays price of what ("gold", "cash", "friendship_point"); false when there is not enough.
		static bool Spend(Account a, string what, long price)
		{
			if (a.user.GetLong(what) < price)
				return false;
			a.user[what] = a.user.GetLong(what) - price;
			return true;
		}

		static JsonDic Move(List<object> from, List<object> to, long item_uid)
		{
			JsonDic gi = FindItem(from, item_uid);
			if (gi == null)
				return Reply("no item");
			from.Remove(gi);
			to.Add(gi);
			return Reply("ok");
		}

		JsonDic EquipItem(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic gi = FindItem(p.items, req.GetLong("item_uid"));
			if (gi == null)
				return Reply("no item");
			int slot_id = RefRow("ref_items", gi.GetInt("ref_id")).GetInt("type");
			Unequip(p, slot_id);
			p.items.Remove(gi);
			p.equip_items.Add(gi);
			p.equipslot.Add(Row("slot_id", slot_id, "item_uid", gi["item_uid"]));
			return Reply("ok");
		}

		static JsonDic Unequip(Pc p, int slot_id)
		{
			foreach (JsonDic slot in p.equipslot)
			{
				if (slot.GetInt("slot_id") != slot_id)
					continue;
				p.equipslot.Remove(slot);
				Move(p.equip_items, p.items, slot.GetLong("item_uid"));
				return Reply("ok");
			}
			return Reply("empty slot");
		}

		// Property 3 adds energy, 4 rp; the rest act in battle.
		JsonDic UsePotion(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic gi = Take(p.items, req.GetLong("item_uid"), 1);
			if (gi == null)
				return Reply("no item");
			JsonDic item = RefRow("ref_items", gi.GetInt("ref_id"));
			string what = item.GetInt("property") == 3 ? "energy" : item.GetInt("property") == 4 ? "rp" : null;
			if (what != null)
				p.pc[what] = p.pc.GetInt(what) + item.GetInt("property_value");
			return Reply("ok", "_items", List(gi), "result_energy", Row("energy", p.pc.GetInt("energy"), "rp", p.pc.GetInt("rp")), "_pc", p.pc);
		}

		// property_value is the exp it gives; the level follows the class's curve.
		JsonDic UseExpItem(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic gi = Take(p.items, req.GetLong("item_uid"), 1);
			if (gi == null)
				return Reply("no item");
			long exp = p.pc.GetLong("exp") + RefRow("ref_items", gi.GetInt("ref_id")).GetInt("property_value");
			p.pc["exp"] = exp;
			foreach (JsonDic row in Table("ref_pc_level"))
				if (row.GetInt("class_type") == p.pc.GetInt("class_type") && row.GetLong("exp") <= exp && row.GetInt("level") > p.pc.GetInt("level"))
					p.pc["level"] = row.GetInt("level");
			return Reply("ok", "_pc", p.pc, "_user_achievement", List());
		}

		// A chest holds one of the item whose ref id is its property_value; a key, when given, is used up too.
		JsonDic OpenChest(Account a, JsonDic req)
		{
			Pc p = PcOf(a, req);
			JsonDic chest = FindItem(p.items, req.GetLong("item_uid_chest"));
			if (chest == null)
				return Reply("no item");
			Take(p.items, chest.GetLong("item_uid"), 1);
			Take(p.items, req.GetLong("item_uid_key"), 1);
			JsonDic dropped = Give(p, RefRow("ref_items", chest.GetInt("ref_id")).GetInt("property_value"), 1);
			return Reply("ok", "_items", List(dropped), "_user_achievement", List());
		}

		// The renewal_drop forms: what dropped is added to the inventory as it is (count dropped), no currency.
		JsonDic OpenChestV1(Account a, JsonDic req)
		{
			JsonDic reply = OpenChest(a, req);
			if (reply.GetString("result") != "ok")
				return reply;
			JsonDic dropped = Copy((JsonDic)reply.GetArray("_items")[0]);
			dropped["count"] = 1;
			return Reply("ok", "dropped_item_list", List(dropped), "gold", 0, "cash", 0, "friendship_point", 0, "_user_achievement", List());
		}

		// A TIME_SERVICE_ITEM (type 14) starts the ref_time_service row its property_value names, as the contents shop does;
		// the account keeps one service per service type.
		JsonDic UseTimeServiceItem(Account a, JsonDic req)
		{
			Pc p = Cur(a);
			JsonDic gi = FindItem(p.items, req.GetLong("_item_uid"));
			if (gi == null)
				return Reply("no item");
			JsonDic item = RefRow("ref_items", gi.GetInt("ref_id"));
			JsonDic ts = RefRow("ref_time_service", item.GetInt("property_value"));
			if (item.GetInt("type") != 14 || ts == null)
				return Reply("invalid item");
			Take(p.items, gi.GetLong("item_uid"), 1);
			State(a, "time_service")[ts.GetString("category")] = Row("user_uid", a.user.GetInt("user_uid"), "service_type", ts.GetInt("category"),
				"ratio", double.Parse(ts.GetString("param1")), "expired_date", DateTime.UtcNow.AddHours(ts.GetInt("hour")).ToString("yyyy-MM-dd HH:mm:ss"));
			return Reply("ok", "_user_time_service", Values(State(a, "time_service")));
		}

		// One slot (or the given count) more for the cash the reference config asks.
		JsonDic Extend(Account a, string price_key, JsonDic owner, string size_key, int count = 1)
		{
			if (!Spend(a, "cash", ConfigInt(price_key)))
				return Reply("not enough money");
			owner[size_key] = owner.GetInt(size_key) + count;
			return Reply("ok", "cash", a.user.GetLong("cash"), size_key, owner.GetInt(size_key));
		}
	}
}
