/*
 * Reference table of achievement steps keyed by "id:sequence" strings. StartParse empties the
 * table, MakeNewRecord creates and registers an empty record for each row key, and GetRefData
 * rebuilds the key from id and sequence to find a record.
 */
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefAchievement : RefDataTable 
	{
		public class RefAchievement_Record : RefDataRecord
		{	
			// no table column
			public int achievement_ref_id;	// key 1. ex> 100, 200, 300
			public int sequence;			// key 2. ex> 1, 2, 3

			// table column
			public int goal_count;
			public int reward_type;
			public int reward_param1;
			public int reward_param2;
			public int reward_param3;
		}
		
		// list
		public Dictionary<string, RefAchievement_Record> _table_data = new Dictionary<string, RefAchievement_Record>();
		
		public RefAchievement()
		{
			
		}
		
		public override void StartParse()
		{
			_table_data.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefAchievement_Record rd = new RefAchievement_Record();
			// A duplicate key makes Dictionary.Add throw.
			_table_data.Add( key, rd);
			
			return rd;
		}
		
		// access method
		public RefAchievement_Record GetRefData(int id, int sequence)
		{
			RefAchievement_Record found = null;	
			// Example: id 200 and sequence 3 look up "200:3"; a miss is logged and returns null.
			if( _table_data.TryGetValue(id + ":" + sequence, out found) == false )
			{
				UnityEngine.Debug.LogError("can't find ref data: " + id + ":" + sequence);
				return null;
			}			
			
			return found;
		}
		
		/// <summary>
		/// Exposes the live dictionary, not a copy.
		/// </summary>
		public Dictionary<string, RefAchievement_Record> table
		{
			get {
				return _table_data;
			}
		}

		public static RefAchievement GetInstance()
		{
			return (RefAchievement)RefData.GetInstance().GetRefTableData("ref_achievement");
		}
	}
}
