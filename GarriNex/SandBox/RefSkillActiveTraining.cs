/*
 * Holds per-level training costs and times of active skills, keyed by a "skill:level" string.
 * FindSkillActiveTraining rebuilds that key to fetch one level and returns null on a miss without
 * logging.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefSkillActiveTraining : RefDataTable
	{
		public class RefSkillActiveTraining_Record : RefDataRecord
		{			
			public int original_ref_id;
			public short level;
			public int time_to_learn;
			public long cost_to_learn;
			public long cost_to_finish_learn;
			public int require_skill_stone_count;
		}

		/// <summary>
		/// A record is found only if the loader's key is original_ref_id, a colon, then the level.
		/// </summary>
		public Dictionary<string, RefSkillActiveTraining_Record> _table_data = new Dictionary<string, RefSkillActiveTraining_Record>();

		public RefSkillActiveTraining()
		{
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key)
		{
			RefSkillActiveTraining_Record new_st_record = new RefSkillActiveTraining_Record();			
			// Dictionary.Add throws on a repeated key, so each skill and level pair may appear
			// only once.
			_table_data.Add (key, new_st_record);
			return new_st_record;
		}

		public RefSkillActiveTraining_Record FindSkillActiveTraining(int original_skill_ref_id, int level)
		{
			RefSkillActiveTraining_Record record = null;

			// Skill 2001 at level 3 gives "2001:3".
			string key = original_skill_ref_id + ":" + level;
			if(_table_data.TryGetValue(key, out record) == false)
			{
				return null;
			}

			return record;
		}

		public static RefSkillActiveTraining GetInstance()
		{
			// Not cached; each call repeats the RefData lookup.
			return (RefSkillActiveTraining)RefData.GetInstance().GetRefTableData("ref_skill_active_training");
		}
	}
}
