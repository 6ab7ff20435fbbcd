using UnityEngine;

/// <summary>
/// Sits in a streamed scene beside the world that was split into sectors. WorldStreamer finds it
/// at run time and reads uniqueMaterials, which the stream's material indices point into.
/// </summary>
public class WorldSplitter : MonoBehaviour
{
	/// <summary>
	/// Every distinct material of the split world, in the order the stream file indexes them.
	/// </summary>
	public Material[] uniqueMaterials;
}
