/*
 * Loot table tagged with a zombie character type and a base mission.
 */
using UnityEngine;

public class ZombieLootTable : LootTable
{
	public Character.ECharacterType zombieType;
	public MissionData baseMission;
}
