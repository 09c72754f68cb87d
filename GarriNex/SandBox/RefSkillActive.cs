/*
 * Holds the active skill table keyed by integer skill id, filled by ParseSingleRecord, which
 * creates each record through MakeNewRecord and then lets it parse its JSON row. Queries filter by
 * character class, optionally by row (slot_id_y) or by excluding the ids from
 * SkillConst.GetDefaultSkills, and each returns an array ordered by slot_id_x through
 * Sort_By_Visual. GetRowCount gives the highest row number used by a class.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefSkillActive : RefDataTable
	{
		public class RefSkillActive_Record : RefDataRecord
		{
			public int ref_id;
			public byte assoc_class;
			public int slot_id_y;
			public int slot_id_x;
			public int learnable_picked_point;
			public byte skill_type1;
			public short skill_type2;
			public short attack_lead_turn;
			public short cooltime_turn;
			public short max_level;
			public string icon;
			public string res_obj;
		}
		/// <summary>
		/// Keyed by int.Parse of the row key; FindSkill and the filters read only this dictionary.
		/// </summary>
		public Dictionary<int, RefSkillActive_Record> _table_data = new Dictionary<int, RefSkillActive_Record>();
		Dictionary<int, List<int>> _original_ref_skill_id_by_abnormal_type = new Dictionary<int, List<int>>();

		public RefSkillActive()
		{
		}
		
		public override void StartParse()
		{
			_table_data.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{						
			int int_key = int.Parse(key);
			RefSkillActive_Record new_st_record = new RefSkillActive_Record();			
			_table_data.Add (int_key, new_st_record);
			return new_st_record;
		}

		/// <summary>
		/// Makes the record first so it is already in the table, then fills its fields from the
		/// row; if Parse throws, an empty record stays under that key.
		/// </summary>
		public override void ParseSingleRecord(string key, TelteLor.MiniJSON.JsonDic row_content)
		{
			RefSkillActive_Record new_st_record = (RefSkillActive_Record) MakeNewRecord(key);
			new_st_record.Parse(row_content);
		}

		private void CheckAndSaveAbnormalStatusLink(int abnormal_status_type, int original_ref_id)
		{
			if(abnormal_status_type > 0)
			{
				List<int> ref_skill_ids = null;
				if(_original_ref_skill_id_by_abnormal_type.TryGetValue(abnormal_status_type, out ref_skill_ids) == false)
				{
					ref_skill_ids = new List<int>();
					_original_ref_skill_id_by_abnormal_type.Add(abnormal_status_type, ref_skill_ids);
				}

				ref_skill_ids.Add(original_ref_id);
			}
		}
		
		public static RefSkillActive instance;
		/// <summary>
		/// Cached after the first call and never reset by this class.
		/// </summary>
		public static RefSkillActive GetInstance()
		{
			if(instance == null) instance = (RefSkillActive)RefData.GetInstance().GetRefTableData("ref_skill_active");
			return instance;
		}
		
		/// <summary>
		/// Unlike the shop tables, a missing skill returns null without logging.
		/// </summary>
		public RefSkillActive_Record FindSkill(int skill_ref_id)
		{
			RefSkillActive_Record skill_data = null;
			if(_table_data.TryGetValue(skill_ref_id, out skill_data) == false)
			{
				return null;
			}
			
			return skill_data;
		}
		
		/// <summary>
		/// Picks every record of the given class, then sorts the copy by column; an unknown class
		/// yields an empty array.
		/// </summary>
		public RefSkillActive_Record[] GetList(byte char_class)
		{
			List<RefSkillActive_Record> list = new List<RefSkillActive_Record>();
			
			foreach(RefSkillActive_Record data in _table_data.Values)
			{
				if(data.assoc_class == char_class)
				{
					list.Add(data);
				}
			}

			list.Sort(new Sort_By_Visual());
			
			return list.ToArray();
		}
		
		public RefSkillActive_Record[] GetRowList(byte char_class, byte row)
		{
			List<RefSkillActive_Record> list = new List<RefSkillActive_Record>();

			foreach(RefSkillActive_Record data in _table_data.Values)
			{
				// Matches both class and row, so the result is one row of a class's skill grid,
				// left to right.
				if(data.assoc_class == char_class && data.slot_id_y == row)
				{
					list.Add(data);
				}
			}

			list.Sort(new Sort_By_Visual());

			return list.ToArray();
		}

		/// <summary>
		/// Returns the largest slot_id_y among the class's records, or 0 if it has none or none are
		/// above 0; rows 1, 3 and 2 give 3.
		/// </summary>
		public int GetRowCount(byte char_class)
		{
			int count = 0;
			foreach(RefSkillActive_Record data in _table_data.Values)
			{
				if(data.assoc_class == char_class && count < data.slot_id_y)
				{
					count = data.slot_id_y;
				}
			}
			return count;
		}

		public RefSkillActive_Record[] GetListWithoutDefaultSkill(byte char_class)
		{
			List<RefSkillActive_Record> list = new List<RefSkillActive_Record>();
			
			// The default list is scanned in full for every record of the class, so the cost grows
			// with both sizes.
			int[] default_skill_list = SkillConst.GetDefaultSkills();

			foreach(RefSkillActive_Record data in _table_data.Values)
			{
				if(data.assoc_class == char_class)
				{
					bool is_default_skill = false;
					// A record is dropped when its ref_id equals any id in the default list.
					foreach(int ref_id in default_skill_list)
					{
						if( data.ref_id == ref_id)
						{
							is_default_skill = true;
							break;
						}
					}

					if(is_default_skill == false)
					{
						list.Add(data);
					}
				}	
			}
			
			list.Sort(new Sort_By_Visual());
			
			return list.ToArray();
		}

		/// <summary>
		/// Orders by slot_id_x ascending; records with equal slot_id_x compare as 0, and List.Sort
		/// is unstable, so their relative order is not fixed.
		/// </summary>
		public class Sort_By_Visual : IComparer<RefSkillActive_Record>
		{
			public int Compare(RefSkillActive_Record a, RefSkillActive_Record b)
			{
				if(a.slot_id_x < b.slot_id_x)
				{
					return -1;
				}
				if(a.slot_id_x > b.slot_id_x)
				{
					return 1;
				}
				return 0;
			}
		}
	}
}
