/*
 * Spawns characters at random points in a flat rectangle set by this object's position and its x/z
 * scale. Returning characters drift back from where they were saved, spawned characters are kept
 * inside the box bounds, and the box is drawn in the editor.
 */
using UnityEngine;

public class BoxSpawner : GroupSpawnerBase
{
	public override Vector3 PickRandomSpawnPosition()
	{
		// assume that we are at our final rotation
		Vector3 pos = transform.position;
		pos.y = 0.0f;

		float halfX = transform.localScale.x / 2f;
		float halfZ = transform.localScale.z / 2f;
		// With position (10, 5, 0) and scale (4, 1, 6), x falls in 8..12, z in -3..3, and y is
		// always 0.
		pos.x += Random.Range(-halfX, halfX);
		pos.z += Random.Range(-halfZ, halfZ);
		return pos;
	}
	private bool IsInSpawnBox(Vector3 pos)
	{
		// assume that we are at our final rotation
		Vector3 me = transform.position;
		me.y = 0.0f;

		float halfX = transform.localScale.x / 2f;
		float halfZ = transform.localScale.z / 2f;
		return !(pos.x > me.x + halfX || pos.x < me.x - halfX 
			|| pos.z > me.z + halfZ || pos.z < me.z - halfZ);
	}


	public override Vector3 CalculateResurrectPosition(float saveTime, Vector3 savePosition)
	{
		Vector3 defaultPos = PickRandomSpawnPosition();

		float dt = Time.time - saveTime;
		if (dt < DRIFT_TIME)
		{
			// This is the fraction of the drift time already passed. At 2.5 s of 10 s the
			// character is placed a quarter of the way from its saved spot toward the new random
			// point.
			float table = dt / (float)DRIFT_TIME;
			Vector3 headingPos = savePosition + (defaultPos - savePosition) * table;
			// Edges count as inside. An interpolated point outside the box falls back to the fresh
			// random point.
			if (IsInSpawnBox(headingPos))
			{
				return headingPos;
			}
		}
		return defaultPos;
	}


	public override void OnSpawn(Character zombie)
	{
		zombie.StayInBounds = new Bounds(transform.position, transform.localScale);
	}
	public void OnDrawGizmos()
	{
		// normalize mat
		Matrix4x4 gizmoMat = Gizmos.matrix;
		// Zeroing this element flattens the drawn cube along y.
		gizmoMat[1,1] = 0.0f; // remove y scale
		Gizmos.matrix = gizmoMat;

		Color levelColor = GetLevelDebugColour();
		Gizmos.color = new Color(levelColor.r, levelColor.g, levelColor.b, 0.6f);
		Gizmos.DrawCube(transform.position, transform.localScale);

		Gizmos.color = GetTypeDebugColour();

		Vector3 [] pts = new Vector3[4];
		pts[0] = transform.TransformPoint(new Vector3(-0.5f, 0.0f, -0.5f));
		pts[1] = transform.TransformPoint(new Vector3(-0.5f, 0.0f, 0.5f));
		pts[2] = transform.TransformPoint(new Vector3(0.5f, 0.0f, 0.5f));
		pts[3] = transform.TransformPoint(new Vector3(0.5f, 0.0f, -0.5f));

		Gizmos.DrawLine(pts[0], pts[1]);
		Gizmos.DrawLine(pts[1], pts[2]);
		Gizmos.DrawLine(pts[2], pts[3]);
		Gizmos.DrawLine(pts[3], pts[0]);
	}
}
