using UnityEngine;

/// <summary>
/// A point along an objective's route. WaypointManager guides the player to the next one, and
/// reads where it lies through GetTargetData.
/// </summary>
public class Waypoint : MonoBehaviour
{
	/// <summary>
	/// Where the waypoint is, the flat unit direction to it and the flat distance to it.
	/// </summary>
	public struct TargetData
	{
		public Vector3	position;
		public Vector3	direction;
		public float	distance;
	}

	/// <summary>
	/// Height is ignored for direction and distance. Standing on the waypoint gives a zero
	/// direction.
	/// </summary>
	public void GetTargetData(Vector3 fromPosition, out TargetData data)
	{
		data.position = transform.position;
		data.direction = data.position - fromPosition;
		data.direction.y = 0.0f;
		data.distance = data.direction.magnitude;
		if (data.distance > 0.0f)
		{
			data.direction /= data.distance;
		}
	}
}
