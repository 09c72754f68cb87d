/*
 * Holds combination rows under string keys, each giving an item type and grade, three weighted
 * values, a level range and a combine time. The table only parses and stores the rows. Callers
 * read _table_data directly.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
	public class RefCombination : RefDataTable
	{
		public Dictionary<string, RefCombination_Record> _table_data = new Dictionary<string, RefCombination_Record>();
		

		public RefCombination()
		{
			
		}

		
		public override void StartParse ()
		{
			// Empties the table so that rows from an earlier parse do not remain.
			_table_data.Clear ();
		}
		
		public override RefDataRecord MakeNewRecord (string key)
		{
			RefCombination_Record n = new RefCombination_Record ();
			// A repeated row key makes Dictionary.Add throw.
			_table_data.Add (key, n);
			return n;
		}

		public static RefCombination GetInstance()
		{
			// Fetches the table from RefData afresh on each call.
			return (RefCombination)RefData.GetInstance ().GetRefTableData ("ref_combination");
		}

		public class RefCombination_Record : RefDataRecord
		{
			public int item_type;
			public int item_grade;
			public int weighted_value_q1;
			public int weighted_value_q2;
			public int weighted_value_q3;
			public int level_min;
			public int level_max;
			public int time_to_combine;

			public RefCombination_Record()
			{
				
			}
		}
		
		
	}
}
