/*
 * Holds skill status effects keyed by an integer id, fetched from RefData once and then cached.
 * The static GetStatusEffect routes through that cached instance for a single lookup, and
 * RefSkillActiveSub reads _table_data directly to link its records.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefSkillStatusEffect : RefDataTable
	{
		public class RefSkillStatusEffect_Record : RefDataRecord
		{
			public int ref_id;
			public short status_type;
			public int status_group;
			public byte param1_type;
			public byte param2_type;
			public byte param3_type;
			public string icon;
			public string back_texture;
			public string effect_obj1;
			public string effect_obj2;
			public string effect_obj3;
		}

		public static RefSkillStatusEffect instance;
		/// <summary>
		/// Keys are int.Parse of the row key; other tables look records up here by their own id
		/// values.
		/// </summary>
		public Dictionary<int, RefSkillStatusEffect_Record> _table_data = new Dictionary<int, RefSkillStatusEffect_Record>();
		
		public RefSkillStatusEffect()
		{
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key)
		{
			RefSkillStatusEffect_Record new_st_record = new RefSkillStatusEffect_Record();			
			// A non-numeric key makes int.Parse throw; a repeated one makes Add throw.
			_table_data.Add (int.Parse(key), new_st_record);
			return new_st_record;
		}

		public static RefSkillStatusEffect GetInstance()
		{
			// Filled on first use and kept for later calls; nothing here resets it.
			if(instance == null) instance = (RefSkillStatusEffect)RefData.GetInstance().GetRefTableData("ref_skill_status_effect");
			return instance;
		}

		/// <summary>
		/// Static, so callers need no instance; a missing id returns null without logging.
		/// </summary>
		public static RefSkillStatusEffect.RefSkillStatusEffect_Record GetStatusEffect(int status_effect_ref_id)
		{
			RefSkillStatusEffect.RefSkillStatusEffect_Record data;
			if(GetInstance()._table_data.TryGetValue(status_effect_ref_id, out data) == false)
			{
				return null;
			}
			
			return data;
		}
	}
}
