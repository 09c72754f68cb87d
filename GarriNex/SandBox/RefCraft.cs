/*
 * Stores craft recipes under integer craft ids, each giving a required expertise bit mask, the
 * product and required item with their counts, a time and gold and cash costs. Each row is turned
 * into a record, which is then parsed. GetList returns the recipes that a character's expertise
 * mask fully covers, sorted by craft id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;


namespace GarriNex.SandBox
{
	public class RefCraft : RefDataTable
	{
		public Dictionary<int, RefCraft_Record> _table_data = new Dictionary<int, RefCraft_Record>();
		
		
		
		public RefCraft()
		{
			
		}		
		
		public override void StartParse ()
		{
			_table_data.Clear ();
		}
		
		public override RefDataRecord MakeNewRecord (string key)
		{
			// int.Parse throws on a non-numeric key, and a repeated id makes Add throw.
			int new_key = int.Parse(key);
			RefCraft_Record n = new RefCraft_Record ();
			_table_data.Add (new_key, n);
			return n;
		}

		public override void ParseSingleRecord (string key, JsonDic row_content)
		{
			// The record is registered in the table before Parse fills its fields from the row.
			RefCraft_Record record = MakeNewRecord(key) as RefCraft_Record;
			
			record.Parse( row_content );
		}

		public RefCraft_Record FindCraftData(int craft_ref_id)
		{
			RefCraft_Record r = null;
			if (!_table_data.TryGetValue (craft_ref_id, out r)) {
				return null;
			}

			return r;
		}
		


		/// <summary>
		/// Builds a new array on each call. A recipe whose require_expertise is 0 is never
		/// returned.
		/// </summary>
		public RefCraft_Record[] GetList(int char_mask)
		{
			List<RefCraft_Record> list = new List<RefCraft_Record>();


			foreach(RefCraft_Record rc in _table_data.Values)
			{
				// Every required bit must be set in char_mask. With require 6 and mask 7, 6 & 7 =
				// 6, so the recipe is kept. With mask 5, 6 & 5 = 4, so it is dropped.
				if(rc.require_expertise != 0 && (rc.require_expertise & char_mask) == rc.require_expertise)
				{
					list.Add (rc);
				}
			}

			list.Sort (new Sort_By_Id());

			return list.ToArray ();
		}


		public static RefCraft GetInstance()
		{
			return (RefCraft)RefData.GetInstance ().GetRefTableData ("ref_craft");
		}

		
		public class Sort_By_Id : IComparer<RefCraft_Record>
		{
			public int Compare(RefCraft_Record a, RefCraft_Record b)
			{
				// Sorts ascending by craft_ref_id, the id read from the row rather than the table
				// key.
				if(a.craft_ref_id < b.craft_ref_id) return -1;
				if(a.craft_ref_id > b.craft_ref_id) return 1;
				return 0;
			}
			
		}



		public class RefCraft_Record : RefDataRecord
		{
			public int craft_ref_id;
			public string craft_name;
			public int require_expertise;
			public int product_ref_id;
			public int product_count;
			public int requirement_ref_id;
			public int requirement_count;
			public int craft_time_min;
			public int cost_gold;
			public int cost_cash;
			
			public RefCraft_Record()
			{
				
			}
		}
		
		
	}
}
