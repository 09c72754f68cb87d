/*
 * Maps a recharge count to its cost row, with counts above the highest configured one reusing the
 * top row. After loading, PostLinkDatas scans all rows for the largest recharge_count, and Get
 * clamps to that value before the lookup.
 */
using TelteLor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GarriNex.SandBox {
	public class RefNewChallengeModeRechargeCost : RefDataTable {
		public class RefNewChallengeModeRechargeCost_Record : RefDataRecord {
			public int recharge_count;
			public int cost_type;
			public int cost;
		}

		private int max_recharge_count;

		private Dictionary<int, RefNewChallengeModeRechargeCost_Record> table_data = new Dictionary<int, RefNewChallengeModeRechargeCost_Record>();

		public RefNewChallengeModeRechargeCost() : base() {
		}

		public static RefNewChallengeModeRechargeCost GetInstance() {
			return (RefNewChallengeModeRechargeCost)RefData.GetInstance().GetRefTableData("ref_new_challenge_mode_recharge_cost");
		}

		public override void StartParse() {
			this.table_data.Clear();
			this.max_recharge_count = 0;
		}

		public override RefDataRecord MakeNewRecord(string key) {
			RefNewChallengeModeRechargeCost_Record refRecord = new RefNewChallengeModeRechargeCost_Record();
			this.table_data.Add(int.Parse(key), refRecord);

			return refRecord;
		}

		public override void PostLinkDatas() {
			this.max_recharge_count = 0;
			foreach(RefNewChallengeModeRechargeCost_Record row in this.table_data.Values) {
				// Starts from 0, so an empty table leaves the cap at 0.
				this.max_recharge_count = Math.Max(row.recharge_count, this.max_recharge_count);
			}
		}

		public RefNewChallengeModeRechargeCost_Record Get(int recharge_count) {
			// With rows 1 to 5, Get(8) looks up 5. The cap comes from the recharge_count fields,
			// while the lookup uses the integer row keys. Counts below the cap are not adjusted,
			// so a count with no key returns null.
			recharge_count = Math.Min(recharge_count, this.max_recharge_count);

			RefNewChallengeModeRechargeCost_Record result = null;
			this.table_data.TryGetValue(recharge_count, out result);

			return result;
		}
	}
}
