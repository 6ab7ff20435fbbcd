/*
 * Spawns and resurrects group members at random points inside a flat disc of spawnRadius around
 * this object, and keeps spawned characters within wanderRadius of its position. Start raises
 * wanderRadius to at least spawnRadius and scales the trigger volume to the spawn radius plus a
 * margin.
 */
using UnityEngine;

public class GroupSpawner : GroupSpawnerBase
{
	public float spawnRadius = 3.0f;
	public float wanderRadius = 5.0f;

	private void ScaleTriggerVolume(float triggerRadius)
	{
		// add a little bit of play so that zombies don't pop into existence at the edge
		triggerRadius = triggerRadius + 2f;
		// Scale is set straight from the radius, so a spawnRadius of 3 gives an x and z scale of
		// 5.
		transform.localScale = new Vector3( triggerRadius, 1, triggerRadius );
	}
		
	//-- Mono ---
	void Start ()
	{
		if( wanderRadius < spawnRadius )
		{
			wanderRadius = spawnRadius;
		}

		ScaleTriggerVolume( spawnRadius );
	}
	

	public override Vector3 PickRandomSpawnPosition()
	{
		Vector3 center = gameObject.transform.position;
		center.y = 0.0f;
		Vector2 random = Random.insideUnitCircle;
		return center + new Vector3(random.x, 0.0f, random.y) * spawnRadius;
	}

	public override Vector3 CalculateResurrectPosition(float saveTime, Vector3 savePosition)
	{
		Vector3 spawnPosition = PickRandomSpawnPosition();

		var elapsedTime = Time.time - saveTime;
		// Within 10 seconds of a save, the position slides from the saved spot toward a fresh
		// random point and is pulled back onto the disc edge if it lies outside. For example, 2.5
		// s elapsed gives t = 0.25, a quarter of the way. Later resurrections use a plain random
		// point.
		if (elapsedTime < 10f)
		{
			var t = elapsedTime / 10f;
			spawnPosition = savePosition + (spawnPosition - savePosition) * t;

			var center = gameObject.transform.position;
			center.y = 0f;
			var offset = spawnPosition - center;

			if (offset.sqrMagnitude > (spawnRadius*spawnRadius))
				spawnPosition = center + offset.normalized * spawnRadius;
		}

		return spawnPosition;
	}

	public override void OnSpawn( Character zombie)
	{
		zombie.stayInRadius = new Character.StayInRadius(transform.position, wanderRadius);
	}

	public void DrawDebugDiscs()
	{
		Color col = GetTypeDebugColour();
		col.a = 0.3f;
	}

	public void OnDrawGizmos()
	{
		var oldMatrix = Gizmos.matrix;
		// Zeroing the y scale squashes the gizmo sphere into a flat disc.
		oldMatrix[1,1] = 0f;	// make the matrix planar
		Gizmos.matrix = oldMatrix;

		Gizmos.color = GetLevelDebugColour();
		Gizmos.DrawSphere(transform.position, spawnRadius);
	}
}
