/*
 * Holds raid reward rows keyed by the raw row key string, with no lookup method, so callers read
 * _table_data directly.
 */
using System.Collections.Generic;
using TelteLor;


namespace GarriNex.SandBox
{
	public class RefRaidReward : RefDataTable
	{
		public Dictionary<string, RefRaidReward_Record>	_table_data			= new Dictionary<string, RefRaidReward_Record>();

		public RefRaidReward()
		{
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord( string key )
		{
			RefRaidReward_Record new_record = new RefRaidReward_Record();
			// Dictionary.Add throws if a key repeats within one load; StartParse empties the table
			// first so a reload starts clean.
			_table_data.Add( key, new_record );
			return new_record;
		}

		public class RefRaidReward_Record : RefDataRecord	
		{										
			public int		map_ref_id; 		
			public int		monster_type; 		/*	1 : 일반몬스터, 2 : 엘리트몬스터, 3 : 보스몬스터*/
			public int		top_item_grade; 		
			public int		top_item_type; 
			public int		loot_count_4; 		
			public int		loot_count_3; 		
			public int		loot_count_2; 		
			public int		loot_count_1; 		
		}
	}
}
