/*
 * Walk-to-target behavior that turns on wandering when stuck, set in Awake.
 */
using UnityEngine;
using static MathUtil;

public class BehWalkToTargetWithWander : BehWalkToTarget
{
	void Awake()
	{
		wanderWhenStuck = true;
	}
}
