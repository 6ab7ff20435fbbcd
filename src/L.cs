using UnityEngine;

/// <summary>
/// The game's short logging calls. Everything goes to the console through Debug; Assert only logs
/// (as an error) when its condition fails and never stops the game.
/// </summary>
public static class L
{
	public static void Log( object message )
	{
		Debug.Log( message );
	}

	public static void LogWarning( object message )
	{
		Debug.LogWarning( message );
	}

	public static void LogError( object message )
	{
		Debug.LogError( message );
	}

	public static void Assert( bool condition, string message )
	{
		if( !condition )
		{
			Debug.LogError( "ASSERT FAILED: " + message );
		}
	}
}
