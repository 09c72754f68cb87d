/*
 * Holds challenge mode grade bands keyed by the raw row key string and maps a league/rank pair or
 * a score to one band. Get builds the key as "league:rank", so rows must be keyed in that form;
 * for example, league 2, rank 3 looks up "2:3".
 */
using TelteLor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GarriNex.SandBox {
	public class RefNewChallengeModeGrade : RefDataTable {
		public class RefNewChallengeModeGrade_Record : RefDataRecord {
			public int league;
			public int rank;
			public int min_score;
			public int max_score;
		}

		private Dictionary<string, RefNewChallengeModeGrade_Record> table_data = new Dictionary<string, RefNewChallengeModeGrade_Record>();

		public RefNewChallengeModeGrade() : base() {
		}

		public static RefNewChallengeModeGrade GetInstance() {
			return (RefNewChallengeModeGrade)RefData.GetInstance().GetRefTableData("ref_new_challenge_mode_grade");
		}

		public override void StartParse() {
			this.table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key) {
			RefNewChallengeModeGrade_Record refRecord = new RefNewChallengeModeGrade_Record();
			this.table_data.Add(key, refRecord);

			return refRecord;
		}

		public RefNewChallengeModeGrade_Record Get(int league, int rank) {
			string key = league + ":" + rank;

			RefNewChallengeModeGrade_Record result = null;
			this.table_data.TryGetValue(key, out result);

			return result;
		}

		/// <summary>
		/// Returns the first row whose inclusive range min_score..max_score contains score, or null
		/// if no band matches. Dictionary enumeration order is not defined, so with overlapping
		/// ranges it is unspecified which row wins.
		/// </summary>
		public RefNewChallengeModeGrade_Record GetByScore(int score) {
			foreach(RefNewChallengeModeGrade_Record row in this.table_data.Values) {
				if (score >= row.min_score && score <= row.max_score) {
					return row;
				}
			}

			return null;
		}

		public List<RefNewChallengeModeGrade_Record> GetList() {
			// The list is new, but the records in it are the table's own objects.
			return this.table_data.Values.ToList();
		}
	}
}
