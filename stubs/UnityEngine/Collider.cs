// Stand-in for the Unity engine (UnityEngine): colliders. Each gives a box in world space (its
// shape's box, turned and scaled by the transform); Physics tests and overlaps those boxes.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		// The box of the shape in the object's own space.
		internal virtual Bounds LocalBounds()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter != null && filter.sharedMesh != null)
			{
				return filter.sharedMesh.bounds;
			}
			return new Bounds(Vector3.zero, Vector3.zero);
		}

		public Bounds bounds
		{
			get { return TransformBounds(transform, LocalBounds()); }
		}

		// The Rigidbody on this object or the nearest parent that has one.
		internal Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null)
					{
						return body;
					}
				}
				return null;
			}
		}

		// True when the collider takes part in physics now.
		internal bool IsLive()
		{
			return this != null && enabled && gameObject.active;
		}

		// The world box around the eight corners of a local box.
		internal static Bounds TransformBounds(Transform t, Bounds local)
		{
			Vector3 c = local.center;
			Vector3 e = local.extents;
			Bounds result = new Bounds(t.TransformPoint(c), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
				result.Encapsulate(t.TransformPoint(c + corner));
			}
			return result;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		public Vector3 extents
		{
			get { return size * 0.5f; }
			set { size = value * 2f; }
		}

		internal override Bounds LocalBounds()
		{
			return new Bounds(center, size);
		}
	}

	public class SphereCollider : Collider
	{
		[SerializeField]
		Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override Bounds LocalBounds()
		{
			return new Bounds(center, Vector3.one * (radius * 2f));
		}
	}

	public class CapsuleCollider : Collider
	{
		[SerializeField]
		Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		// Along the object's y axis.
		public float height = 2f;

		internal override Bounds LocalBounds()
		{
			Vector3 size = Vector3.one * (radius * 2f);
			size.y = Mathf.Max(height, radius * 2f);
			return new Bounds(center, size);
		}
	}

	public class MeshCollider : Collider
	{
	}
}
