/*
 * Maps an integer enchant level to its material count and gold row. StartParse empties the map,
 * MakeNewRecord parses the key as the level, and Get looks the level up.
 */
using System;
using System.Collections.Generic;

using TelteLor;

namespace GarriNex.SandBox
{
	public class RefGuardianEnchant : RefDataTable
	{
        public class RefGuardianEnchant_Record : RefDataRecord
        {           
			public int enchant_level;				
			public int material_count;
			public int gold;
        }

		Dictionary<int, RefGuardianEnchant_Record> 		table_data = new Dictionary<int, RefGuardianEnchant_Record>();		
		
		public RefGuardianEnchant()
		{
		}
		

		public static RefGuardianEnchant GetInstance()
        {
            return RefData.GetInstance().GetRefTableData("ref_guardian_enchant") as RefGuardianEnchant;
        }
		
		public override void StartParse()
		{
			table_data.Clear();			
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefGuardianEnchant_Record new_data = new RefGuardianEnchant_Record();
			// Int32.Parse throws on a non-numeric key; Add throws on a repeated level.
			table_data.Add(Int32.Parse(key), new_data);
			return new_data;
		}
		
				
		/// <summary>
		/// Returns null for a level with no row.
		/// </summary>
		public RefGuardianEnchant_Record Get(int enchant_level)
		{
			RefGuardianEnchant_Record find_table_data = null;
			table_data.TryGetValue(enchant_level, out find_table_data);
			return find_table_data;
		}				
	}
}
