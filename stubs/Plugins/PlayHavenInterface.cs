// Stand-in for the PlayHaven content SDK binding (PlayHavenInterface). Content cannot be fetched
// without a network: each publisher content request is added to PlayHavenInterface.Calls and then
// dismissed at once, raising OnDismiss with its placement, as a failed request does on a phone.
using System;
using System.Collections.Generic;

public static class PlayHavenInterface
{
	public static readonly List<string> Calls = new List<string>();

	public static event Action<string> OnDismiss;

	public static void Init(string token, string secret)
	{
		Calls.Add("init");
	}

	public static void Destroy()
	{
		Calls.Add("destroyed");
	}

	public static void StartPublisherContentRequest(string placement, bool showsOverlayImmediately, bool animated = true)
	{
		Calls.Add("requested " + placement);
		Calls.Add("closed " + placement);
		if (OnDismiss != null)
		{
			OnDismiss(placement);
		}
	}
}
