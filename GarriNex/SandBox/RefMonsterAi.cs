/*
 * Loads monster AI pattern rows and groups them by monster. Each row key begins with the monster
 * id before a colon, and MakeNewRecord files the record under that id. PostLinkDatas then packs
 * each record's non-zero params into an array and sorts every monster's list by pattern_seq.
 * GetMonsterAi hands back the stored list itself through the static instance.
 */
using System.Collections.Generic;
using System;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
	public class RefMonsterAi : RefDataTable
	{
		public class CompareData: IComparer<RefMonsterAi_Record>
		{
			public int Compare(RefMonsterAi_Record a,RefMonsterAi_Record b)
			{
				if(a.pattern_seq<b.pattern_seq) return -1;
				if(a.pattern_seq>b.pattern_seq) return 1;

				return 0;
			}
		}

		public class RefMonsterAi_Record: RefDataRecord
		{
			public int ref_id;
			public int pattern_seq;
			public string target_param;
			public int weighted_value;
			public int param1;
			public int param2;
			public int param3;
			public int param4;
			public int param5;

			public int[] _params=null;

			/// <summary>
			/// Keeps non-zero params in order and drops zeros. For example, param1 4, param2 0 and
			/// param3 7 give [4, 7].
			/// </summary>
			public void _PostLinkData()
			{
				List<int> array=new List<int>();
				if(param1!=0) array.Add(param1);
				if(param2!=0) array.Add(param2);
				if(param3!=0) array.Add(param3);
				if(param4!=0) array.Add(param4);
				if(param5!=0) array.Add(param5);

				this._params=array.ToArray();
			}
		}

		public Dictionary<string, RefMonsterAi_Record> _table_data=new Dictionary<string, RefMonsterAi_Record>();
		private Dictionary<int, List<RefMonsterAi_Record>> _monster_ai_data=new Dictionary<int, List<RefMonsterAi_Record>>();

		public static RefMonsterAi instance=null;
		public RefMonsterAi()
		{
			instance=this;
		}

		public override void StartParse()
		{
			_table_data.Clear();
			_monster_ai_data.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key)
		{
			RefMonsterAi_Record record=new RefMonsterAi_Record();
			_table_data.Add(key, record);

			// Only the part before the first colon is used. A key of "5001:2" files the record
			// under monster 5001, and a non-numeric prefix makes int.Parse throw.
			string[] arr=key.Split(new char[]{':'});
			int monster_ref_id=int.Parse(arr[0]);

			List<RefMonsterAi_Record> ai_list=null;
			if(this._monster_ai_data.TryGetValue(monster_ref_id, out ai_list)==false)
			{
				ai_list=new List<RefMonsterAi_Record>();
				this._monster_ai_data.Add(monster_ref_id, ai_list);
			}

			ai_list.Add(record);

			return record;
		}

		/// <summary>
		/// Returns the shared list, so changes made by a caller affect later lookups. Returns null
		/// when the monster has no rows or no table exists.
		/// </summary>
		public static List<RefMonsterAi_Record> GetMonsterAi(int	monster_ref_id)
		{
			if(instance==null) return null;

			List<RefMonsterAi_Record> rec=null;
			if(instance._monster_ai_data.TryGetValue(monster_ref_id, out rec)==false) return null;
			return rec;
		}

		public override void PostLinkDatas()
		{
			foreach(RefMonsterAi_Record record in _table_data.Values)
			{
				record._PostLinkData();
			}

			foreach(KeyValuePair<int,List<RefMonsterAi_Record>> kv in this._monster_ai_data)
			{
				// List.Sort is not stable, so records with equal pattern_seq may end up in any
				// order.
				kv.Value.Sort(new
				              CompareData());
			}
		}

	}
}
