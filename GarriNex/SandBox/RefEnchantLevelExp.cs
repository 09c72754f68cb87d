/*
 * Holds enchant level experience rows keyed by their raw string key. The rows are filled through
 * the StartParse and MakeNewRecord cycle and reached through GetInstance by table name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefEnchantLevelExp : RefDataTable
	{
		public Dictionary<string, RefEnchantLevelExp_Record> _table_data = new Dictionary<string, RefEnchantLevelExp_Record>();
		public RefEnchantLevelExp(){ }
	    public static RefEnchantLevelExp GetInstance()
	    {
			return RefData.GetInstance().GetRefTableData("ref_enchant_level_exp") as RefEnchantLevelExp;
	    }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefEnchantLevelExp_Record row = new RefEnchantLevelExp_Record();
	        // A repeated key makes Dictionary.Add throw, so each string key must be unique within
	        // one parse.
	        _table_data.Add(key, row);
	        return row;
	    }
        public class RefEnchantLevelExp_Record : RefDataRecord
        {
            public int garrinex_type;
	        public int level;
	        public int exp;
        }
    }
}
