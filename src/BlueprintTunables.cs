/*
 * Holds a serializable array of blueprint entries, each with six tier portion values, and exposes
 * it as object[] through ListAccess. The setter casts the value back to the typed array.
 */
using UnityEngine;
using System;

[Serializable]
public class BlueprintTunableData : TunableDataBase
{
	/// <summary>
	/// Portion for the common tier. The five fields after it cover the higher tiers.
	/// </summary>
	public float portionCommon;
	public float portionUncommon;
	public float portionSuperior;
	public float portionRare;
	public float portionLegendary;
	public float portionUnique;
}

public class BlueprintTunables : ListInterface
{
	public BlueprintTunableData[] list;
	
	// Properties ---------------------------
	
	#region Properties
	
	override public object[] ListAccess { get { return list; } set {list = (BlueprintTunableData[])value;}}
	
	#endregion
}
