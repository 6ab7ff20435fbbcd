// Stand-in for the Unity standard-assets "Water" script (a component on water surfaces). Nothing
// is rendered here; the scripts only find it on GameObjects and switch it on or off.
using UnityEngine;

public class Water : MonoBehaviour
{
}
