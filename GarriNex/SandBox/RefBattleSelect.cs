/*
 * Holds battle-select rows under "ref_id:slot_id" string keys, each naming up to six monster
 * reference ids. Parsing clears the table and registers one record per row key. A later pass turns
 * each record's six id fields into a compact list, and Get finds records through a lazily cached
 * table.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
	public class RefBattleSelect : RefDataTable
	{
		/// <summary>
		/// Filled by GetInstance on first use and returned unchanged on every later call.
		/// </summary>
		public static RefBattleSelect instance;

		public Dictionary<string, RefBattleSelect_Record> _table_data = new Dictionary<string, RefBattleSelect_Record>();

		public RefBattleSelect()
		{
			
		}

		public override void StartParse ()
		{
			_table_data.Clear ();
		}

		public override RefDataRecord MakeNewRecord (string key)
		{
			RefBattleSelect_Record n = new RefBattleSelect_Record ();
			// Dictionary.Add throws on a repeated key, so each row key must be unique in the
			// table.
			_table_data.Add (key, n);

			return n;
		}

		/// <summary>
		/// Until this pass runs, GetMonsterRefIdList returns null for every record.
		/// </summary>
		public override void PostLinkDatas2 ()
		{
			foreach(RefBattleSelect_Record r in _table_data.Values)
			{
				r.BuildData();
			}
		}

		public static RefBattleSelect GetInstance()
		{
			if (instance == null)
				instance = (RefBattleSelect)RefData.GetInstance().GetRefTableData ("ref_battle_select");
			return instance;
		}
		

		public static RefBattleSelect_Record Get(int ref_id,int slot_id)
		{
			RefBattleSelect_Record r = null;
			// The key must match the row key text exactly: Get(3, 2) looks up "3:2", and a missing
			// key gives null.
			if (!GetInstance ()._table_data.TryGetValue (ref_id + ":" + slot_id, out r)) {
				return null;
			}
			return r;
		}
		


		public class RefBattleSelect_Record : RefDataRecord
		{
			public int ref_id;
			public int slot_id;
			public int monster_ref_id1;
			public int monster_ref_id2;
			public int monster_ref_id3;
			public int monster_ref_id4;
			public int monster_ref_id5;
			public int monster_ref_id6;

			List<int> monster_ref_id_list;

			public RefBattleSelect_Record()
			{

			}


			/// <summary>
			/// Copies only ids above zero and keeps their slot order, so ids 5, 0, 7, 0, 0, 0 give
			/// [5, 7].
			/// </summary>
			public void BuildData()
			{
				if (monster_ref_id_list == null)
					monster_ref_id_list = new List<int> ();

				if(0 < monster_ref_id1)
				{
					monster_ref_id_list.Add (monster_ref_id1);
				}
				
				if(0 < monster_ref_id2)
				{
					monster_ref_id_list.Add (monster_ref_id2);
				}

				if(0 < monster_ref_id3)
				{
					monster_ref_id_list.Add (monster_ref_id3);
				}

				if(0 < monster_ref_id4)
				{
					monster_ref_id_list.Add (monster_ref_id4);
				}

				if(0 < monster_ref_id5)
				{
					monster_ref_id_list.Add (monster_ref_id5);
				}

				if(0 < monster_ref_id6)
				{
					monster_ref_id_list.Add (monster_ref_id6);
				}


			}


			public List<int> GetMonsterRefIdList()
			{
				// Returns the stored list itself, so callers that change it change the record.
				return monster_ref_id_list;
			}


		}
	}
}
