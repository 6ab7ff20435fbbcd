/*
 * Objective component in the Objectives menu holding only a pick count, default one.
 */
using UnityEngine;

[AddComponentMenu("Objectives/ObjectiveRandom")]
public class ObjectiveRandom : Objective {
  public int numToPick = 1;
}
