// Stand-in for the GameAnalytics Unity SDK v1 (GA.API): events go to a plain list a test may read.
using System.Collections.Generic;
using System.Globalization;

public static class GA
{
	public static List<string> events = new List<string>();

	public static class API
	{
		public static class Design
		{
			public static void NewEvent(string eventName)
			{
				events.Add("Design|" + eventName);
			}

			public static void NewEvent(string eventName, float value)
			{
				events.Add("Design|" + eventName + "|" + value.ToString(CultureInfo.InvariantCulture));
			}
		}

		public static class Business
		{
			public static void NewEvent(string eventName, string currency, int amount)
			{
				events.Add("Business|" + eventName + "|" + currency + "|" + amount);
			}
		}
	}
}
