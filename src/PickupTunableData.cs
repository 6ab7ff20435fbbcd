/*
 * Serializable pickup settings; value is the amount Ammo, Credit and Health pickups apply.
 */
using System;
using UnityEngine;

[Serializable]
public class PickupTunableData : TunableDataBase
{
	public float spawnPercent;
	public Color color;
	public PrimitiveType shape;
	public float value;
}
