/*
 * Adds nothing to ZombieBase_Data. It only registers a Soldier entry in the component menu.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Zombies/Soldier_Data")]
public class Soldier_Data : ZombieBase_Data {}
