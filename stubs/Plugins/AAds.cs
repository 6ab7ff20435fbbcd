// Stand-in for the Android ads plugin wrapper (AAds: Tapjoy offer wall and featured app, PlayHaven
// content, Amazon banner ads). Nothing can be fetched without a network, so every call only adds a
// plain line to AAds.Calls ("shown ...", "opened ...", "closed ..."); nothing is awarded. Offer-wall
// points would reach the game through its own callback (ScreenManager_V2.onTapjoyPointsReceived),
// which this stand-in never calls.
using System.Collections.Generic;

public static class AAds
{
	public static readonly List<string> Calls = new List<string>();

	public static void Init()
	{
		Calls.Add("init");
	}

	public static class Amazon
	{
		public static void Init(string adSize)
		{
			Calls.Add("init Amazon " + adSize);
		}
	}

	public static class PlayHaven
	{
		public static void Init(string listenerObject)
		{
			Calls.Add("init PlayHaven " + listenerObject);
		}

		public static void ReportResolution(string resolution)
		{
			Calls.Add("resolution PlayHaven " + resolution);
		}
	}

	public static class Tapjoy
	{
		public static void Init(string listenerObject, string adSize)
		{
			Calls.Add("init Tapjoy " + listenerObject + " " + adSize);
		}

		// Asks the server for earned points: no answer comes back offline.
		public static void GetPoints()
		{
			Calls.Add("points requested Tapjoy");
		}

		public static void ClearPoints()
		{
			Calls.Add("points cleared Tapjoy");
		}

		public static void ActionComplete(string actionId)
		{
			Calls.Add("action complete Tapjoy " + actionId);
		}

		// The offer wall has nothing to load offline, so it closes at once.
		public static void Launch()
		{
			Calls.Add("opened Tapjoy offer wall");
			Calls.Add("closed Tapjoy offer wall");
		}

		public static void ShowFeaturedApp()
		{
			Calls.Add("shown Tapjoy featured app");
			Calls.Add("closed Tapjoy featured app");
		}
	}
}
