/*
 * Holds a player's daily-login event state, which comes either from a parsed list of login entries
 * or from scalar values set by SetContextData. The "renewal_daily_login_event" patch flag picks
 * the source. When the flag is applied, LoginCount and EventRefId return the scalar fields.
 * Otherwise they return the list length and the "current_event_ref_id_of_daily_login" config
 * value.
 */
namespace GarriNex.SandBox {
	using System;
	using System.Collections.Generic;

	[System.Serializable]
	public class EventDailyLoginContext : BoxedObject {
		
		public List<EventDailyLoginInfo> event_daily_login_list = new List<EventDailyLoginInfo>();
		public int event_ref_id = 0;
		public int login_count = 0;
		public bool rewarded = false;

		public EventDailyLoginContext() { }

		public int LoginCount
		{
			get
			{
				if(VersionConfig.IsPatchApplied("renewal_daily_login_event")) {
					return login_count;
				}
				else {
					return event_daily_login_list.Count;
				}
			}
		}
		public int EventRefId
		{
			get
			{
				if(VersionConfig.IsPatchApplied("renewal_daily_login_event")) {
					return event_ref_id;
				}
				else {
					return RefConfig.GetInstance().GetInt("current_event_ref_id_of_daily_login");
				}
			}
		}

		/// <summary>
		/// Empties only the list; event_ref_id, login_count and rewarded keep their values.
		/// </summary>
		public void Clear() {
			this.event_daily_login_list.Clear();
			this.revision++;
		}

		public void Parse(List<object> event_daily_login_context, bool rewarded) {
			this.rewarded = rewarded;
			this.event_daily_login_list.Clear();
			// Replaces the whole list with the new entries. Every element must be a JsonDic, or
			// the cast in the foreach throws.
			foreach (TelteLor.MiniJSON.JsonDic event_daily_login_info in event_daily_login_context) {
				EventDailyLoginInfo daily_login_info = new EventDailyLoginInfo();
				daily_login_info.Parse(event_daily_login_info);
				this.event_daily_login_list.Add(daily_login_info);
			}
			this.revision++;
		}

		/// <summary>
		/// Writes only the three scalar fields and leaves both the list and revision unchanged.
		/// </summary>
		public void SetContextData(int event_ref_id, int login_count, bool rewarded) {
			this.event_ref_id = event_ref_id;
			this.login_count = login_count;
			this.rewarded = rewarded;
		}
	}
}
