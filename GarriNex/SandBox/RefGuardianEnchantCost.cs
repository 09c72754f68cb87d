/*
 * Looks up enchant cost rows by grade and enchant level joined into one string key. Records are
 * registered under whatever keys MakeNewRecord receives, so Get hits only when those keys use the
 * same "grade:enchant_level" form.
 */
using System.Collections.Generic;

using TelteLor;

namespace GarriNex.SandBox
{
	public class RefGuardianEnchantCost : RefDataTable
	{
        public class RefGuardianEnchantCost_Record : RefDataRecord
        {           
			public int grade;
			public int enchant_level;
			public int cost;
		}

		
		private Dictionary<string, RefGuardianEnchantCost_Record> 		table_data = new Dictionary<string, RefGuardianEnchantCost_Record>();		
		
		public RefGuardianEnchantCost()
		{
		}
		

		public static RefGuardianEnchantCost GetInstance()
		{
			return RefData.GetInstance().GetRefTableData("ref_guardian_enchant_cost") as RefGuardianEnchantCost;
		}
		
		public override void StartParse()
		{
			table_data.Clear();			
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefGuardianEnchantCost_Record new_data = new RefGuardianEnchantCost_Record();
			table_data.Add(key, new_data);
			return new_data;
		}
		
				
		public RefGuardianEnchantCost_Record Get(int grade, int enchant_level)
		{
			// Grade 4 and level 7 give "4:7"; a miss returns null without logging.
			string find_key = grade + ":" + enchant_level;
			RefGuardianEnchantCost_Record find_table_data = null;
			table_data.TryGetValue(find_key, out find_table_data);
			return find_table_data;
		
		}				
		
		

	}
}
