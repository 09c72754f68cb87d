// Stand-in for the AD-X tracking SDK (AdXTracking): events go to a plain list a test may read.
using System.Collections.Generic;

public static class AdXTracking
{
	public static List<string> events = new List<string>();

	public static void reportAppOpen(string appKey, string clientId, string itunesId)
	{
		events.Add("reportAppOpen|" + appKey + "|" + clientId + "|" + itunesId);
	}

	public static void SendAdXEvent(string appKey, string clientId, string eventName, string data, string currency)
	{
		events.Add("SendAdXEvent|" + eventName + "|" + data + "|" + currency);
	}
}
