/*
 * Adds nothing to ZombieBehemoth_Data. It only registers its own menu entry.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Zombies/ZombieTaratula_Data")]
public class ZombieTaratula_Data : ZombieBehemoth_Data {
}
