/*
 * Loads skill effect rows keyed by a "skill:..." string and also groups them by the skill id taken
 * from the part before the first colon. Both parse paths, positional list rows and JSON rows,
 * create the record through MakeNewRecord and then hand it to the grouping overload.
 * PostLinkDatas2 then sorts each group by seq and attaches the matching RefSkillStatusEffect
 * record, so the status effect table must be loaded before it runs. GetSkillAttr returns the
 * sorted, linked group for one skill.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefSkillActiveSub : RefDataTable
	{
		public class RefSkillActiveSub_Record : RefDataRecord
		{			
			public int ref_id;			
			public int seq;
			public int condition1_type;
			public int condition1_param1;
			public int condition1_param2;
			public int condition2_type;
			public int condition2_param1;
			public int condition2_param2;
			public short attr_type;
			public byte attr_target_type;
			public int attr_garrinex_type;			
			public double attr_rate;
			public byte attr_persistence;
			public double attr_param1;
			public double attr_param2;
			public double attr_param3;
			public RefSkillStatusEffect.RefSkillStatusEffect_Record _rsser;
		}
		public static RefSkillActiveSub instance;
		/// <summary>
		/// Holds every record under its full key; StartParse clears it together with the grouping
		/// dictionary so both stay in step.
		/// </summary>
		public Dictionary<string, RefSkillActiveSub_Record> _table_data = new Dictionary<string, RefSkillActiveSub_Record>();
		/// <summary>
		/// Maps a skill id to all of its effect records; after PostLinkDatas2 each list is ordered
		/// by seq.
		/// </summary>
		private Dictionary<int, List<RefSkillActiveSub_Record>> _skill_attr_data = new Dictionary<int,  List<RefSkillActiveSub_Record>>();

		public RefSkillActiveSub()
		{
		}
		
		public override void StartParse()
		{
			_skill_attr_data.Clear();
			_table_data.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefSkillActiveSub_Record new_st_record = new RefSkillActiveSub_Record();
			_table_data.Add (key, new_st_record);
			return new_st_record;
		}
		
		/// <summary>
		/// Same flow as the JSON overload, except the record fills itself with ParseSlim from a
		/// positional row.
		/// </summary>
		public override void ParseSingleRecord(string key, List<object> row_content)
		{
			RefSkillActiveSub_Record new_st_record = (RefSkillActiveSub_Record) MakeNewRecord(key);
			new_st_record.ParseSlim(row_content);

			ParseSingleRecord(key, new_st_record);
		}

		public override void ParseSingleRecord(string key, TelteLor.MiniJSON.JsonDic row_content)
		{
			RefSkillActiveSub_Record new_st_record = (RefSkillActiveSub_Record) MakeNewRecord(key);
			new_st_record.Parse(row_content);

			ParseSingleRecord(key, new_st_record);
		}
		
		/// <summary>
		/// Adds an already parsed record to its skill's group, creating the group on first use.
		/// </summary>
		public void ParseSingleRecord(string key, RefSkillActiveSub_Record record)
		{
			string[] key_part = key.Split(':');
			// A key without a colon is logged and skipped here, but MakeNewRecord has already
			// stored the record in _table_data, so it exists there without belonging to any group.
			if(key_part.Length < 2)
			{
				Debug.LogError("invalid key data");
				return;
			}
			
			List<RefSkillActiveSub_Record> attr_list = null;			
			
			// Only the first key part is used; for "4001:2" the record joins skill 4001's group,
			// and a non-numeric first part makes int.Parse throw.
			int skill_ref_id = int.Parse(key_part[0]);
			if(_skill_attr_data.TryGetValue(skill_ref_id, out attr_list) == false)
			{
				attr_list = new List<RefSkillActiveSub_Record>();
				_skill_attr_data.Add(skill_ref_id, attr_list);
			}			
			
			attr_list.Add (record);
		}

		/// <summary>
		/// Must run after all rows are parsed, since it sorts each completed group and links it to
		/// the status effect table.
		/// </summary>
		public override void PostLinkDatas2()
		{
			foreach(List<RefSkillActiveSub_Record> data in _skill_attr_data.Values)
			{				
				data.Sort(delegate(RefSkillActiveSub_Record r1, RefSkillActiveSub_Record r2)
				{
					// Orders by seq ascending, so effects seq 3, 1, 2 end up as 1, 2, 3.
					return r1.seq.CompareTo(r2.seq);
				});
				
				foreach(RefSkillActiveSub_Record d in data)
				{
					// The short attr_type widens to int for the lookup; on a miss TryGetValue
					// leaves _rsser null and the error is only logged, so loading continues.
					if(RefSkillStatusEffect.GetInstance()._table_data.TryGetValue(d.attr_type, out d._rsser) == false)
					{
						Debug.LogError("invalid skill status effect - attr_type : " + d.attr_type + ", RefSkillStatusEffect.GetInstance()._table_data.Count : " + RefSkillStatusEffect.GetInstance()._table_data.Count);
					}	
				}
			}
		}
		
		public static RefSkillActiveSub GetInstance()
		{
			if(instance == null) instance = (RefSkillActiveSub)RefData.GetInstance().GetRefTableData("ref_skill_active_sub");
			return instance;
		}
		
		/// <summary>
		/// Returns the stored list itself rather than a copy, so changes by a caller reach the
		/// table; an unknown skill gives null, not an empty list.
		/// </summary>
		public List<RefSkillActiveSub_Record> GetSkillAttr(int skill_ref_id)
		{
			List<RefSkillActiveSub_Record> data = null;			
			
			if(_skill_attr_data.TryGetValue(skill_ref_id, out data) == false)
			{
				return null;
			}
			
			return data;
		}
	}
}
