/*
 * One reward row for the daily login event: the owning event id, days until the reward and a
 * rewarded flag, all held in the secure wrapper types. Parse fills every field from a JSON
 * dictionary and Clear zeroes them, and both bump revision.
 */
namespace GarriNex.SandBox {
	using System;
	using garrinex_secure = TelteLor;

	[System.Serializable]
	public class EventDailyLoginRewardInfo : BoxedObject {
		
		public garrinex_secure.sec_int event_ref_id;
		public garrinex_secure.sec_int days_to_reward;
		public garrinex_secure.sec_byte rewarded;
		
		public EventDailyLoginRewardInfo() { }
		
		public void Clear() {
			this.event_ref_id = 0;
			this.days_to_reward = 0;
			this.rewarded = 0;
			this.revision++;
		}

		/// <summary>
		/// The rewarded value is truncated to a byte, so values above 255 wrap.
		/// </summary>
		public void Parse(TelteLor.MiniJSON.JsonDic reward_info) {
			this.event_ref_id = reward_info.GetInt("event_ref_id");
			this.days_to_reward = reward_info.GetInt("days_to_reward");
			this.rewarded = (byte)reward_info.GetInt("rewarded");
			this.revision++;
		}
		
	}
}
