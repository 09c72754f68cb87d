/*
 * Holds guardian sacrifice rows under their raw string row key and returns them through
 * GetSacrificeInfo. StartParse clears the table so a reload starts empty, and MakeNewRecord adds
 * one empty record per key.
 */
using System.Collections.Generic;

namespace GarriNex.SandBox
{
    /// <summary>
    /// "ref_guardian_sacrifice" data table based script
    /// </summary>
    public class RefGuardianSacrifice : RefDataTable
    {
        /// <summary>
        /// The key is used exactly as the loader supplies it, and a repeated key throws in Add.
        /// </summary>
        public Dictionary<string, RefGuardianSacrifice_Record> _table_data = new Dictionary<string, RefGuardianSacrifice_Record>();

        public RefGuardianSacrifice()
        {
        }

        public static RefGuardianSacrifice GetInstance()
        {
            return (RefGuardianSacrifice)RefData.GetInstance().GetRefTableData("ref_guardian_sacrifice");
        }

        public override void StartParse()
        {
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefGuardianSacrifice_Record record = new RefGuardianSacrifice_Record();
            _table_data.Add(key, record);
            return record;
        }

        /// <summary>
        /// The caller must pass a key in the same string form the loader used; a missing key yields
        /// null.
        /// </summary>
        public RefGuardianSacrifice_Record GetSacrificeInfo(string key)
        {
            RefGuardianSacrifice_Record r = null;
            if (_table_data.TryGetValue(key, out r) == false) return null;
            return r;
        }

        /// <summary>
        /// single row record based script
        /// </summary>
        public class RefGuardianSacrifice_Record : RefDataRecord
        {
            public int season_id;
            public int type;
            public int grade;
            public int result_item1_ref_id;
            /// <summary>
            /// Paired with result_item1_ref_id; the second result item has its own probability
            /// field.
            /// </summary>
            public double result_item1_prob;
            public int result_item2_ref_id;
            public double result_item2_prob;
            public int gold;
            /// <summary>
            /// This is the first of eight material columns, with suffixes 20 through 90 in steps of
            /// ten, each holding an item ref id.
            /// </summary>
            public int exceed_mat_ref_id_20;
            public int exceed_mat_ref_id_30;
            public int exceed_mat_ref_id_40;
            public int exceed_mat_ref_id_50;
            public int exceed_mat_ref_id_60;
            public int exceed_mat_ref_id_70;
            public int exceed_mat_ref_id_80;
            public int exceed_mat_ref_id_90;
        }
    }
}
