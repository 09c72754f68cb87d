/*
 * Keeps one goblin shop's state, parsed from JSON, together with the set of slots already bought
 * there. Parse resets that set, so bought entries for the new state have to be added after Parse.
 * Parse and AddBoughtInfo both bump revision.
 */
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	// One goblin shop of a character (shop_type 1 normal, 2 rare) and the slots bought in it.
	public class GoblinShop : BoxedObject
	{
		public byte shop_type;
		public int shop_group_id;
		public short opened_slot_index;
		public short refresh_count;
		public DateTime reserved_refresh_time;

		Dictionary<short, GoblinShopBoughtInfo> bought_info = new Dictionary<short, GoblinShopBoughtInfo>();

		public void Parse(JsonDic dic)
		{
			shop_type = (byte)dic.GetInt("shop_type");
			shop_group_id = dic.GetInt("shop_group_id");
			opened_slot_index = (short)dic.GetInt("opened_slot_index");
			refresh_count = (short)dic.GetInt("refresh_count");
			// DateTime.Parse throws FormatException if the text is not a date.
			reserved_refresh_time = DateTime.Parse(dic.GetString("reserved_refresh_time"));
			bought_info.Clear();
			++revision;
		}

		public void AddBoughtInfo(GoblinShopBoughtInfo info)
		{
			// Indexer assignment, so a repeated slot_index overwrites the earlier entry instead of
			// throwing.
			bought_info[info.slot_index] = info;
			++revision;
		}

		public bool IsBoughtItem(short slot_index)
		{
			return bought_info.ContainsKey(slot_index);
		}

		// The shop stays open until its reserved refresh time.
		public bool isOpend()
		{
			return DateTime.UtcNow < reserved_refresh_time;
		}
	}

	public class GoblinShopBoughtInfo
	{
		public byte shop_type;
		public short slot_index;

		public void Parse(JsonDic dic)
		{
			shop_type = (byte)dic.GetInt("shop_type");
			slot_index = (short)dic.GetInt("slot_index");
		}
	}
}
