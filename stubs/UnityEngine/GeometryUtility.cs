// Stand-in for the Unity engine (UnityEngine): GeometryUtility, view frustum tests.
namespace UnityEngine
{
	public static class GeometryUtility
	{
		// left, right, bottom, top, near, far; each normal points into the view
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			return camera.FrustumPlanes();
		}

		// False when the box lies wholly behind any one plane.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center;
			Vector3 e = bounds.extents;
			foreach (Plane plane in planes)
			{
				Vector3 n = plane.m_Normal;
				float reach = System.Math.Abs(n.x) * e.x + System.Math.Abs(n.y) * e.y + System.Math.Abs(n.z) * e.z;
				if (plane.GetDistanceToPoint(c) < -reach)
				{
					return false;
				}
			}
			return true;
		}
	}
}
