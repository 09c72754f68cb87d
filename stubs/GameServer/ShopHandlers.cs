// The game server's plain stand-in: the shop messages (reference shop, goblin shop, niche coin, contents shop, private shop).
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		void AddShopHandlers()
		{
			handlers["buy_ref_shop_item_req"] = BuyRefShopItem;
			handlers["reload_user_shop_bought_info_req"] = (a, r) => Reply("ok", "_user_shop_bought_info", List());
			handlers["buy_contents_shop_item_req"] = BuyContentsShopItem;
			handlers["load_pc_goblin_shop_req"] = (a, r) => Goblin(a, "ok");
			handlers["buy_goblin_shop_item_req"] = BuyGoblinShopItem;
			handlers["open_goblin_shop_slot_req"] = (a, r) => GoblinPay(a, "ref_goblin_shop_open_slot", r.GetInt("shop_type") + ":" + r.GetInt("slot_index"), "requirement_type", "requirement_value", "opened_slot_index", r.GetInt("slot_index"));
			handlers["refresh_goblin_shop_req"] = (a, r) => GoblinPay(a, "ref_goblin_shop_refresh", r.GetInt("shop_type") + ":" + Goblin(a).GetInt("refresh_count"), "coin_type", "coin_value", "refresh_count", Goblin(a).GetInt("refresh_count") + 1);
			handlers["buy_niche_coin_req"] = BuyNicheCoin;
			handlers["load_pc_private_shop_req"] = (a, r) => Reply("ok", "_pc_private_shop", Slots(PrivateShop(a, r, "shop"), PrivateShop(a, r, "shop").Count), "_items", PrivateShop(a, r, "shop"));
			handlers["load_pc_private_shop_buyback_req"] = (a, r) => Reply("ok", "_pc_private_shop_buyback", Slots(PrivateShop(a, r, "buyback"), PrivateShop(a, r, "buyback").Count), "_items", PrivateShop(a, r, "buyback"));
			handlers["renew_private_shop_item_req"] = (a, r) => { State(a, "private_shop:" + r.GetInt("pc_uid")).Remove("shop"); PrivateShop(a, r, "shop"); return Reply("ok"); };
			handlers["buy_private_shop_item_req"] = BuyPrivateShopItem;
			handlers["sell_private_shop_item_req"] = (a, r) => SellPrivateShopItem(a, r, false);
			handlers["sell_private_shop_item_v1_req"] = (a, r) => SellPrivateShopItem(a, r, true);
		}

		// Coin types: 10 (or 2) gold, 30 (or 1) ruby, 70 friendship points.
		static string Coin(int type)
		{
			return type == 30 || type == 1 ? "cash" : type == 70 ? "friendship_point" : "gold";
		}

		JsonDic Bought(Account a, params object[] kv)
		{
			JsonDic reply = Reply("ok", kv);
			reply["bought_result"] = Row("cash", a.user.GetLong("cash"), "gold", a.user.GetLong("gold"));
			reply["_user_game"] = a.user;
			return reply;
		}

		// Both client forms read the same reply: bought_result and _items (first form), _user_game (V2).
		// A product of ref_shop_premium (the V2 shop) is paid in its coin and is an item or a guardian.
		JsonDic BuyRefShopItem(Account a, JsonDic req)
		{
			JsonDic product = RefRow("ref_shop_info", req.GetInt("product_ref_id"));
			JsonDic premium = RefRow("ref_shop_premium", req.GetInt("product_ref_id"));
			if (product == null && premium != null)
			{
				if (!Spend(a, Coin(premium.GetInt("coin_type")), premium.GetLong("price")))
					return Reply("not enough money");
				int target = premium.GetInt("product_target_ref_id");
				List<object> got = List();
				for (int i = 0; i < premium.GetInt("count") && RefRow("ref_items", target) == null; i++)
					got.Add(NewGuardian(a, target));
				if (RefRow("ref_items", target) != null)
					return Bought(a, "_items", List(Give(PcOf(a, req), target, premium.GetInt("count"))), "package_item", List(), "_user_event_shop", List(), "_user_shop_bought_info", List());
				return Bought(a, "_guardians", got, "package_item", List(), "_user_event_shop", List(), "_user_shop_bought_info", List());
			}
			if (product == null)
				return Reply("invalid product");
			if (a.user.GetLong("gold") < product.GetInt("cost_coin") || !Spend(a, "cash", product.GetInt("cost_cash")))
				return Reply("not enough money");
			Spend(a, "gold", product.GetInt("cost_coin"));
			JsonDic gi = Give(PcOf(a, req), product.GetInt("item_ref_id"), product.GetInt("count"));
			return Bought(a, "_items", List(gi), "package_item", List(), "_user_event_shop", List(), "_user_shop_bought_info", List());
		}

		// The time service of the product runs from now for its hours, at the ratio in param1.
		JsonDic BuyContentsShopItem(Account a, JsonDic req)
		{
			JsonDic product = RefRow("ref_contents_shop", req.GetInt("product_ref_id"));
			if (product == null)
				return Reply("invalid product");
			if (a.user.GetLong("gold") < product.GetInt("cost_coin") || !Spend(a, "cash", product.GetInt("cost_cash")))
				return Reply("not enough money");
			Spend(a, "gold", product.GetInt("cost_coin"));
			JsonDic ts = RefRow("ref_time_service", product.GetInt("time_service_ref_id"));
			JsonDic service = Row("user_uid", a.user.GetInt("user_uid"), "service_type", ts.GetInt("category"), "ratio", double.Parse(ts.GetString("param1")),
				"expired_date", DateTime.UtcNow.AddHours(ts.GetInt("hour")).ToString("yyyy-MM-dd HH:mm:ss"));
			State(a, "time_service")[ts.GetString("category")] = service;
			return Bought(a, "_user_time_service", Values(State(a, "time_service")));
		}

		// One goblin shop (type 1, product group 1) per account, and the slots bought in it.
		JsonDic Goblin(Account a)
		{
			JsonDic s = State(a, "goblin_shop");
			if (!s.ContainsKey("shop_type"))
			{
				s["shop_type"] = 1; s["shop_group_id"] = 1; s["opened_slot_index"] = 1; s["refresh_count"] = 0;
				s["reserved_refresh_time"] = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
				s["bought"] = List();
			}
			return s;
		}

		JsonDic Goblin(Account a, string result)
		{
			JsonDic s = Goblin(a);
			JsonDic shop = Copy(s);
			shop.Remove("bought");
			return Reply(result, "_pc_goblin_shop_product_group", List(shop), "_pc_goblin_shop_bought_info", s.GetArray("bought"), "_user_game", a.user);
		}

		JsonDic BuyGoblinShopItem(Account a, JsonDic req)
		{
			JsonDic product = RefRow("ref_goblin_shop_product", req.GetInt("group_id") + ":" + req.GetInt("slot_index"));
			if (product == null)
				return Reply("invalid product");
			int coin_type = product.GetInt("normal_coin_type");
			JsonDic item = RefRow("ref_items", product.GetInt("product_id"));
			string price_key = coin_type == 30 ? "buy_cash" : coin_type == 70 ? "buy_friendship_point" : "buy_gold";
			long price = (long)(item.GetInt(price_key) * product.GetDouble("normal_price_percent") * 0.01 + 0.5) * product.GetInt("count");
			if (!Spend(a, Coin(coin_type), price))
				return Reply("not enough money");
			JsonDic gi = Give(PcOf(a, req), product.GetInt("product_id"), product.GetInt("count"));
			JsonDic info = Row("shop_type", req.GetInt("shop_type"), "slot_index", req.GetInt("slot_index"));
			Goblin(a).GetArray("bought").Add(info);
			return Reply("ok", "_items", List(gi), "_pc_goblin_shop_bought_info", List(info), "_user_game", a.user);
		}

		// Opening a slot or refreshing: the price of the reference row, then the shop's new value.
		JsonDic GoblinPay(Account a, string table, string key, string type_col, string value_col, string field, int value)
		{
			JsonDic row = RefRow(table, key);
			if (row == null)
				return Reply("invalid slot");
			if (!Spend(a, Coin(row.GetInt(type_col)), row.GetLong(value_col)))
				return Reply("not enough money");
			Goblin(a)[field] = value;
			if (field == "refresh_count")
				Goblin(a).GetArray("bought").Clear();
			return Goblin(a, "ok");
		}

		// The missing coins, paid in the other coin at the rate of ref_shop_niche (rounded up).
		JsonDic BuyNicheCoin(Account a, JsonDic req)
		{
			JsonDic row = RefRow("ref_shop_niche", req.GetInt("coin_type") + ":" + req.GetInt("coin_type_to_pay"));
			if (row == null)
				return Reply("invalid coin");
			long remain = req.GetLong("remain_coin");
			if (!Spend(a, Coin(req.GetInt("coin_type_to_pay")), (long)Math.Ceiling(remain * row.GetDouble("coin_value_per_one"))))
				return Reply("not enough money");
			string coin = Coin(req.GetInt("coin_type"));
			a.user[coin] = a.user.GetLong(coin) + remain;
			return Reply("ok", "_user_game", a.user);
		}

		// The private shop sells one of each consumable of ref_items; what is sold goes to the buyback list.
		List<object> PrivateShop(Account a, JsonDic req, string list)
		{
			JsonDic s = State(a, "private_shop:" + req.GetInt("pc_uid"));
			if (!s.ContainsKey("shop"))
			{
				s["shop"] = List();
				if (!s.ContainsKey("buyback"))
					s["buyback"] = List();
				foreach (JsonDic item in Table("ref_items"))
					if (item.GetInt("type") == 11)
						s.GetArray("shop").Add(Row("item_uid", NewUid(), "ref_id", item.GetInt("ref_id"), "count", 1, "exp", 0, "enchanted_level", 0, "enchanted_count", 0, "max_enchantable_level", 0));
			}
			return s.GetArray(list);
		}

		// Mode 1 buys from the shop at buy_gold, mode 2 buys back at the sold price (coin_based_value).
		JsonDic BuyPrivateShopItem(Account a, JsonDic req)
		{
			bool buyback = req.GetInt("buy_mode") == 2;
			List<object> from = PrivateShop(a, req, buyback ? "buyback" : "shop");
			JsonDic gi = FindItem(from, req.GetLong("item_uid"));
			if (gi == null)
				return Reply("no item");
			long price = RefRow("ref_items", gi.GetInt("ref_id")).GetInt(buyback ? "coin_based_value" : "buy_gold") * gi.GetInt("count");
			if (!Spend(a, "gold", price))
				return Reply("not enough money");
			from.Remove(gi);
			Pc p = PcOf(a, req);
			JsonDic stack = FindItem(p.items, Give(p, gi.GetInt("ref_id"), gi.GetInt("count")).GetLong("item_uid"));
			if (stack.GetInt("count") == gi.GetInt("count"))
				stack["item_uid"] = gi["item_uid"];
			return Reply("ok", "bought_result", Row("coin", price, "cash", 0));
		}

		// Sold at coin_based_value each. The first form answers the sold count, V1 the item as it is left.
		JsonDic SellPrivateShopItem(Account a, JsonDic req, bool v1)
		{
			int count = req.GetInt("count");
			JsonDic gi = Take(PcOf(a, req).items, req.GetLong("item_uid"), count);
			if (gi == null)
				return Reply("no item");
			long coin = RefRow("ref_items", gi.GetInt("ref_id")).GetInt("coin_based_value") * count;
			a.user["gold"] = a.user.GetLong("gold") + coin;
			JsonDic sold = Copy(gi);
			sold["item_uid"] = NewUid();
			sold["count"] = count;
			PrivateShop(a, req, "buyback").Add(sold);
			return Reply("ok", "sold_result", Row("coin", coin, "cash", 0), "_items", List(v1 ? gi : sold));
		}
	}
}
