/*
 * Keeps one BattleMonsterInfo per slot id, built from battle JSON. Parse skips entries whose
 * monster_ref_id is 0. For a slot already seen it reuses the existing info, so parsing again
 * updates that info in place.
 */
using UnityEngine;
using GarriNex.MainUI;
using GarriNex.SNS;
using TelteLor.MiniJSON;
using System.Collections.Generic;
using TelteLor.UI;

namespace GarriNex.SandBox
{
	public class BattleContext
	{
		public Dictionary<int , BattleMonsterInfo> battle_monster_info_dic = new Dictionary<int, BattleMonsterInfo>();
		
		public BattleContext()
		{
			
		}
		
		public BattleMonsterInfo GetMonsterInfo(int target_index)
		{
			BattleMonsterInfo info = null;
			// An unknown index logs an error and returns null, so callers must check the result.
			if(!battle_monster_info_dic.TryGetValue(target_index,out info))
			{
				Debug.LogError( "invalid monster target index! - target_index : "  + target_index);
				return null;
			}	
			return info;
		}
		
		public void Parse(JsonDic battle_info, int monster_level)
		{
			if(battle_info.GetInt("monster_ref_id") == 0)
				return;
			
			int slot_id = battle_info.GetInt("slot_id");

			BattleMonsterInfo info = null;
			if(!battle_monster_info_dic.TryGetValue(slot_id,out info))
			{
				info =new BattleMonsterInfo();
				battle_monster_info_dic.Add(slot_id,info);
			}
			
			info.Parse(battle_info, monster_level);
		}
	}
}
