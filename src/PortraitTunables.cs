/*
 * Holds a serializable array of portrait entries, each pairing a portrait object with a name
 * string id, exposed as object[] through ListAccess.
 */
using UnityEngine;
using System;

[Serializable]
public class PortraitTunableData : TunableDataBase
{
	public GameObject	portrait;
	public string		nameStringId;
}

public class PortraitTunables : ListInterface
{
	public PortraitTunableData[]		list;
	
	// Properties ---------------------------
	
	#region Properties
	
	override public object[] ListAccess { get { return list; } set {list = (PortraitTunableData[])value;}}
	
	#endregion
}
