// Stand-in for the Unity engine (UnityEngine): Plane, a plane value (points p with Dot(normal, p) + distance = 0).
namespace UnityEngine
{
	public struct Plane
	{
		internal Vector3 m_Normal;
		internal float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		public Plane(Vector3 inNormal, float d)
		{
			float m = inNormal.magnitude;
			m_Normal = inNormal / m;
			m_Distance = d / m;
		}

		internal float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(m_Normal, point) + m_Distance;
		}

		// enter is the distance along the ray to the plane; false when the ray is parallel or points away.
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (System.Math.Abs(vdot) < 1E-6f)
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}
	}
}
