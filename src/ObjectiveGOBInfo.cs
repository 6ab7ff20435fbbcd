/*
 * A component that holds one flag, persisteAfterObjectiveDeactivate, which starts as false.
 */
using UnityEngine;

[AddComponentMenu("Objectives/Objective GOB Info")]
public class ObjectiveGOBInfo : MonoBehaviour
{
    public bool persisteAfterObjectiveDeactivate = false;
}
