/*
 * Holds challenge mode reward rows keyed by integer id and groups them by league and rank for two
 * kinds of reward. After loading, PostLinkDatas puts each row into a "league:rank" list: in
 * table_data_by_score when reward_type is 1, and in table_data_by_best_score when it is 2.
 * GetByScore and GetByBestScore read those lists. Rows of any other reward_type remain only in
 * table_data.
 */
using TelteLor;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.SandBox {
	public class RefNewChallengeModeReward : RefDataTable {
		public class RefNewChallengeModeReward_Record : RefDataRecord {
			public int ref_id;
			public int league;
			public int rank;
			public int reward_type;
			public int reward_param_type;
			public int reward_param1;
			public int reward_param2;
			public int reward_param3;
		}

		private Dictionary<int, RefNewChallengeModeReward_Record> table_data = new Dictionary<int, RefNewChallengeModeReward_Record>();
		/// <summary>
		/// Both indexes are rebuilt from table_data; MakeNewRecord never fills them.
		/// </summary>
		private Dictionary<string, List<RefNewChallengeModeReward_Record>> table_data_by_score = new Dictionary<string, List<RefNewChallengeModeReward_Record>>();
		private Dictionary<string, List<RefNewChallengeModeReward_Record>> table_data_by_best_score = new Dictionary<string, List<RefNewChallengeModeReward_Record>>();

		public RefNewChallengeModeReward() : base() {
		}

		public static RefNewChallengeModeReward GetInstance() {
			return (RefNewChallengeModeReward)RefData.GetInstance().GetRefTableData("ref_new_challenge_mode_reward");
		}

		public override void StartParse() {
			this.table_data.Clear();
			this.table_data_by_score.Clear();
			this.table_data_by_best_score.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key) {
			RefNewChallengeModeReward_Record refRecord = new RefNewChallengeModeReward_Record();
			this.table_data.Add(int.Parse(key), refRecord);

			return refRecord;
		}

		public override void PostLinkDatas() {
			// Cleared again so a second run does not add each row to its list twice.
			this.table_data_by_score.Clear();
			this.table_data_by_best_score.Clear();

			foreach(RefNewChallengeModeReward_Record row in this.table_data.Values) {
				string key = row.league + ":" + row.rank;

				List<RefNewChallengeModeReward_Record> result = null;

				switch(row.reward_type) {
				case 1:
					if (!this.table_data_by_score.TryGetValue(key, out result)) {
						result = new List<RefNewChallengeModeReward_Record>();
						this.table_data_by_score.Add(key, result);
					}

					break;

				case 2:
					if (!this.table_data_by_best_score.TryGetValue(key, out result)) {
						result = new List<RefNewChallengeModeReward_Record>();
						this.table_data_by_best_score.Add(key, result);
					}

					break;
				}

				// result stays null for reward types other than 1 and 2, so those rows are
				// skipped.
				if (result != null) {
					result.Add(row);
				}
			}
		}

		/// <summary>
		/// Returns the stored list itself, not a copy, or null when that league/rank has no type 1
		/// rewards; callers must check for null.
		/// </summary>
		public List<RefNewChallengeModeReward_Record> GetByScore(int league, int rank) {
			string key = league + ":" + rank;

			List<RefNewChallengeModeReward_Record> result = null;
			this.table_data_by_score.TryGetValue(key, out result);

			return result;
		}

		/// <summary>
		/// Same as GetByScore, for type 2 rows.
		/// </summary>
		public List<RefNewChallengeModeReward_Record> GetByBestScore(int league, int rank) {
			string key = league + ":" + rank;

			List<RefNewChallengeModeReward_Record> result = null;
			this.table_data_by_best_score.TryGetValue(key, out result);

			return result;
		}
	}
}
