/*
 * Keeps guardian recipe material rows under two indexes: by the raw row key, and as lists grouped
 * by recipe ref_id. MakeNewRecord fills the first index while the rows load. PostLinkDatas then
 * rebuilds the second index from the first, so per-recipe lookups only reflect the loaded data
 * after that step has run. Each record's Parse reads its five columns from the JSON row.
 */
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
    /// <summary>
    /// "ref_guardian_recipe_material" data table based script
    /// </summary>
    public class RefGuardianRecipeMaterial : RefDataTable
    {
        /// <summary>
        /// Keyed by the row key string exactly as given. GetGuardianRecipeMaterial looks up
        /// "ref_id:sequence", so ref_id 12 with sequence 3 becomes "12:3"; it finds a row only if
        /// the loader's keys use that same form.
        /// </summary>
        public Dictionary<string, RefGuardianRecipeMaterial_Record> _table_data_by_sequence = new Dictionary<string, RefGuardianRecipeMaterial_Record>();
        /// <summary>
        /// Maps a recipe ref_id to all of its material rows. Callers receive these list instances
        /// directly, so changing a returned list changes the index.
        /// </summary>
        public Dictionary<int, List<RefGuardianRecipeMaterial_Record>> _table_data_by_recipe = new Dictionary<int, List<RefGuardianRecipeMaterial_Record>>();

        public RefGuardianRecipeMaterial()
        {
        }

        public static RefGuardianRecipeMaterial GetInstance()
        {
            return (RefGuardianRecipeMaterial)RefData.GetInstance().GetRefTableData("ref_guardian_recipe_material");
        }

        public static RefGuardianRecipeMaterial_Record GetGuardianRecipeMaterial(int ref_id, int sequence)
        {
            RefGuardianRecipeMaterial_Record r = null;
            if (GetInstance()._table_data_by_sequence.TryGetValue(ref_id + ":" + sequence, out r) == false) return null;
            return r;
        }

        public static List<RefGuardianRecipeMaterial_Record> GetGuardianRecipeMaterials(int ref_id)
        {
            List<RefGuardianRecipeMaterial_Record> r = null;
            // Returns null, not an empty list, for a recipe that has no material rows.
            if (GetInstance()._table_data_by_recipe.TryGetValue(ref_id, out r) == false) return null;
            return r;
        }

        public override void StartParse()
        {
            // Only the sequence index is cleared here, because PostLinkDatas replaces the
            // by-recipe index.
            _table_data_by_sequence.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefGuardianRecipeMaterial_Record record = new RefGuardianRecipeMaterial_Record();
            _table_data_by_sequence.Add(key, record);
            return record;
        }

        public override void PostLinkDatas()
        {
            // Clearing first stops a repeated link pass from appending every row a second time.
            _table_data_by_recipe.Clear();

            foreach (RefGuardianRecipeMaterial_Record r in _table_data_by_sequence.Values)
            {
                List<RefGuardianRecipeMaterial_Record> list = null;
                if (_table_data_by_recipe.TryGetValue(r.ref_id, out list) == false)
                {
                    list = new List<RefGuardianRecipeMaterial_Record>();
                    _table_data_by_recipe.Add(r.ref_id, list);
                }

                // Rows are appended in dictionary enumeration order, and no sort by sequence is
                // applied.
                list.Add(r);
            }
        }

        /// <summary>
        /// single row record based script
        /// </summary>
        public class RefGuardianRecipeMaterial_Record : RefDataRecord
        {
            public sec_int ref_id;
            public sec_int sequence;
            public sec_int material_type;
            public sec_int material_ref_id;
            public sec_int material_count;

            public override void Parse(JsonDic ref_data_row)
            {
                ref_id = ref_data_row.GetInt("ref_id");
                sequence = ref_data_row.GetInt("sequence");
                material_type = ref_data_row.GetInt("material_type");
                material_ref_id = ref_data_row.GetInt("material_ref_id");
                material_count = ref_data_row.GetInt("material_count");
            }
        }
    }
}
