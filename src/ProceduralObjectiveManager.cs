/*
 * Adds nothing to ObjectiveManager; it only registers under another component menu path.
 */
using UnityEngine;

[AddComponentMenu("Objectives/Do Not Use/PostalObjectiveManager")]
public class ProceduralObjectiveManager : ObjectiveManager {
}
