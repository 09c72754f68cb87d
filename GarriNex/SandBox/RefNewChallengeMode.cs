/*
 * Holds challenge mode entries keyed by integer id and answers lookups by id and by neighbour in
 * ref_id order. The table object is fetched from the shared RefData registry under
 * "ref_new_challenge_mode". StartParse empties the dictionary and MakeNewRecord adds one empty
 * record per row key, so a reload starts clean. GetPrev and GetNext copy every record, sort them
 * by ref_id with CompareRefID and walk the sorted list.
 */
using TelteLor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GarriNex.SandBox {
	public class RefNewChallengeMode : RefDataTable {
		public class RefNewChallengeMode_Record : RefDataRecord {
			public int ref_id;
			public string res_image;
			public string res_image_floor;
			public string res_obj;
			public string res_map_obj;
			public int event_turn;
		}

		private Dictionary<int, RefNewChallengeMode_Record> table_data = new Dictionary<int, RefNewChallengeMode_Record>();

		public RefNewChallengeMode() : base() {
		}

		public static RefNewChallengeMode GetInstance() {
			return (RefNewChallengeMode)RefData.GetInstance().GetRefTableData("ref_new_challenge_mode");
		}

		public override void StartParse() {
			this.table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key) {
			RefNewChallengeMode_Record refRecord = new RefNewChallengeMode_Record();
			// The key must parse as an int, or int.Parse throws FormatException. It must also be
			// unique, or Dictionary.Add throws ArgumentException.
			this.table_data.Add(int.Parse(key), refRecord);

			return refRecord;
		}

		public RefNewChallengeMode_Record Get(int ref_id) {
			RefNewChallengeMode_Record result = null;
			this.table_data.TryGetValue(ref_id, out result);

			return result;
		}

		/// <summary>
		/// Returns the record whose ref_id comes just before the given one. With ids 10, 20 and 30,
		/// GetPrev(20) gives 10 and GetPrev(10) gives null. If no record has that ref_id, the loop
		/// never breaks and the largest record is returned.
		/// </summary>
		public RefNewChallengeMode_Record GetPrev(int ref_id) {
			List<RefNewChallengeMode_Record> sort_data = new List<RefNewChallengeMode_Record>();
			foreach(KeyValuePair<int, RefNewChallengeMode_Record> kv in this.table_data) {
				sort_data.Add(kv.Value);
			}

			sort_data.Sort(new CompareRefID());

			RefNewChallengeMode_Record prev = null;
			foreach(RefNewChallengeMode_Record record in sort_data) {
				if (record.ref_id == ref_id) {
					break;
				}

				prev = record;
			}

			return prev;
		}

		/// <summary>
		/// Works like GetPrev on the descending list: GetNext(20) gives 30, GetNext(30) gives null,
		/// and an unknown ref_id yields the smallest record.
		/// </summary>
		public RefNewChallengeMode_Record GetNext(int ref_id) {
			List<RefNewChallengeMode_Record> sort_data = new List<RefNewChallengeMode_Record>();
			foreach(KeyValuePair<int, RefNewChallengeMode_Record> kv in this.table_data) {
				sort_data.Add(kv.Value);
			}

			sort_data.Sort(new CompareRefID());
			sort_data.Reverse();

			RefNewChallengeMode_Record next = null;
			foreach(RefNewChallengeMode_Record record in sort_data) {
				if (record.ref_id == ref_id) {
					break;
				}

				next = record;
			}

			return next;
		}

		/// <summary>
		/// Orders by the record's ref_id field, not by the dictionary key.
		/// </summary>
		public class CompareRefID : IComparer<RefNewChallengeMode_Record> {
			public int Compare(RefNewChallengeMode_Record x, RefNewChallengeMode_Record y) {
				if (x.ref_id < y.ref_id)
					return -1;
				else if (x.ref_id > y.ref_id)
					return 1;
				else
					return 0;
			}
		}
	}
}
