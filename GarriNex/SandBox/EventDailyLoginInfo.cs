/*
 * Holds one daily-login entry in TelteLor's sec_string and sec_int types, filled from the
 * "login_date" and "repeated_count" JSON keys.
 */
namespace GarriNex.SandBox {
	using System;
	using System.Text;
	using garrinex_secure = TelteLor;

	[System.Serializable]
	public class EventDailyLoginInfo : BoxedObject {
		
		public garrinex_secure.sec_string	login_date;
		public garrinex_secure.sec_int		repeated_count;
		
		public EventDailyLoginInfo() { }
		
		/// <summary>
		/// Both Clear and Parse increment the revision counter inherited from BoxedObject after
		/// changing the fields.
		/// </summary>
		public void Clear() {
			this.login_date = string.Empty;
			this.repeated_count = 0;
			this.revision++;
		}

		public void Parse(TelteLor.MiniJSON.JsonDic daily_login_info) {
			this.login_date = daily_login_info.GetString("login_date");
			this.repeated_count = daily_login_info.GetInt("repeated_count");
			this.revision++;
		}

		
	}
}
