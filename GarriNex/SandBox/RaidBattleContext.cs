/*
 * Keeps the list of raid battle records received from the server, each parsed into a
 * RaidBattleInfo. Add appends one parsed record; Parse merges a batch, looking each entry up by
 * dungeon key and user through FindRaidBattleInfo and appending a new record when none is
 * returned, then bumps revision once per batch.
 */
using TelteLor;
using System.Collections.Generic;
using MiniJSON = TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class RaidBattleContext : BoxedObject
	{
		public List<RaidBattleInfo> raid_battle_info_list = new List<RaidBattleInfo>();
	
		public RaidBattleContext()
		{

		}
		
		public void Clear()
		{
			raid_battle_info_list.Clear();
			
			revision++;
		}
		
		/// <summary>
		/// Returns the most recently appended record, or null when the list is empty.
		/// </summary>
		public RaidBattleInfo GetLastRaidBattleInfo()
		{
			if(raid_battle_info_list.Count > 0)
			{
				return raid_battle_info_list[raid_battle_info_list.Count - 1];	
			}
			
			return null;
		}
		
		public void Add(MiniJSON.JsonDic raid_battle_info_dic)
		{
			RaidBattleInfo info = new RaidBattleInfo();
			info.Parse(raid_battle_info_dic);
			
			raid_battle_info_list.Add(info);
			
			revision++;
		}
		
		public void Parse(List<object> raid_battle_context)
		{
			long dungeon_key = 0;
			int user_uid = 0;
			
			// Each element must be a JsonDic; the foreach cast throws InvalidCastException
			// otherwise.
			foreach(MiniJSON.JsonDic raid_battle_info_dic in raid_battle_context)
			{
				dungeon_key = raid_battle_info_dic.GetLong("dungeon_key");
				user_uid = raid_battle_info_dic.GetInt("user_uid");
				
				RaidBattleInfo info = FindRaidBattleInfo(dungeon_key, user_uid);
				if(info == null)
				{
					info = new RaidBattleInfo();
					raid_battle_info_list.Add(info);
				}
				
				info.Parse(raid_battle_info_dic);
			}
			
			revision++;
		}
		
		public RaidBattleInfo FindRaidBattleInfo(long dungeon_key, int user_uid)
		{	
			return null;
		}
	}
}
