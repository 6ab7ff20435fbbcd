using UnityEngine;

/// <summary>
/// Only the path is serialized. The asset is loaded from Resources on first use and cached.
/// </summary>
[System.Serializable]
public class AssetLink
{
	//
	// Serialized Implementation
	//
	
	[SerializeField]
	string	path;

	
	//
	// Transient Implementation
	//
	
	object asset;
	
	
	//
	// Properties
	//
	
	public string Path
	{
		get {
			return path;
		}
		set {
			// Setting a new path reloads at once. Setting the same path keeps the cache.
			if ( path != value )
			{
				path = value;
				asset = Resources.Load( path );
			}
		}
	}
	
	public object Asset
	{
		get {
			// A failed load leaves null, so every access retries the load.
			if ( asset == null )
			{
				asset = Resources.Load( path );
			}
			
			return asset;
		}
	}
	
	/// <summary>
	/// False for an empty path or a failed load.
	/// </summary>
	public bool IsLinked
	{
		get {
			if ( string.IsNullOrEmpty( path ) )
				return false;
			
			// This will load the linkage if not already done!!
			return Asset != null;
		}
	}
	
	
	//
	// Acessors / Transforms
	//
	
	public T As<T>() where T : UnityEngine.Object
	{
		var result = Asset as T;
		
		return result;
	}
	
	//
	// The parent mesh is about to be deleted; make sure to cleanup loaded copies in the resources to allow garbage collection to release memory (if we do not, the game appears to leak memory)
	//
	public void ClearCachedReference()
	{
		asset = null;
	}
	
	//
	// Casts
	//
	
	public static implicit operator UnityEngine.Object( AssetLink link )
	{
		// These casts return null when the asset is missing or of another type.
		return link.Asset as UnityEngine.Object;
	}

	public static implicit operator UnityEngine.GameObject( AssetLink link )
	{
		return link.Asset as UnityEngine.GameObject;
	}

	public static implicit operator UnityEngine.Texture2D( AssetLink link )
	{
		return link.Asset as UnityEngine.Texture2D;
	}

	public static implicit operator UnityEngine.Mesh( AssetLink link )
	{
		return link.Asset as UnityEngine.Mesh;
	}

	public static implicit operator UnityEngine.Material( AssetLink link )
	{
		return link.Asset as UnityEngine.Material;
	}

	public static implicit operator UnityEngine.AudioClip( AssetLink link )
	{
		return link.Asset as UnityEngine.AudioClip;
	}
}
