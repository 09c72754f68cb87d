/*
 * Holds guardian reinforcement experience factors keyed by the integer row key, which Get treats
 * as a grade gap. It follows the same clear-then-add loading steps as the other reference tables.
 */
using System.Collections.Generic;

namespace GarriNex.SandBox
{
    /// <summary>
    /// "ref_guardian_reinforcement_exp_factor" data table based script
    /// </summary>
    public class RefGuardianReinforcementExpFactor : RefDataTable
    {
        /// <summary>
        /// Loading throws on a non-numeric or repeated row key.
        /// </summary>
        public Dictionary<int, RefGuardianReinforcementExpFactor_Record> _table_data = new Dictionary<int, RefGuardianReinforcementExpFactor_Record>();

        public RefGuardianReinforcementExpFactor()
        {
        }

        public static RefGuardianReinforcementExpFactor GetInstance()
        {
            return (RefGuardianReinforcementExpFactor)RefData.GetInstance().GetRefTableData("ref_guardian_reinforcement_exp_factor");
        }

        public override void StartParse()
        {
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefGuardianReinforcementExpFactor_Record record = new RefGuardianReinforcementExpFactor_Record();
            _table_data.Add(int.Parse(key), record);
            return record;
        }

        /// <summary>
        /// Looks up by row key and returns null when no row exists for this grade gap; a caller
        /// that multiplies by the factor must handle that null.
        /// </summary>
        public RefGuardianReinforcementExpFactor_Record Get(int grade_gap)
        {
            RefGuardianReinforcementExpFactor_Record r = null;
            _table_data.TryGetValue(grade_gap, out r);
            return r;
        }

        /// <summary>
        /// single row record based script
        /// </summary>
        public class RefGuardianReinforcementExpFactor_Record : RefDataRecord
        {
            public int grade_gap;

            /// <summary>
            /// Stored as a double, so the factor can be fractional.
            /// </summary>
            public double reinforcement_exp_factor;
        }
    }
}
