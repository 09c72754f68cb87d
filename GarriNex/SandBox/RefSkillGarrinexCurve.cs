/*
 * Holds per-level attribute values for each garrinex_type, keyed by a "type:level" string.
 * FindSkillGarrinexCurve rebuilds that key for a single lookup, and the table instance is fetched
 * from RefData once and then kept in a private static field.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefSkillGarrinexCurve : RefDataTable
	{
		public class RefSkillGarrinexCurve_Record : RefDataRecord
		{			
			public int garrinex_type;			
			public short level;
			public double attr_rate;
			public byte attr_persistence;
			public double attr_param1;
			public double attr_param2;
			public double attr_param3;
		}

		/// <summary>
		/// A lookup only succeeds when the loader's key is garrinex_type, a colon, then level.
		/// </summary>
		public Dictionary<string, RefSkillGarrinexCurve_Record> _table_data = new Dictionary<string, RefSkillGarrinexCurve_Record>();
        public RefSkillGarrinexCurve()
		{
		}

        /// <summary>
        /// Set on the first GetInstance call and returned unchanged afterwards.
        /// </summary>
        private static RefSkillGarrinexCurve instance = null;

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key)
		{
			RefSkillGarrinexCurve_Record new_st_record = new RefSkillGarrinexCurve_Record();			
			// A repeated key makes Dictionary.Add throw, ending the load.
			_table_data.Add (key, new_st_record);
			return new_st_record;
		}

		public static RefSkillGarrinexCurve GetInstance()
		{
            if (instance == null) instance = (RefSkillGarrinexCurve)RefData.GetInstance().GetRefTableData("ref_skill_garrinex_curve");

            return instance;
		}

		public RefSkillGarrinexCurve_Record FindSkillGarrinexCurve(int garrinex_type, int level)
		{
			RefSkillGarrinexCurve_Record record = null;

			// Type 12 at level 4 gives "12:4"; a missing combination returns null without a log.
			string key = garrinex_type + ":" + level;
			if(_table_data.TryGetValue(key, out record) == false)
			{
				return null;
			}

			return record;
		}
	}
}
