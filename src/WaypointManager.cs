/*
 * Singleton that gives navigation a point to aim at: the next waypoint's target, or the current
 * objective goal when no waypoint is set. If the target changes within 0.5 seconds of the last
 * calculation, GetNextPosition blends heading and distance from the previous output toward the new
 * target, advancing with car speed. While the manager is active, clearing the current waypoint is
 * delayed by the same 0.5 seconds. SetFirst can run before the manager exists, since Start reads
 * s_first.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("Waypoints/WaypointManager")]
public class WaypointManager : MonoBehaviour {
	/// <summary>
	/// How long a calculation counts as recent, and how long a clear is delayed.
	/// </summary>
	private const float MAX_LAST_CALCULATION_TIME = 0.5f;

	private static WaypointManager s_this;

	private static Waypoint s_first;

	private Waypoint next;

	private float blendStartHeading;

	private float blendStartDistance;

	private Vector3 lastDirection;

	private float lastDistance;

	public float minFakeDistance = 30.0f;

	public float blendTargetTime = 1.0f;

	public float blendTargetCarSpeed = 25.0f;

	/// <summary>
	/// 1 means no blend is running; below 1 is the blend progress.
	/// </summary>
	private float blendProportionDone = 1.0f;

	/// <summary>
	/// Negative infinity makes the first SetNext never count as recent, so it does not blend.
	/// </summary>
	private float lastCalculationTime = float.NegativeInfinity;

	public static WaypointManager get() {
		return s_this;
	}

	/// <summary>
	/// Stored so Start can pick it up if this runs before the manager wakes.
	/// </summary>
	public static void SetFirst(Waypoint first) {
		s_first = first;
		if (s_this != null) {
			s_this.SetNext(first);
		}
	}

	public static void Clear(Waypoint waypoint) {
		if (s_first == waypoint) {
			s_first = null;
		}
		if (s_this != null) {
			s_this.SetNotNext(waypoint);
		}
	}

	public void SetNext(GameObject waypointObj) {
		SetNext(waypointObj.GetComponent<Waypoint>());
	}
	
	private void StartBlend() {
		blendStartHeading = MathUtil.Heading(lastDirection);
		blendStartDistance = lastDistance;
		blendProportionDone = 0.0f;
	}
	
	private bool wasLastCalculationRecent() {
		return (Time.time - lastCalculationTime) < MAX_LAST_CALCULATION_TIME;
	}
	
	public void SetNext(Waypoint newNext) {
		// Blends only when the target actually changes and a position was computed recently;
		// otherwise it switches straight to the new target.
		if (newNext != next && wasLastCalculationRecent()) {
			// We should clear out the old waypoint in 0.5s instead of immediately,
			// even if there's no new waypoint.  Hacky, but I want to at least
			// try blending.
			if (next != null && newNext == null && !ObjectiveManager.get().GetCurrentGoal()) {
				// Dropping the waypoint while the objective has no goal skips the blend; next
				// stays set until SetNotNext clears it.
				blendProportionDone = 1.0f;
				SetNotNext(next);
				return;
			}

			StartBlend();
		} else {
			// blendProportionDone is applied regardless of whether we determine
			// a new baseline. The target data is only reset based off of timing.
			blendProportionDone = 1.0f;
		}

		next = newNext;
	}
	
	public void SetNotNext(Waypoint waypoint) {
		if (next == waypoint) {
			// An inactive object cannot run coroutines, so the waypoint is cleared at once.
			if (!gameObject.active) {
				next = null;
			} else {
				StartCoroutine(DelayClearNext(waypoint));
			}
		}
	}
	
	public void SetNextToNearest() {
		Objective objective = ObjectiveManager.get().GetCurrent();
		GameManagerScript gameManager = GameManagerScript.get();
		if (objective == null || gameManager.player == null) {
			return;
		}

		Vector3 playerPos = gameManager.player.transform.position;
		playerPos.y = 0.0f;
		
		Waypoint[] waypoints = objective.gameObject.GetComponentsInChildren<Waypoint>();
		Waypoint nearestWaypoint = null;
		float nearestDistanceSqr = float.PositiveInfinity;
		
		if (objective.goal != null) {
			Vector3 goalPosition = objective.goal.transform.position;
			goalPosition.y = 0.0f;
			
			Vector3 directionToGoal = (goalPosition - playerPos).normalized;

			// Find the closest waypoint in the direction of the goal from the player.
			foreach (Waypoint current in waypoints) {
				Vector3 waypointDisplacement = current.transform.position - playerPos;
				waypointDisplacement.y = 0.0f;
				// A positive dot product keeps only waypoints ahead of the player toward the goal
				// on the XZ plane; if none qualify, next becomes null.
				if (Vector3.Dot(directionToGoal, waypointDisplacement) > 0.0f &&
					nearestDistanceSqr > waypointDisplacement.sqrMagnitude) {
					nearestWaypoint = current;
					nearestDistanceSqr = waypointDisplacement.sqrMagnitude;
				}
			}
		} else {
			// Should never happen. Fall back just in case.
			foreach (Waypoint current in waypoints) {
				Vector3 waypointDisplacement = current.transform.position - playerPos;
				waypointDisplacement.y = 0.0f;
				if (nearestDistanceSqr > waypointDisplacement.sqrMagnitude) {
					nearestWaypoint = current;
					nearestDistanceSqr = waypointDisplacement.sqrMagnitude;
				}
			}
		}

		SetNext(nearestWaypoint);
	}
	
	public Waypoint GetNext() {
		return next;
	}

	private Vector3 CalculateBlendedPosition(
			ref Waypoint.TargetData nextData,
			float proportion) {
		float newHeading = MathUtil.Heading(nextData.direction);

		// EaseBetween takes proportion [{0, 1} -> {0, 1}]
		float easedProportion = MathUtil.EaseBetween(proportion);
		float currHeading = blendStartHeading
				+ easedProportion
				* MathUtil.WrapDegrees(newHeading - blendStartHeading);
		Vector3 currDirection = MathUtil.HeadingToVector3(currHeading);

		// Assumes the old and new vectors share the same origin. If not, we'll
		// need to bias the distance toward our current location while lerping
		// from our origin.
		float currDistance;
		// Both branches move linearly from the start distance to the target distance; start 40,
		// target 60 and eased proportion 0.5 give 50.
		if (blendStartDistance < nextData.distance) {
			currDistance = blendStartDistance
					+ Mathf.Max(nextData.distance - blendStartDistance, 0.0f)
					* easedProportion;
		} else {
			currDistance = blendStartDistance
					- Mathf.Max(blendStartDistance - nextData.distance, 0.0f)
					* easedProportion;
		}

		// Saved as the new baseline, so a blend starting mid-blend continues from this in-between
		// point.
		lastDirection = currDirection;
		lastDistance = currDistance;
		lastCalculationTime = Time.time;
		return GameManagerScript.get().player.transform.position
				+ currDirection * currDistance;
	}
	
	private void GetTargetDataFromObjectiveGoal(out Waypoint.TargetData nextData)
	{
		nextData.position = ObjectiveManager.get().GetCurrent().goal.transform.position;
		nextData.direction = nextData.position -
				GameManagerScript.get().player.transform.position;
		// Direction and distance are horizontal only.
		nextData.direction[1] = 0.0f;

		nextData.distance = nextData.direction.magnitude;
		nextData.direction /= nextData.distance;
	}
	
	public Vector3 GetNextPosition()
	{
		if (!GameManagerScript.get().player)
		  return Vector3.zero;

		Vector3 playerPosition = GameManagerScript.get().player.transform.position;
		
		Waypoint.TargetData nextData;
		if (next != null) {
			next.GetTargetData(playerPosition, out nextData);
		} else {
			Objective objective = ObjectiveManager.get().GetCurrent();
			if (objective == null || objective.goal == null)
				return Vector3.zero;
			GetTargetDataFromObjectiveGoal(out nextData);
		}

		if (blendProportionDone < 1.0f && CarControl.get() != null) {
			float carSpeed = CarControl.get().rigidbody.velocity.magnitude;
			// With blendTargetCarSpeed 25 and blendTargetTime 1, a car at 25 units/s finishes in 1
			// second and one at 12.5 in 2 seconds; a stopped car never advances the blend.
			blendProportionDone += Time.deltaTime * carSpeed /
					(blendTargetCarSpeed * blendTargetTime);
			if (blendProportionDone < 1.0f) {
				return CalculateBlendedPosition(ref nextData, blendProportionDone);
			}
		}
		
		Vector3 displacement = nextData.position - playerPosition;
		// A target closer than minFakeDistance is pushed out along its direction; with the default
		// 30, a goal 10 units away is reported 30 units away.
		if (displacement.sqrMagnitude < minFakeDistance * minFakeDistance) {
			nextData.position = playerPosition + nextData.direction * minFakeDistance;
			lastDirection = nextData.direction;
			lastDistance = minFakeDistance;
		} else {
			lastDirection = nextData.direction;
			lastDistance = nextData.distance;
		}
		// Lets SetNext know the output is fresh enough to blend from.
		lastCalculationTime = Time.time;

		return nextData.position;
	}
	
	private void Awake() {
		if (s_this != null) {
			L.LogError("More than one WaypointManager in the level!");
		}
		// The last manager to wake becomes the instance.
		s_this = this;
	}
	
	private void OnDestroy() {
		s_this = null;
	}
	
	private void Start() {
		next = s_first;
	}
	
	// This isn't pretty, but it ensures that nobody stops using the waypoint
	// before the new waypoint is recognized.
	private IEnumerator DelayClearNext(Waypoint waypoint) {
		yield return new WaitForSeconds(MAX_LAST_CALCULATION_TIME);
		// Clears only if no other waypoint was set during the wait.
		if (next == waypoint) {
			next = null;
		}
	}
}
