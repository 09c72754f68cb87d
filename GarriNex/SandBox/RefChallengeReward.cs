/*
 * Holds challenge reward rows, each giving a rank band (type, min and max) and a reward type and
 * value, under string keys. Single rewards are fetched by key. GetRewardList returns all rewards
 * ordered for display by rank type, then by lower rank bound.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
	public class RefChallengeReward : RefDataTable
	{
		public Dictionary<string, RefChallengeReward_Record> _table_data = new Dictionary<string, RefChallengeReward_Record>();

		public RefChallengeReward()
		{

		}

		public static RefChallengeReward GetInstance()
		{
			return (RefChallengeReward)RefData.GetInstance ().GetRefTableData ("ref_challenge_reward");
		}


		public override void StartParse ()
		{
			_table_data.Clear ();
		}

		public override RefDataRecord MakeNewRecord (string key)
		{
			RefChallengeReward_Record n = new RefChallengeReward_Record ();
			_table_data.Add (key, n);
			return n;
		}


		public RefChallengeReward_Record GetChallengeRewardInfo(string key)
		{
			RefChallengeReward_Record r = null;
			// The key must match the row key exactly, and a missing key gives null.
			if (!_table_data.TryGetValue (key, out r)) {
				return null;
			}

			return r;
		}


		/// <summary>
		/// Builds a new array on each call, so sorting it leaves the table untouched.
		/// </summary>
		public RefChallengeReward_Record[] GetRewardList()
		{
			List<RefChallengeReward_Record> list = new List<RefChallengeReward_Record>();
			
			foreach(RefChallengeReward_Record ir in _table_data.Values)
			{
				list.Add (ir);
			}

			// List.Sort is not stable, so records with equal rank_type and rank_min may come out
			// in any order.
			list.Sort (new Compare_ForDisplay());

			return list.ToArray ();
		}

		public class Compare_ForDisplay : IComparer<RefChallengeReward_Record>
		{
			/// <summary>
			/// Orders by rank_type, then rank_min, both ascending: (1,10), (0,5), (1,1) sort to
			/// (0,5), (1,1), (1,10).
			/// </summary>
			public int Compare(RefChallengeReward_Record a, RefChallengeReward_Record b)
			{
				if(a.rank_type < b.rank_type) return -1;
				if(a.rank_type > b.rank_type) return 1;
				
				if(a.rank_min < b.rank_min) return -1;
				if(a.rank_min > b.rank_min) return 1;
				return 0;
			}
			
		}


		public class RefChallengeReward_Record : RefDataRecord
		{
			public int ref_challenge_id;
			public int rank_type;
			public int rank_min;
			public int rank_max;
			public int reward_type;
			public int reward_value;


			public RefChallengeReward_Record()
			{
				
			}
		}
	}
}
