using UnityEngine;

/// <summary>
/// Base of the game data components that GameData loads from the Tunables prefabs (one child per
/// entry) and indexes by object name.
/// </summary>
public class BaseData : MonoBehaviour
{
	/// <summary>
	/// A straight curve from start at time 0 to end at time 1; equal values give a flat curve.
	/// </summary>
	public static AnimationCurve CreateCurve( float start, float end )
	{
		return new AnimationCurve( new Keyframe( 0f, start ), new Keyframe( 1f, end ) );
	}
}
