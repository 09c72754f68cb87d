/*
 * Holds the daily login reward entries parsed from a JSON list. Each element becomes an
 * EventDailyLoginRewardInfo filled by its own Parse, and the container's revision is bumped once
 * the whole list is rebuilt. Clear and Parse both empty the list first, so old entries never mix
 * with new ones.
 */
namespace GarriNex.SandBox {
	using System;
	using System.Collections.Generic;

	[System.Serializable]
	public class EventDailyLoginRewardContext : BoxedObject {
		
		public List<EventDailyLoginRewardInfo> event_daily_login_reward_list = new List<EventDailyLoginRewardInfo>();
		
		public EventDailyLoginRewardContext() { }
		
		public void Clear() {
			this.event_daily_login_reward_list.Clear();
			this.revision++;
		}

		/// <summary>
		/// Replaces the list; an empty input leaves it empty but still bumps revision.
		/// </summary>
		public void Parse(List<object> event_daily_login_reward_context) {
			this.event_daily_login_reward_list.Clear();
			// The foreach casts each element to JsonDic, so a non-dictionary element throws
			// partway through, leaving the list partly filled and revision unbumped.
			foreach (TelteLor.MiniJSON.JsonDic event_daily_login_reward_info in event_daily_login_reward_context) {
				EventDailyLoginRewardInfo reward_info = new EventDailyLoginRewardInfo();
				reward_info.Parse(event_daily_login_reward_info);
				this.event_daily_login_reward_list.Add(reward_info);
			}
			this.revision++;
		}
	}
}
