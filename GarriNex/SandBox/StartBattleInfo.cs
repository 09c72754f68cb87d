/*
 * Holds the map, team type, account and team member uid used to start a battle. SetInfo fills
 * every field, and Clear resets them.
 */
namespace GarriNex.SandBox {
	public class StartBattleInfo {
		public int map_ref_id;
		public int team_type;
		public string account_id;
		public string account_type;
		public int team_member_uid;

		public StartBattleInfo() { }
		
		public void Clear() {
			this.map_ref_id = 0;
			// Team type resets to TeamType.NONE cast to int, not to a bare zero.
			this.team_type = (int)UserBattlePartyInfo.TeamType.NONE;
			this.account_id = string.Empty;
			this.account_type = string.Empty;
			this.team_member_uid = 0;
		}

		public void SetInfo(int map_id, int t_type, string ref_account_id, string ref_account_type, int team_uid) {
			this.map_ref_id = map_id;
			this.team_type = t_type;
			this.account_id = ref_account_id;
			this.account_type = ref_account_type;
			this.team_member_uid = team_uid;
		}
	}
}
