/*
 * Holds the guardian evolving-material table in memory and answers lookups by row key. StartParse
 * empties the dictionary, then MakeNewRecord adds one empty record per row key; this class
 * declares no Parse override, so it does not set the record fields itself.
 */
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
    /// <summary>
    /// "ref_guardian_making_evolving_material" data table based script
    /// </summary>
    public class RefGuardianMakingEvolvingMaterial : RefDataTable
    {
        /// <summary>
        /// Maps the row key, parsed as an int, to its record. int.Parse throws on a non-numeric key
        /// and Dictionary.Add throws on a repeated one, so each row key must be a distinct integer
        /// string.
        /// </summary>
        public Dictionary<int, RefGuardianMakingEvolvingMaterial_Record> table_data = new Dictionary<int, RefGuardianMakingEvolvingMaterial_Record>();

        public RefGuardianMakingEvolvingMaterial()
        {
        }

        public static RefGuardianMakingEvolvingMaterial GetInstance()
        {
            return (RefGuardianMakingEvolvingMaterial)RefData.GetInstance().GetRefTableData("ref_guardian_making_evolving_material");
        }

        public override void StartParse()
        {
            table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefGuardianMakingEvolvingMaterial_Record record = new RefGuardianMakingEvolvingMaterial_Record();
            table_data.Add(int.Parse(key), record);
            return record;
        }

        /// <summary>
        /// Returns null for a key with no row, because TryGetValue leaves r at its default.
        /// </summary>
        public RefGuardianMakingEvolvingMaterial_Record Get(int item_ref_id)
        {
            RefGuardianMakingEvolvingMaterial_Record r = null;
            table_data.TryGetValue(item_ref_id, out r);
            return r;
        }

        /// <summary>
        /// single row record based script
        /// </summary>
        public class RefGuardianMakingEvolvingMaterial_Record : RefDataRecord
        {
            public int source_item_ref_id;

            public int require_count;

            public int result_guardian_ref_id;
        }
    }
}
