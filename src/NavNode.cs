using UnityEngine;

/// <summary>
/// A point of the level's road network. Navigator finds every NavNode in the scene and links them
/// by distance, so a node carries no links of its own.
/// </summary>
public class NavNode : MonoBehaviour
{
	/// <summary>
	/// Roadside cars (MovingSmashable) may start at, end at and drive through this node. Their
	/// route cost makes a node without it a last resort.
	/// </summary>
	public bool allowSmashableCars = true;
}
