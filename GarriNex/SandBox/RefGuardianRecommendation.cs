/*
 * Stores guardian recommendation rows under their raw string row key and looks them up by a ref id
 * and sequence pair. The dictionary is private, so Get is the only way to read the rows.
 */
using System.Collections.Generic;

namespace GarriNex.SandBox
{
    /// <summary>
    /// "ref_guardian_recommendation" data table based script
    /// </summary>
    public class RefGuardianRecommendation : RefDataTable
    {
        /// <summary>
        /// Row keys are kept as strings, so composite keys are stored without parsing.
        /// </summary>
        private Dictionary<string, RefGuardianRecommendation_Record> _table_data = new Dictionary<string, RefGuardianRecommendation_Record>();

        public RefGuardianRecommendation()
        {
        }

        public static RefGuardianRecommendation GetInstance()
        {
            return (RefGuardianRecommendation)RefData.GetInstance().GetRefTableData("ref_guardian_recommendation");
        }

        public override void StartParse()
        {
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefGuardianRecommendation_Record record = new RefGuardianRecommendation_Record();
            _table_data.Add(key, record);
            return record;
        }

        /// <summary>
        /// Builds the key as "ref_id:seq", so ref_id 4 with seq 2 looks up "4:2". The lookup
        /// matches only when the row keys were written in that form, and it returns null otherwise.
        /// </summary>
        public RefGuardianRecommendation_Record Get(int ref_id, int seq)
        {
            RefGuardianRecommendation_Record r = null;
            if (_table_data.TryGetValue(ref_id + ":" + seq, out r) == false) return null;
            return r;
        }

        /// <summary>
        /// single row record based script
        /// </summary>
        public class RefGuardianRecommendation_Record : RefDataRecord
        {
            public int ref_id;

            public int seq;

            public int guardian1_ref_id;

            public int guardian2_ref_id;
        }
    }
}
