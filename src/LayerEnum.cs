/*
 * Mirrors the project's 32 physics layer indices, 0 to 31, as an enum, so a member can be cast to
 * int for GameObject.layer, as TriggerCallScript does.
 */
using UnityEngine;

public class LayerEnum
{
	public enum ELayer
	{
		// Builtin
		Default			= 0,	// 0
		TransparentFX,			// 1
		IgnoreRayCast,			// 2
		EMPTY3,					// 3
		Water,					// 4
		EMPTY5,					// 5
		EMPTY6,					// 6
		EMPTY7,					// 7

		/// <summary>
		/// Members without an explicit value count up from the one before, so Debris is 8.
		/// Inserting or removing a member shifts every value up to EMPTY22, which is pinned.
		/// </summary>
		Debris,					// 8	New
		Spawners,				// 9	New
		Zombies,				// 10	New
		DebrisSmall,			// 11	New
		Player,					// 12	New
		PlayerTrigger,			// 13	New
		PlayerTriggerable,		// 14	New
		PlayerProjectile,		// 15	New
		ZombieBlocker,			// 16	New
		NavBlocker,				// 17	New
		LargeBlocker,			// 18	New
		ZombieProjectile,		// 19	New
		ZombieAttackable,		// 20	New
		WorldCollision,			// 21	New
		EMPTY22					= 22,	// 22
		EMPTY23					= 23,	// 23
		EMPTY24					= 24,	// 24
		EMPTY25					= 25,	// 25
		EMPTY26					= 26,	// 26
		EMPTY27					= 27,	// 27
		/// <summary>
		/// Gets 28 implicitly by following EMPTY27.
		/// </summary>
		GUI,						// 28	New
		EMPTY29 				= 29,   // 29
		EMPTY30 				= 30,   // 30
		EMPTY31 				= 31,   // 31
	};

}
