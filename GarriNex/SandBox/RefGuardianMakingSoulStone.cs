/*
 * Keeps the guardian soul-stone making table in a dictionary keyed by the integer row key.
 * StartParse clears it, MakeNewRecord registers an empty record per key, and Get reads it back; no
 * Parse override is declared for the record.
 */
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
    /// <summary>
    /// "ref_guardian_making_soul_stone" data table based script
    /// </summary>
    public class RefGuardianMakingSoulStone : RefDataTable
    {
        /// <summary>
        /// A key that is not an integer string makes int.Parse throw, and a repeated key makes Add
        /// throw, so loading stops at the first such row.
        /// </summary>
        public Dictionary<int, RefGuardianMakingSoulStone_Record> table_data = new Dictionary<int, RefGuardianMakingSoulStone_Record>();

        public RefGuardianMakingSoulStone()
        {
        }

        public static RefGuardianMakingSoulStone GetInstance()
        {
            return (RefGuardianMakingSoulStone)RefData.GetInstance().GetRefTableData("ref_guardian_making_soul_stone");
        }

        public override void StartParse()
        {
            table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefGuardianMakingSoulStone_Record record = new RefGuardianMakingSoulStone_Record();
            table_data.Add(int.Parse(key), record);
            return record;
        }

        /// <summary>
        /// Gives null when the key is absent rather than throwing.
        /// </summary>
        public RefGuardianMakingSoulStone_Record Get(int item_ref_id)
        {
            RefGuardianMakingSoulStone_Record r = null;
            table_data.TryGetValue(item_ref_id, out r);
            return r;
        }

        /// <summary>
        /// single row record based script
        /// </summary>
        public class RefGuardianMakingSoulStone_Record : RefDataRecord
        {
            public int source_item_ref_id;

            public int require_count;

            public int result_item_ref_id;
        }
    }
}
