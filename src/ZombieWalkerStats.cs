/*
 * Shared per-level zombie stats (speeds, health, damage), plus a list component that exposes
 * walker stat entries as object[] through ListAccess.
 */
using UnityEngine;
using System;

[Serializable]
public class ZombieStatsBase
{
	public int level;
	
	public float walkSpeed;
	public float runSpeed;
	public float health;
	public float damage;
}

public class ZombieWalkerStats : ListInterface
{
	/// <summary>
	/// An empty nested subclass that gives the list its own element type.
	/// </summary>
	[Serializable]
	public class StatData : ZombieStatsBase{}
	
	public	StatData[]	list;
	
	// Properties ---------------------------
	
	#region Properties
	
	override public object[] ListAccess { get { return list; } set {list = (StatData[])value;}}
	
	#endregion
}
