using System.Collections.Generic;

/// <summary>
/// Holds every DebugStat in creation order. Owners only refresh their stats while showDebugStats
/// is on; the debug menu lists them on its main page then.
/// </summary>
public static class DebugStatManager
{
	public static bool showDebugStats = false;

	private static List<DebugStat> s_stats = new List<DebugStat>();

	public static List<DebugStat> Stats
	{
		get { return s_stats; }
	}

	public static void Register( DebugStat stat )
	{
		s_stats.Add( stat );
	}
}
