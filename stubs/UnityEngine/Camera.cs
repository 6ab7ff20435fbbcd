// Stand-in for the Unity engine (UnityEngine): Camera and CameraClearFlags. It draws nothing; its
// projection (perspective by fov, or orthographic by orthographicSize) covers the whole screen
// (Screen.width x Screen.height) and maps points between world, viewport and screen.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Color = 2,
		SolidColor = 2,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		// Vertical field of view in degrees.
		public float fov = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		internal float farClipPlane = 1000f;
		public CameraClearFlags clearFlags = CameraClearFlags.SolidColor;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
		public int cullingMask = -1;

		// The first enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (Object o in Object.FindObjectsOfType(typeof(Camera)))
				{
					Camera cam = (Camera)o;
					if (cam.enabled && cam.gameObject.CompareTag("MainCamera"))
					{
						return cam;
					}
				}
				return null;
			}
		}

		// The camera rendering now: the main camera while visibility messages are sent, else none.
		internal static Camera s_current;

		public static Camera current
		{
			get { return s_current; }
		}

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		internal float aspect
		{
			get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
		}

		// Half the view's height at one unit in front (perspective).
		float TanHalfFov
		{
			get { return (float)Math.Tan(fov * 0.5f * Mathf.Deg2Rad); }
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 v = Quaternion.Inverse(t.rotation) * (position - t.position);
			float halfHeight = orthographic ? orthographicSize : v.z * TanHalfFov;
			if (halfHeight == 0f)
			{
				return new Vector3(0.5f, 0.5f, v.z);
			}
			return new Vector3(0.5f + v.x / (2f * halfHeight * aspect), 0.5f + v.y / (2f * halfHeight), v.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Transform t = transform;
			float sx = (position.x - 0.5f) * 2f;
			float sy = (position.y - 0.5f) * 2f;
			if (orthographic)
			{
				Vector3 local = new Vector3(sx * orthographicSize * aspect, sy * orthographicSize, nearClipPlane);
				return new Ray(t.position + t.rotation * local, t.rotation * Vector3.forward);
			}
			float tan = TanHalfFov;
			Vector3 dir = new Vector3(sx * tan * aspect, sy * tan, 1f);
			return new Ray(t.position + t.rotation * (dir * nearClipPlane), t.rotation * dir);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
		}

		// The six planes of the view (left, right, bottom, top, near, far), normals pointing in.
		internal Plane[] FrustumPlanes()
		{
			Transform t = transform;
			Quaternion q = t.rotation;
			Vector3 p = t.position;
			Vector3 fwd = q * Vector3.forward;
			Plane[] planes = new Plane[6];
			if (orthographic)
			{
				Vector3 right = q * Vector3.right;
				Vector3 up = q * Vector3.up;
				float w = orthographicSize * aspect;
				planes[0] = new Plane(right, p - right * w);
				planes[1] = new Plane(-right, p + right * w);
				planes[2] = new Plane(up, p - up * orthographicSize);
				planes[3] = new Plane(-up, p + up * orthographicSize);
			}
			else
			{
				float tanY = TanHalfFov;
				float tanX = tanY * aspect;
				planes[0] = new Plane(q * new Vector3(1f, 0f, tanX), p);
				planes[1] = new Plane(q * new Vector3(-1f, 0f, tanX), p);
				planes[2] = new Plane(q * new Vector3(0f, 1f, tanY), p);
				planes[3] = new Plane(q * new Vector3(0f, -1f, tanY), p);
			}
			planes[4] = new Plane(fwd, p + fwd * nearClipPlane);
			planes[5] = new Plane(-fwd, p + fwd * farClipPlane);
			return planes;
		}
	}
}
