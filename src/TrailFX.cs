using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fading trail left behind by its object, such as a tire skid mark. While Emit is on it lays a
/// point each time the object has moved at least the minimum vertex distance, and fills gaps longer
/// than the maximum with extra points. Each point lives LifeTime seconds and takes its colour from
/// Colors by age. Emission stops by itself after EmitTime seconds (0 emits until Emit is cleared),
/// and the object destroys itself once its last point has faded.
/// </summary>
public class TrailFX : MonoBehaviour
{
	public bool Emit = true;
	public float EmitTime = 1.0f;
	public float LifeTime = 1.0f;
	public Color[] Colors = new Color[] { Color.white };

	public float minVertexDistance = 0.5f;
	public float maxVertexDistance = 5.0f;

	private class Point
	{
		public Vector3 position;
		public float time;
		public Color color;
	}

	private List<Point> m_points = new List<Point>();
	private float m_emitTimer = 0.0f;

	public void SetVertexDistanceMinMax(float min, float max)
	{
		minVertexDistance = min;
		maxVertexDistance = Mathf.Max(min, max);
	}

	void Update()
	{
		float now = Time.time;

		if (Emit)
		{
			m_emitTimer += Time.deltaTime;
			if (EmitTime > 0.0f && m_emitTimer >= EmitTime)
			{
				Emit = false;
			}
			else
			{
				AddPoints(transform.position, now);
			}
		}

		// Points are kept oldest first, so the expired ones are at the front.
		while (m_points.Count > 0 && now - m_points[0].time >= LifeTime)
		{
			m_points.RemoveAt(0);
		}

		foreach (Point p in m_points)
		{
			p.color = ColorAtAge((now - p.time) / LifeTime);
		}

		if (!Emit && m_points.Count == 0)
		{
			enabled = false;
			Destroy(gameObject);
		}
	}

	private void AddPoints(Vector3 position, float now)
	{
		if (m_points.Count == 0)
		{
			AddPoint(position, now);
			return;
		}

		Vector3 last = m_points[m_points.Count - 1].position;
		float dist = (position - last).magnitude;
		if (dist < minVertexDistance)
			return;

		// A jump longer than the maximum is split evenly, e.g. 12 units at a maximum of 5 gives
		// three points 4 units apart.
		int steps = 1;
		if (maxVertexDistance > 0.0f)
		{
			steps = Mathf.Max(1, (int)(dist / maxVertexDistance));
			if (steps * maxVertexDistance < dist)
				++steps;
		}
		for (int i = 1; i <= steps; ++i)
		{
			AddPoint(Vector3.Lerp(last, position, (float)i / (float)steps), now);
		}
	}

	private void AddPoint(Vector3 position, float now)
	{
		Point p = new Point();
		p.position = position;
		p.time = now;
		p.color = ColorAtAge(0.0f);
		m_points.Add(p);
	}

	/// <summary>
	/// Blends through Colors from first to last as age goes from 0 to 1. One colour is used as is.
	/// </summary>
	private Color ColorAtAge(float age)
	{
		if (Colors == null || Colors.Length == 0)
			return Color.white;
		if (Colors.Length == 1)
			return Colors[0];

		float f = Mathf.Clamp01(age) * (Colors.Length - 1);
		int i = Mathf.Min((int)f, Colors.Length - 2);
		return Color.Lerp(Colors[i], Colors[i + 1], f - i);
	}
}
