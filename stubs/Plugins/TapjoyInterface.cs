// Stand-in for the Tapjoy offer-wall SDK binding (TapjoyInterface). There is no Tapjoy server to
// reach: the point pool reads 0, spending from it fails, and an opened offer wall closes at once.
// Each open and close is added to TapjoyInterface.Calls; nothing is awarded.
using System.Collections.Generic;

public static class TapjoyInterface
{
	public static readonly List<string> Calls = new List<string>();

	public static void Initialize(string appId, string appSecret, bool enableDebug)
	{
		Calls.Add("initialized " + appId);
	}

	public static void OnResume()
	{
	}

	public static void Update()
	{
	}

	public static void Destroy()
	{
		Calls.Add("destroyed");
	}

	public static void OpenTapjoyInterface()
	{
		// Nothing to load without a network, so the wall closes at once.
		Calls.Add("opened offer wall");
		Calls.Add("closed offer wall");
	}

	public static bool InterfaceIsOpen()
	{
		return false;
	}

	public static uint GetServerTapjoyPoints()
	{
		return 0;
	}

	public static bool ConsumeServerTapjoyPoints(uint points)
	{
		return false;
	}

	// The exchange rate is set on the Tapjoy server; with none reachable, a point counts as one.
	public static uint ConvertPointsToGameCurrency(uint points)
	{
		return points;
	}
}
