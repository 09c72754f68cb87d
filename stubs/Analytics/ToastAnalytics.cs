// Stand-in for NHN Toast Analytics (Toast.Analytics.GameAnalytics): events go to a plain list a test may read.
using System.Collections.Generic;
using System.Globalization;

namespace Toast.Analytics
{
	public static class GameAnalytics
	{
		public static List<string> events = new List<string>();

		public static void tracePurchase(string itemCode, float payment, float unitCost, string currency, int level)
		{
			events.Add(string.Format(CultureInfo.InvariantCulture, "tracePurchase|{0}|{1}|{2}|{3}|{4}", itemCode, payment, unitCost, currency, level));
		}

		public static void traceFriendCount(int count)
		{
			events.Add("traceFriendCount|" + count);
		}
	}
}
