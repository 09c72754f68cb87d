// The game server's plain stand-in: content messages (stages, PvP, raid, challenge, skills, friends, quests, mail); shared helpers here.
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		readonly Dictionary<string, JsonDic> content = new Dictionary<string, JsonDic>();

		void AddContentHandlers()
		{
			AddStageHandlers();
			AddBattleHandlers();
			AddSkillHandlers();
			AddSocialHandlers();
			AddAccountHandlers();
		}

		// The content state of an account (cleared maps, constraints, pvp, quests, mail…), one JsonDic per name.
		public JsonDic State(Account a, string name)
		{
			lock (content)
			{
				JsonDic all;
				if (!content.TryGetValue(a.account_id, out all))
					content[a.account_id] = all = new JsonDic();
				if (!all.ContainsKey(name))
					all[name] = new JsonDic();
				return (JsonDic)all[name];
			}
		}

		JsonDic RefRow(string table, object key)
		{
			foreach (JsonDic row in Table(table))
				if (row.GetString("_key") == key.ToString())
					return row;
			return null;
		}

		int ConfigInt(string key)
		{
			JsonDic row = RefRow("ref_config", key);
			return row == null ? 0 : int.Parse(row.GetString("value"));
		}

		static List<object> Values(JsonDic d)
		{
			return new List<object>(d.Values);
		}

		// Takes cash (cost_type 1, CurrencyType.Diamond) or gold; false when there is not enough.
		static bool Pay(Account a, int cost_type, long cost)
		{
			string key = cost_type == 1 ? "cash" : "gold";
			if (a.user.GetLong(key) < cost)
				return false;
			a.user[key] = a.user.GetLong(key) - cost;
			return true;
		}

		// Removes one of an inventory item; null when the pc holds none.
		static JsonDic TakeItem(Pc p, long item_uid)
		{
			foreach (JsonDic gi in p.items)
			{
				if (gi.GetLong("item_uid") != item_uid)
					continue;
				gi["count"] = gi.GetInt("count") - 1;
				if (gi.GetInt("count") <= 0)
					p.items.Remove(gi);
				return gi;
			}
			return null;
		}

		// Exp added to the pc, the level and skill points raised from ref_pc_level.
		void AddExp(Pc p, long exp)
		{
			p.pc["exp"] = p.pc.GetLong("exp") + exp;
			JsonDic next;
			while ((next = LevelRow(p.pc.GetInt("class_type"), p.pc.GetInt("level") + 1)).ContainsKey("exp") && next.GetLong("exp") <= p.pc.GetLong("exp"))
			{
				p.pc["level"] = next.GetInt("level");
				p.pc["passive_skill_point"] = p.pc.GetInt("passive_skill_point") + 1;
			}
		}
	}
}
