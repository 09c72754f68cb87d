/*
 * Holds per-level multipliers for players, guardians and monster types, stored in sec_int and
 * sec_double fields. GetInstance looks the table up once in the RefData registry and caches it.
 * GetPc, GetGuardian and GetMonster each fetch a level's record through the private Get and pick
 * one column by a numeric type code.
 */
using TelteLor;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.SandBox {
	public class RefPerf : RefDataTable {
		public static RefPerf instance = null;

		public class RefPerf_Record : RefDataRecord {
			public sec_int level;
			public sec_double player;
			public sec_double guardian1;
			public sec_double guardian2;
			public sec_double guardian3;
			public sec_double normal;
			public sec_double boss;
			public sec_double raid1;
			public sec_double raid2;
			public sec_double challenge;

			public override void Parse(TelteLor.MiniJSON.JsonDic ref_data_row) {
				// Each value is read as a plain int or double and converted to its sec_ type by
				// cast.
				this.level = (sec_int)ref_data_row.GetInt("level");
				this.player = (sec_double)ref_data_row.GetDouble("player");
				this.guardian1 = (sec_double)ref_data_row.GetDouble("guardian1");
				this.guardian2 = (sec_double)ref_data_row.GetDouble("guardian2");
				this.guardian3 = (sec_double)ref_data_row.GetDouble("guardian3");
				this.normal = (sec_double)ref_data_row.GetDouble("normal");
				this.boss = (sec_double)ref_data_row.GetDouble("boss");
				this.raid1 = (sec_double)ref_data_row.GetDouble("raid1");
				this.raid2 = (sec_double)ref_data_row.GetDouble("raid2");
				this.challenge = (sec_double)ref_data_row.GetDouble("challenge");
			}
		}

		public Dictionary<int, RefPerf_Record> _table_data = new Dictionary<int, RefPerf_Record>();

		public RefPerf() {
		}

		public override void StartParse() {
			this._table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key) {
			RefPerf_Record refRecord = new RefPerf_Record();
			// The key must parse as an int, and a duplicate key throws.
			this._table_data.Add(int.Parse(key), refRecord);
			return refRecord;
		}

		public static RefPerf GetInstance() {
			// Only the first call queries RefData; later calls return the cached object even if
			// RefData later holds a different one.
			if (instance == null) {
				instance = (RefPerf)RefData.GetInstance().GetRefTableData("ref_perf");
			}

			return instance;
		}

		private RefPerf_Record Get(int level) {
			RefPerf_Record record = null;
			// A missing level is logged and null is returned. The public getters read the record
			// without checking, so in that case they throw NullReferenceException.
			if (!this._table_data.TryGetValue(level, out record)) {
				Debug.LogError("invalid perf level - " + level);
			}

			return record;
		}

		public double GetPc(int level) {
			RefPerf_Record record = this.Get(level);
			return (double)record.player;
		}

		public double GetGuardian(int level, int perf_type) {
			RefPerf_Record record = this.Get(level);

			double result = 0;

			// Codes 1 to 3 select guardian1 to guardian3; any other code returns 0.
			switch(perf_type) {
			case 1:
				result = (double)record.guardian1;
				break;

			case 2:
				result = (double)record.guardian2;
				break;

			case 3:
				result = (double)record.guardian3;
				break;
			}

			return result;
		}

		public double GetMonster(int level, int perf_type) {
			RefPerf_Record record = this.Get(level);

			double result = 0;
			// 11 selects boss, 31 raid1, 32 and 33 both raid2, and 51 challenge. Every other code,
			// including unknown ones, falls back to normal.
			switch(perf_type) {
			case 11:
				result = (double)record.boss;
				break;

			case 31:
				result = (double)record.raid1;
				break;

			case 32:
				result = (double)record.raid2;
				break;

			case 33:
				result = (double)record.raid2;
				break;

			case 51:
				result = (double)record.challenge;
				break;

			default:
				result = (double)record.normal;
				break;
			}

			return result;
		}
	}
}
