/*
 * Stores garrinex growth rows and answers one derived question: the perf_level reached at a type's
 * highest level. MakeNewRecord registers each row and also updates the per-type maximum level
 * taken from the key. GetMaxPerfLevel joins the type with that maximum to find the top row.
 */
using System;
using System.Collections.Generic;

using TelteLor;

namespace GarriNex.SandBox
{
	/// <summary>
	/// Rows are keyed by "garrinex_type:level"; the highest level per type is tracked while rows are
	/// made.
	/// </summary>
	public class RefGuardianGarrinexCurve : RefDataTable
	{
        public class RefGuardianGarrinexCurve_Record : RefDataRecord
        {           
			public int garrinex_type;				
			public int level;
			public int perf_level;
			public int require_exp;
			public int increase_rate_attack;
			public int increase_rate_shield;
        }

		public Dictionary<string, RefGuardianGarrinexCurve_Record>  		_table_data = new Dictionary<string, RefGuardianGarrinexCurve_Record>();		
		/// <summary>
		/// Maps each garrinex_type to the highest level seen in keys so far; it is cleared together
		/// with _table_data.
		/// </summary>
		private Dictionary<int, int > _max_level_map = new Dictionary<int, int>();
		
		public RefGuardianGarrinexCurve()
		{
		}
		

		public static RefGuardianGarrinexCurve GetInstance()
        {
            return RefData.GetInstance().GetRefTableData("ref_guardian_garrinex_curve") as RefGuardianGarrinexCurve;
        }
		
		public override void StartParse()
		{
			_table_data.Clear();			
			_max_level_map.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefGuardianGarrinexCurve_Record new_data = new RefGuardianGarrinexCurve_Record();
			_table_data.Add(key, new_data);

			// The key must hold at least two ':'-separated integers. A missing part throws
			// IndexOutOfRangeException and a non-number throws FormatException. Type and level
			// come from the key, not from the record's fields.
			string[] key_split = key.Split(':');       
            int garrinex_type = Int32.Parse(key_split[0]);
            int level = Int32.Parse(key_split[1]);
            int max_level_find = 0;
            if (_max_level_map.TryGetValue(garrinex_type, out max_level_find) == false)
            {
                _max_level_map.Add(garrinex_type, level);
            }
            else
            {
                // Keys "1:1", "1:5" and "1:3" leave 5 for type 1; Remove followed by Add replaces
                // the smaller value.
                if (max_level_find < level)
                {
                    _max_level_map.Remove(garrinex_type);
                    _max_level_map.Add(garrinex_type, level);
                }
            }
			return new_data;
		}
		private int GetMaxLevel(int garrinex_type)
		{
			// TryGetValue writes 0 to return_level on a miss, so an unknown type returns 0.
			int return_level = -1;
            _max_level_map.TryGetValue(garrinex_type, out return_level);
            return return_level;
		}
		
		/// <summary>
		/// Type 2 with maximum level 30 reads "2:30". For a type with no rows, the key "2:0" is
		/// tried, and the method throws unless such a row exists.
		/// </summary>
		public int GetMaxPerfLevel(int garrinex_type)
		{
			RefGuardianGarrinexCurve_Record find = null;
            if (_table_data.TryGetValue(garrinex_type + ":" + GetMaxLevel(garrinex_type), out find) == false)
            {
                throw new Exception("invalid garrinex_type - required garrinex_type : " + garrinex_type);
            }

            return find.perf_level;
		}
		
	}
}
