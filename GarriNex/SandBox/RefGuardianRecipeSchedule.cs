/*
 * Holds guardian recipe schedule rows keyed by the integer row key. Each record parses an event
 * ref id and an available count from its JSON row. StartParse must run before the rows are added,
 * so that a reload replaces the data instead of colliding on Add.
 */
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
    /// <summary>
    /// "ref_guardian_recipe_schedule" data table based script
    /// </summary>
    public class RefGuardianRecipeSchedule : RefDataTable
    {
        /// <summary>
        /// int.Parse and Dictionary.Add throw on a non-numeric key or a repeated key.
        /// </summary>
        public Dictionary<int, RefGuardianRecipeSchedule_Record> table_data = new Dictionary<int, RefGuardianRecipeSchedule_Record>();

        public RefGuardianRecipeSchedule()
        {
        }

        public static RefGuardianRecipeSchedule GetInstance()
        {
            return (RefGuardianRecipeSchedule)RefData.GetInstance().GetRefTableData("ref_guardian_recipe_schedule");
        }

        public override void StartParse()
        {
            table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefGuardianRecipeSchedule_Record record = new RefGuardianRecipeSchedule_Record();
            table_data.Add(int.Parse(key), record);
            return record;
        }

        /// <summary>
        /// The lookup uses the row key, which may differ from the record's own event_ref_id field
        /// if the data does not keep the two in step. It returns null when the key is absent.
        /// </summary>
        public RefGuardianRecipeSchedule_Record Get(int event_ref_id)
        {
            RefGuardianRecipeSchedule_Record r = null;
            if (!table_data.TryGetValue(event_ref_id, out r)) return null;
            return r;
        }

        /// <summary>
        /// single row record based script
        /// </summary>
        public class RefGuardianRecipeSchedule_Record : RefDataRecord
        {
            public sec_int event_ref_id;

            public sec_int available_count;

            /// <summary>
            /// Reads both columns by name, so renaming a JSON column breaks loading here.
            /// </summary>
            public override void Parse(JsonDic ref_data_row)
            {
                event_ref_id = ref_data_row.GetInt("event_ref_id");
                available_count = ref_data_row.GetInt("available_count");
            }
        }
    }
}
