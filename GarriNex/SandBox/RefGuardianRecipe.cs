/*
 * Loads the guardian recipe table, one record per integer row key, with each record reading
 * ref_id, target guardian and gold from its JSON row. The static helpers reach the shared instance
 * through RefData, so they only return data once that table has been registered and parsed.
 * GetRecipeID maps the other way, from a target guardian back to a row key.
 */
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;
using System.Linq;

namespace GarriNex.SandBox
{
    /// <summary>
    /// "ref_guardian_recipe" data table based script
    /// </summary>
    public class RefGuardianRecipe : RefDataTable
    {
        public Dictionary<int, RefGuardianRecipe_Record> _table_data = new Dictionary<int, RefGuardianRecipe_Record>();

        public RefGuardianRecipe()
        {
        }

        public static RefGuardianRecipe GetInstance()
        {
            return (RefGuardianRecipe)RefData.GetInstance().GetRefTableData("ref_guardian_recipe");
        }

        public static RefGuardianRecipe_Record GetGuardianRecipe(int ref_id)
        {
            RefGuardianRecipe_Record r = null;
            // Returns null when no recipe has this key.
            if (GetInstance()._table_data.TryGetValue(ref_id, out r) == false) return null;
            return r;
        }

        public static List<RefGuardianRecipe_Record> GetAllGuardianRecipes()
        {
            // Builds a new list on every call, so a caller can change it without altering the
            // table. Its order follows dictionary enumeration.
            return GetInstance()._table_data.Values.ToList();
        }

        public override void StartParse()
        {
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefGuardianRecipe_Record record = new RefGuardianRecipe_Record();
            _table_data.Add(int.Parse(key), record);
            return record;
        }

        /// <summary>
        /// Scans every row and returns the key of the first one, in enumeration order, whose target
        /// matches, or 0 when none does. For example, with rows 101 targeting 7 and 102 targeting
        /// 9, asking for 9 returns 102.
        /// </summary>
        public int GetRecipeID(int target_guardian_ref_id)
        {
            foreach (KeyValuePair<int, RefGuardianRecipe_Record> pair in _table_data)
            {
                if (pair.Value.target_guardian_ref_id == target_guardian_ref_id)
                {
                    return pair.Key;
                }
            }

            return 0;
        }

        /// <summary>
        /// single row record based script
        /// </summary>
        public class RefGuardianRecipe_Record : RefDataRecord
        {
            public sec_int ref_id;
            public sec_int target_guardian_ref_id;
            public sec_int gold;

            /// <summary>
            /// Each column name must match the JSON key exactly for GetInt to find its value.
            /// </summary>
            public override void Parse(JsonDic ref_data_row)
            {
                ref_id = ref_data_row.GetInt("ref_id");
                target_guardian_ref_id = ref_data_row.GetInt("target_guardian_ref_id");
                gold = ref_data_row.GetInt("gold");
            }
        }
    }
}
