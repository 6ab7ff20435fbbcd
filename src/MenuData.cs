/*
 * Game data component whose only addition to BaseData is a prefab reference.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Menu")]
public class MenuData : BaseData {
	
	public GameObject prefab;
}
