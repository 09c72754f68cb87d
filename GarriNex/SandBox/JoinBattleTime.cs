/*
 * Parses a friend's battle cool time and reports whether it has ended and how much remains. Both
 * MakeKey overloads build the same "id:type" string that GetKey builds from parsed fields, so an
 * entry can be matched to a character or a guardian.
 */
using System;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	// Cool time of a friend taken into battle, keyed by "account_id:account_type".
	public class JoinBattleTime
	{
		public string account_id;
		public string account_type;
		public int user_uid;
		public DateTime complete_time;

		public static string MakeKey(PlayerCharacter friend_char_data)
		{
			return string.Format("{0}:{1}", friend_char_data.AccountId, friend_char_data.AccountType);
		}

		public static string MakeKey(Friends.FriendGuardian friend_guardian)
		{
			return string.Format("{0}:{1}", friend_guardian.AccountID, friend_guardian.AccountType);
		}

		public string GetKey()
		{
			return string.Format("{0}:{1}", account_id, account_type);
		}

		public void Parse(JsonDic dic)
		{
			account_id = dic.GetString("friend_account_id");
			account_type = dic.GetString("friend_account_type");
			user_uid = dic.GetInt("friend_user_uid");
			complete_time = DateTime.Parse(dic.GetString("cooltime_until"));
		}

		public bool IsCompleted()
		{
			return DateTime.UtcNow >= complete_time;
		}

		public TimeSpan GetRemainTime()
		{
			TimeSpan remain = complete_time - DateTime.UtcNow;
			// Clamped so an expired cool time yields zero rather than a negative span.
			return remain < TimeSpan.Zero ? TimeSpan.Zero : remain;
		}

		public string GetRemainTimeText()
		{
			TimeSpan remain = GetRemainTime();
			// TotalHours keeps counting hours past a day, e.g. 26h 5m 3s shows 26:05:03.
			return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)remain.TotalHours, remain.Minutes, remain.Seconds);
		}
	}
}
