/*
 * Holds a serializable array of dialogue entries, each with a name string id and a text string id,
 * exposed as object[] via ListAccess.
 */
using UnityEngine;
using System;

[Serializable]
public class DialogueTunableData : TunableDataBase
{
	public string nameStringId;
	public string textStringId;
}

public class DialogueTunables : ListInterface
{
	public DialogueTunableData[]		list;
	
	// Properties ---------------------------
	
	#region Properties
	
	override public object[] ListAccess { get { return list; } set {list = (DialogueTunableData[])value;}}
	
	#endregion
}
