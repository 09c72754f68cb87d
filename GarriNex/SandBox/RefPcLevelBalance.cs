/*
 * Maps a level gap to balance rates, clamping the gap into the range of configured keys. After
 * loading, PostLinkDatas finds the smallest and largest integer keys, and Get clamps to them
 * before the lookup.
 */
using TelteLor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GarriNex.SandBox {
	public class RefPcLevelBalance : RefDataTable {
		public class RefPcLevelBalance_Record : RefDataRecord {
			public int level_gap;
			public double dodge_rate;
			public double exp_rate;
		}

		private int min_level_gap;
		private int max_level_gap;

		private Dictionary<int, RefPcLevelBalance_Record> table_data = new Dictionary<int, RefPcLevelBalance_Record>();

		public RefPcLevelBalance() : base() {
		}

		public static RefPcLevelBalance GetInstance() {
			return (RefPcLevelBalance)RefData.GetInstance().GetRefTableData("ref_pc_level_balance");
		}

		public override void StartParse() {
			this.table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key) {
			RefPcLevelBalance_Record refRecord = new RefPcLevelBalance_Record();
			this.table_data.Add(int.Parse(key), refRecord);

			return refRecord;
		}

		public override void PostLinkDatas() {
			// Both bounds start at 0, so the range always includes 0: keys -3..5 give -3 and 5,
			// while keys 1..5 give 0 and 5.
			this.min_level_gap = 0;
			this.max_level_gap = 0;

			foreach(int key in this.table_data.Keys) {
				if (this.min_level_gap > key) {
					this.min_level_gap = key;
				}
				else if (this.max_level_gap < key) {
					this.max_level_gap = key;
				}
			}
		}

		public RefPcLevelBalance_Record Get(int level_gap) {
			// With bounds -3 and 5, Get(9) uses 5 and Get(-10) uses -3. Gaps inside the range are
			// not rounded, so a gap with no row returns null; this includes 0 when no row has that
			// key.
			level_gap = Math.Min(level_gap, this.max_level_gap);
			level_gap = Math.Max(level_gap, this.min_level_gap);

			RefPcLevelBalance_Record result = null;
			this.table_data.TryGetValue(level_gap, out result);

			return result;
		}
	}
}
