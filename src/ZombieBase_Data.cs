/*
 * An empty layer between Character_Data and the zombie data types. Its menu path marks it as not
 * for direct use.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Do Not Use/ZombieBase")]
public class ZombieBase_Data : Character_Data {
	
}
