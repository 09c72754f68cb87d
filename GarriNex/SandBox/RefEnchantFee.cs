/*
 * Holds enchant fee rows keyed by their raw string key: StartParse clears the dictionary and
 * MakeNewRecord adds one blank record per key, so a repeated key makes Dictionary.Add throw. There
 * is no lookup helper here; readers use _table_data directly.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefEnchantFee : RefDataTable
	{
		public Dictionary<string, RefEnchantFee_Record> _table_data = new Dictionary<string, RefEnchantFee_Record>();
		public RefEnchantFee(){ }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefEnchantFee_Record row = new RefEnchantFee_Record();
	        _table_data.Add(key, row);
	        return row;
	    }
        public class RefEnchantFee_Record : RefDataRecord
        {
            public int season_id;
	        public int item_grade;
	        public int fee_to_enchant;
        }
    }
}
