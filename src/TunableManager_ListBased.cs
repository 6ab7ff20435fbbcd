using UnityEngine;

/// <summary>
/// Finds a list-based tunables component the way GameData finds its data: the prefab
/// "Tunables/&lt;type name&gt;" in Resources (e.g. Tunables/PickupTunables), with the component on
/// its root. Loaded on first use and kept; null, with an error, when the prefab or component is
/// missing.
/// </summary>
public static class TunableManager_ListBased<T> where T : ListInterface
{
	private static T s_dataList;

	public static T getDataList()
	{
		if( s_dataList == null )
		{
			string path = "Tunables/" + typeof(T).ToString();
			GameObject prefab = Resources.Load( path ) as GameObject;
			if( prefab == null )
			{
				L.LogError( "TunableManager: no prefab " + path );
				return null;
			}
			s_dataList = prefab.GetComponent<T>();
			if( s_dataList == null )
			{
				L.LogError( "TunableManager: " + path + " has no " + typeof(T).ToString() );
			}
		}
		return s_dataList;
	}
}
