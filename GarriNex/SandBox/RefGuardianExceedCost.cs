/*
 * Maps an exceed grade, parsed from the record key, to its cost row. StartParse empties the map,
 * MakeNewRecord adds a blank row, and Get returns the row or null.
 */
using System;
using System.Collections.Generic;

using TelteLor;

namespace GarriNex.SandBox
{
	public class RefGuardianExceedCost : RefDataTable
	{
        public class RefGuardianExceedCost_Record : RefDataRecord
        {           
			public int exceed_grade;
			public int cost;
        }

		Dictionary<int, RefGuardianExceedCost_Record> table_data = new Dictionary<int, RefGuardianExceedCost_Record>();		
		
		public RefGuardianExceedCost() {		
		}
		

		public static RefGuardianExceedCost GetInstance()
        {
            return RefData.GetInstance().GetRefTableData("ref_guardian_exceed_cost") as RefGuardianExceedCost;
        }
		
		public override void StartParse()
		{
			table_data.Clear();			
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefGuardianExceedCost_Record new_data = new RefGuardianExceedCost_Record();
			// Int32.Parse throws on a non-numeric key, and Add throws on a repeated grade.
			table_data.Add(Int32.Parse(key), new_data);
			return new_data;
		}
		
				
		public RefGuardianExceedCost_Record Get(int exceed_grade)
		{
			RefGuardianExceedCost_Record find_table_data = null;
			table_data.TryGetValue(exceed_grade, out find_table_data);
			return find_table_data;
		}				
		
		

	}
}
