using System.IO;
using UnityEngine;

/// <summary>
/// Downloaded data bundles (GameData.unity3d, GameVersion.unity3d) are kept in the app's local
/// storage, Application.persistentDataPath, where the update system saves them. None ships with
/// the game and none has been downloaded here, so DoesBundleExist is false and GameData reads its
/// built-in Resources copies. This build has no reader for the engine's bundle format: asking it
/// to open one logs an error and never calls back, and no asset counts as loaded.
/// </summary>
public static class BundleLoader
{
	public static bool DoesBundleExist( string bundlePath )
	{
		return File.Exists( LocalPath( bundlePath ) );
	}

	public static void LoadBundleAsync( string bundlePath, System.Action onLoaded )
	{
		if( !DoesBundleExist( bundlePath ) )
		{
			L.LogError( "BundleLoader: no bundle at " + LocalPath( bundlePath ) );
			return;
		}
		L.LogError( "BundleLoader: cannot open " + LocalPath( bundlePath ) + ", this build reads no bundles" );
	}

	public static void LoadAssetAsync( string assetPath, System.Action onLoaded )
	{
		L.LogError( "BundleLoader: no bundle is open to load " + assetPath + " from" );
	}

	public static bool IsAssetLoaded( string assetPath )
	{
		return false;
	}

	public static Object GetLoadedAsset( string assetPath )
	{
		return null;
	}

	private static string LocalPath( string bundlePath )
	{
		return Path.Combine( Application.persistentDataPath, bundlePath );
	}
}
