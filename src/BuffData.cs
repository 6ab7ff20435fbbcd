/*
 * Collectible data that pairs a buff with a float amount.
 */
using UnityEngine;
using System.Xml.Serialization;

[AddComponentMenu("Game Data/Buff")]
public class BuffData : CollectibleData
{
	public Buff buff;
	public float amount;
}
