/*
 * Holds PvP reward rows keyed by string and returns them filtered by rank type in display order.
 * GetRewardList keeps the rows whose rank_type equals the requested RankType value, or all rows
 * for RankType.All, then sorts them with Compare_ForDisplay.
 */
using TelteLor;
using System;
using System.Linq;
using UnityEngine;

namespace GarriNex.SandBox {
	public class RefPvpReward : RefDataTable {
		public enum RewardType { Money, Ruby, Pvp_Point, Leaf, StarMily }

		public class RefPvpReward_Record : RefDataRecord {
			public int rank_type;
			public double rank_min;
			public double rank_max;
			public int reward_index;	// 보상 등급
			public int reward_type;
			public int reward_param1;
			public int reward_param2;
			public int reward_param3;
		}

		public override void StartParse() {
			this._table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key) {
			RefPvpReward_Record refRecord = new RefPvpReward_Record();
			this._table_data.Add(key, refRecord);
			return refRecord;
		}

	  // ------------------------------------------  Misc  ------------------------------------------
		public System.Collections.Generic.Dictionary<string, RefPvpReward_Record> _table_data = new System.Collections.Generic.Dictionary<string, RefPvpReward_Record>();
		/// <summary>
		/// Exposes the same dictionary, so changes made through it affect GetRewardList.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, RefPvpReward_Record> table {
			get {
				return this._table_data;
			}
		}

		public static RefPvpReward GetInstance() {
			return (RefPvpReward)RefData.GetInstance().GetRefTableData("ref_pvp_reward");
		}

		public enum RankType {
			All = 0,
			Rank = 1,
			Toprate = 2,
			JoinCount = 3,
		}

		public RefPvpReward_Record [] GetRewardList(RankType rank_type) {
			System.Collections.Generic.List<RefPvpReward_Record> result = new System.Collections.Generic.List<RefPvpReward_Record>();

			foreach(RefPvpReward_Record record in this._table_data.Values) {
				// Rows are matched by casting the enum to int, so a rank_type value with no
				// RankType member is returned only under All.
				if (rank_type == RankType.All || (int)rank_type == record.rank_type) {
					result.Add(record);
				}
			}

			// Orders by rank_type, then by rank_min ascending. List.Sort is unstable, so rows
			// equal on both fields have no defined order.
			result.Sort(new Compare_ForDisplay());

			return result.ToArray();
		}

		public class Compare_ForDisplay : System.Collections.Generic.IComparer<RefPvpReward_Record> {
			public int Compare(RefPvpReward_Record x, RefPvpReward_Record y) {
				if (x.rank_type < y.rank_type) return -1;
				else if (x.rank_type > y.rank_type) return 1;
				else {
					if (x.rank_min < y.rank_min) return -1;
					else if (x.rank_min > y.rank_min) return 1;
					else return 0;
				}
			}
		}
	}
}
