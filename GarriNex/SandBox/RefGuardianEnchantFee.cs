/*
 * Provides enchant fee prices per grade and enchanted level, stored under "grade:enchanted_level"
 * string keys. StartParse empties the private map, and MakeNewRecord adds a blank row under its
 * key. GetPrice turns a lookup into a plain long.
 */
using UnityEngine;
using System.Collections.Generic;

using TelteLor;

namespace GarriNex.SandBox
{
public class RefGuardianEnchantFee : RefDataTable
{
    public class RefGuardianEnchantFee_Record : RefDataRecord
    {
		public int grade;
		public int enchanted_level;
		public long price;
    }

    private Dictionary<string, RefGuardianEnchantFee_Record> _table_data = new Dictionary<string, RefGuardianEnchantFee_Record>();

    public RefGuardianEnchantFee() { }
    public static RefGuardianEnchantFee GetInstance()
    {
        return RefData.GetInstance().GetRefTableData("ref_guardian_enchant_fee") as RefGuardianEnchantFee;
    }

    public override void StartParse()
    {
        _table_data.Clear();
    }

    public override RefDataRecord MakeNewRecord(string key)
    {
        RefGuardianEnchantFee_Record new_data = new RefGuardianEnchantFee_Record();
        _table_data.Add(key, new_data);
        return new_data;
    }
    
    /// <summary>
    /// Grade 2 and level 5 read the key "2:5". Because -1 marks a miss, callers must test for it
    /// before treating the result as a price.
    /// </summary>
    public long GetPrice(int grade, int enchanted_level)
    {
        RefGuardianEnchantFee_Record find_table_data = null;
        if (_table_data.TryGetValue(grade + ":" + enchanted_level, out find_table_data) == false)
            return -1; // cant find data
            
        return find_table_data.price;
    }
}

}
