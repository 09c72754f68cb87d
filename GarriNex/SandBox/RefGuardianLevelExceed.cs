/*
 * Looks up level exceed rows by a string key joining grade, previous max level and guardian type.
 * StartParse empties the map, and MakeNewRecord adds a blank row under its key. The three-argument
 * GetLevelExceedInfo builds that key and passes it to the string overload.
 */
using System.Collections.Generic;

using TelteLor;

namespace GarriNex.SandBox
{
	public class RefGuardianLevelExceed : RefDataTable
	{
        public class RefGuardianLevelExceed_Record : RefDataRecord
        {        
			public int grade;
			public int prev_max_level;
			public int guardian_type;
			public int mat_item_ref_id;
			public int mat_count;
			public int gold;
			public int after_max_level;
        }

		public Dictionary<string, RefGuardianLevelExceed_Record>	_table_data = new Dictionary<string, RefGuardianLevelExceed_Record>();				

		
		public RefGuardianLevelExceed()
		{
		}
		

		public static RefGuardianLevelExceed GetInstance()
        {
            return RefData.GetInstance().GetRefTableData("ref_guardian_level_exceed") as RefGuardianLevelExceed;
        }
		
		public override void StartParse()
		{
			_table_data.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefGuardianLevelExceed_Record new_data = new RefGuardianLevelExceed_Record();
			_table_data.Add(key, new_data);
			return new_data;
		}
		
				
		/// <summary>
		/// Takes a ready-made key, which must match the stored form exactly; a miss returns null.
		/// </summary>
		public RefGuardianLevelExceed_Record GetLevelExceedInfo(string key)
		{			
			RefGuardianLevelExceed_Record found = null;
			if ( _table_data.TryGetValue(key, out found) == false )
				return null;

			return found;
		}				
		/// <summary>
		/// Grade 4, previous max level 60 and type 2 build "4:60:2"; a miss returns null.
		/// </summary>
		public RefGuardianLevelExceed_Record GetLevelExceedInfo(int grade, int prev_max_level, int guardian_type)
		{
			return GetLevelExceedInfo(grade + ":" + prev_max_level + ":" + guardian_type);
		}
	}
}
