/*
 * Stores condition rewards under integer keys, each naming a map id, a reward item and a guardian
 * id as sec_int values. Records read these three fields themselves in Parse. GetConditionReward
 * finds a record by map id through a lazily cached table instance.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
	public class RefConditionReward : RefDataTable
	{
		public enum DIVISION { PARTY_WITH_GUARDIAN_IN, PARTY_PARAM_COST, PARTY_GUARDIAN_IN_NUM, PARTY_JOIN_GUARDIAN_RANK }

		public static RefConditionReward instance;

		public Dictionary<int, RefConditionReward_Record> _table_data = new Dictionary<int, RefConditionReward_Record>();
		

		public RefConditionReward()
		{
			
		}

		public static RefConditionReward GetInstance()
		{
			// Only the first call queries RefData; later calls return the cached table.
			if (instance == null)
				instance = (RefConditionReward)RefData.GetInstance().GetRefTableData ("ref_condition_reward");

			return instance;
		}

		public static RefConditionReward_Record GetConditionReward(int map_ref_id)
		{
			RefConditionReward_Record r = null;
			// The lookup uses the integer row key, not the record's own map_ref_id field; a
			// missing key returns null.
			if (!GetInstance ()._table_data.TryGetValue (map_ref_id, out r)) {
				return null;
			}

			return r;
		}

		
		public override void StartParse ()
		{
			_table_data.Clear ();
		}
		

		public override RefDataRecord MakeNewRecord (string key)
		{
			RefConditionReward_Record n = new RefConditionReward_Record ();
			// int.Parse throws on a key that is not an integer, and Add throws if two rows share
			// an id.
			_table_data.Add (int.Parse (key), n);
			return n;
		}


		public class RefConditionReward_Record : RefDataRecord
		{
			public sec_int map_ref_id;
			public sec_int reward_item;
			public sec_int guardian_ref_id;

			public RefConditionReward_Record()
			{

			}
			
			/// <summary>
			/// Replaces the base parse and reads just these three named ints, which must convert
			/// implicitly to sec_int.
			/// </summary>
			public override void Parse (JsonDic ref_data_row)
			{
				this.map_ref_id = ref_data_row.GetInt ("map_ref_id");
				this.reward_item = ref_data_row.GetInt ("reward_item");
				this.guardian_ref_id = ref_data_row.GetInt ("guardian_ref_id");
			}
			
		}


	}
}
