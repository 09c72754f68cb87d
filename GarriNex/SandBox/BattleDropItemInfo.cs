/*
 * Matches battle drop entries to item uids by position and keeps one GameItem for each matched
 * position.
 */
using UnityEngine;
using TelteLor.MiniJSON;
using GarriNex.SNS;
using TelteLor.UI;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class BattleDropItemInfo : BoxedObject
	{
		public Dictionary<int, GameItem> drop_items = new Dictionary<int, GameItem>();

		public void Parse(List<object> drop_item_info, List<long> item_uid_in_this_battle)
		{
			for(int i = 0;i < item_uid_in_this_battle.Count;i++)
			{
				long item_uid = item_uid_in_this_battle[i];
				if(0 == item_uid)
				{
					continue;
				}

				// Every entry is cast to JsonDic, so an entry of another type throws
				// InvalidCastException.
				foreach(object entry in drop_item_info)
				{
					JsonDic dropped_item = (JsonDic)entry;

					long item_uid_from_result = dropped_item.GetLong("item_uid");
					if(item_uid_from_result == item_uid)
					{
						GameItem game_item = null;
						// Keys are positions in item_uid_in_this_battle, not uids: with uids [0,
						// 77] and a drop entry for 77, the item lands at key 1. Positions not
						// matched in this call keep their earlier items.
						if(!drop_items.TryGetValue(i, out game_item))
						{
							game_item = new GameItem();
							game_item.Parse(dropped_item);
							drop_items.Add(i, game_item);
						}
						else
						{
							game_item.Parse(dropped_item);
						}
					}
				}
			}
			// The inherited revision goes up once per call, even when nothing matched.
			revision++;
		}
	}
}
