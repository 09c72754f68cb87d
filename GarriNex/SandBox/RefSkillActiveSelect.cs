/*
 * Holds selectable active skills keyed by integer id from the row key. GetList collects every
 * record of one character class into a new array ordered by learnable_level and then
 * original_ref_id. The instance is fetched from RefData on every GetInstance call.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefSkillActiveSelect : RefDataTable
	{
		public class RefSkillActiveSelect_Record : RefDataRecord
		{
			public int original_ref_id;
			public byte assoc_class;
			public short learnable_level;
			public int repeatable_count;
			public double repeatable_rate;
			public int weighted_value;
			public int slot_id;
			public int learnable_season_id;
			public int learnable_floor;
		}
		/// <summary>
		/// Keys come from int.Parse in MakeNewRecord, so a non-numeric or repeated key throws
		/// during loading.
		/// </summary>
		public Dictionary<int, RefSkillActiveSelect_Record> _table_data = new Dictionary<int, RefSkillActiveSelect_Record>();

		public RefSkillActiveSelect()
		{
		}
		
		public override void StartParse()
		{
			_table_data.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{			
			RefSkillActiveSelect_Record new_st_record = new RefSkillActiveSelect_Record();			
			_table_data.Add (int.Parse(key), new_st_record);
			return new_st_record;
		}

		/// <summary>
		/// An unknown class returns an empty array; the table itself is never reordered.
		/// </summary>
		public RefSkillActiveSelect_Record[] GetList(byte char_class)
		{
			List<RefSkillActiveSelect_Record> list = new List<RefSkillActiveSelect_Record>();
			
			foreach(RefSkillActiveSelect_Record data in _table_data.Values)
			{
				if(data.assoc_class == char_class)
				{
					list.Add(data);
				}
			}
			
			list.Sort(new Sort_By_Visual());
			
			return list.ToArray();
		}

		public static RefSkillActiveSelect GetInstance()
		{
			return (RefSkillActiveSelect)RefData.GetInstance().GetRefTableData("ref_skill_active_select");
		}

		/// <summary>
		/// Sorts by learnable_level first and breaks ties by original_ref_id; records at levels 5,
		/// 1 and 5 with ids 20, 9 and 7 come out as (1, 9), (5, 7), (5, 20).
		/// </summary>
		public class Sort_By_Visual : IComparer<RefSkillActiveSelect_Record>
		{
			public int Compare(RefSkillActiveSelect_Record a, RefSkillActiveSelect_Record b)
			{
				if(a.learnable_level < b.learnable_level)
				{
					return -1;
				}
				if(a.learnable_level > b.learnable_level)
				{
					return 1;
				}
				if(a.original_ref_id < b.original_ref_id)
				{
					return -1;
				}
				if(a.original_ref_id > b.original_ref_id)
				{
					return 1;
				}
				return 0;
			}
		}
	}
}
