/*
 * Keeps guardian reinforcement experience rows keyed by the integer row key, which Get treats as a
 * grade. StartParse clears the table and MakeNewRecord adds an empty record per key. The fields
 * use long so that large experience and cost values fit.
 */
using System.Collections.Generic;

namespace GarriNex.SandBox
{
    /// <summary>
    /// "ref_guardian_reinforcement_exp" data table based script
    /// </summary>
    public class RefGuardianReinforcementExp : RefDataTable
    {
        /// <summary>
        /// A non-integer key or a repeated key makes loading throw in int.Parse or Add.
        /// </summary>
        public Dictionary<int, RefGuardianReinforcementExp_Record> _table_data = new Dictionary<int, RefGuardianReinforcementExp_Record>();

        public RefGuardianReinforcementExp()
        {
        }

        public static RefGuardianReinforcementExp GetInstance()
        {
            return (RefGuardianReinforcementExp)RefData.GetInstance().GetRefTableData("ref_guardian_reinforcement_exp");
        }

        public override void StartParse()
        {
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefGuardianReinforcementExp_Record record = new RefGuardianReinforcementExp_Record();
            _table_data.Add(int.Parse(key), record);
            return record;
        }

        /// <summary>
        /// The grade is matched against the row key, not against the record's grade field. It
        /// returns null when that grade has no row.
        /// </summary>
        public RefGuardianReinforcementExp_Record Get(int grade)
        {
            RefGuardianReinforcementExp_Record r = null;
            _table_data.TryGetValue(grade, out r);
            return r;
        }

        /// <summary>
        /// single row record based script
        /// </summary>
        public class RefGuardianReinforcementExp_Record : RefDataRecord
        {
            public int grade;

            public long guardian_exp;

            public long evolution_guardian_exp;

            public long evolution_guardian_cost;

            public long soul_stone_exp;

            public long soul_stone_cost;
        }
    }
}
