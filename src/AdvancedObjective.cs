/*
 * Registers an empty Objective subclass in the Objectives component menu.
 */
using UnityEngine;
using System.Xml.Serialization;

[AddComponentMenu("Objectives/AdvancedObjective")]
public class AdvancedObjective : Objective {
}
