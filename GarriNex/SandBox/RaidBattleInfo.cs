/*
 * Holds one raid battle record parsed from server JSON and resolves its map and that map's monster
 * from the reference tables.
 */
using TelteLor;
using MiniJSON = TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class RaidBattleInfo : BoxedObject
	{
		public RefMap.RefMap_Record ref_map_data;
		public RefMonster.RefMonster_Record ref_monster_data;
		
		public sec_int user_uid = 0;
		public sec_int map_ref_id = 0;
		public sec_int monster_level = 0;
		public sec_string start_time = "";
		public sec_string finish_time = "";
		public sec_byte cleared = 0;
		public sec_int reward_item_ref_id = 0;

		public RaidBattleInfo()
		{
		}
		
		/// <summary>
		/// The dungeon id is the decimal text of user_uid.
		/// </summary>
		public string GetDungeonId()
		{
			return "" + user_uid;
		}
		
		/// <summary>
		/// Resets every scalar and reference field to its default and bumps revision.
		/// </summary>
		public void Clear()
		{
			user_uid = 0;
			map_ref_id = 0;
			monster_level = 0;
			start_time = "";
			finish_time = "";
			cleared = 0;
			reward_item_ref_id = 0;
			
			ref_map_data = null;
			ref_monster_data = null;
			
			revision++;
		}
		
		/// <summary>
		/// The map is looked up only for a nonzero map_ref_id, and the monster only when a map
		/// record exists with a nonzero monster_ref_id; a failed lookup is logged and the field
		/// holds the null result.
		/// </summary>
		public void Parse(MiniJSON.JsonDic raid_battle_info)
		{
			user_uid = raid_battle_info.GetInt("user_uid");
			map_ref_id = raid_battle_info.GetInt("map_ref_id");
			monster_level = raid_battle_info.GetInt("monster_level");
			start_time = raid_battle_info.GetString("start_time");
			finish_time = raid_battle_info.GetString("finish_time");
			cleared = (byte)raid_battle_info.GetInt("cleared");
			reward_item_ref_id = raid_battle_info.GetInt("reward_item_ref_id");

			if(map_ref_id != 0)
			{
				ref_map_data = RefMap.GetInstance().GetMap((int)map_ref_id);
				if(ref_map_data == null)
				{
					UnityEngine.Debug.LogError("there is no map data, map_ref_id : " + map_ref_id);
				}
			}
			
			if(ref_map_data != null && ref_map_data.monster_ref_id != 0)
			{
				ref_monster_data = RefMonster.GetMonster(ref_map_data.monster_ref_id);
				if(ref_monster_data == null)
				{
					UnityEngine.Debug.LogError("there is no monster data, monster_ref_id : " + ref_map_data.monster_ref_id);
				}
			}

			revision++;
		}
	}
}
