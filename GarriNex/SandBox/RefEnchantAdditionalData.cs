/*
 * Stores enchant bonus rates under a colon-joined string key. Get builds that key from an item
 * record's season_id, grade and type, and returns the matching row. When no row matches, it logs a
 * warning and returns null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefEnchantAdditionalData : RefDataTable
	{
		public Dictionary<string, RefEnchantAdditionalData_Record> _table_data = new Dictionary<string, RefEnchantAdditionalData_Record>();
		public RefEnchantAdditionalData(){ }
	    public static RefEnchantAdditionalData GetInstance()
	    {
			return RefData.GetInstance().GetRefTableData("ref_enchant_additional_data") as RefEnchantAdditionalData;
	    }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefEnchantAdditionalData_Record row = new RefEnchantAdditionalData_Record();
	        // Keys are stored exactly as given, so Get only finds rows whose key text has the same
	        // "season:grade:type" form it builds.
	        _table_data.Add(key, row);
	        return row;
	    }

        public RefEnchantAdditionalData_Record Get(RefItems.RefItems_Record rir)
        {
            RefEnchantAdditionalData_Record rec = null;
            // For an item with season_id 2, grade 5 and type 3 the key is "2:5:3"; level_enchant
            // plays no part, so the same row comes back for every enchant level of that
            // combination.
            string strKey = rir.season_id + ":" + rir.grade + ":" + rir.type;
            if (!_table_data.TryGetValue(strKey, out rec) )
            {
                Debug.LogWarning("invalid ref enchant additional data - key : " + strKey );
            }
            // On a miss TryGetValue leaves rec at null, which is what the caller receives after
            // the warning.
            return rec;

        }
        public class RefEnchantAdditionalData_Record : RefDataRecord
        {
            public int season_id;
	        public int item_grade;
	        public int item_type;
	        public int level_enchant;
	        public double increase_rate_attack_max;
	        public double increase_rate_defense;
	        public double increase_rate_hp;
	        public double increase_rate_guardian_attack;
	        public double increase_rate_guardian_shield;
        }
    }
}
