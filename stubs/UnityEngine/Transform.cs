// Stand-in for the Unity engine (UnityEngine): Transform, the position, rotation and scale of a
// GameObject relative to its parent, and the parent/child hierarchy. World values are worked
// out through the parents; setting the parent keeps the world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { m_localRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		internal Vector3 lossyScale
		{
			get { return m_parent == null ? m_localScale : Mul(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = m_localPosition + m_localRotation * Mul(m_localScale, position);
			return m_parent == null ? p : m_parent.TransformPoint(p);
		}

		/// <summary>
		/// InverseTransformPoint and lossyScale are internal in this stub; Unity makes both public.
		/// </summary>
		internal Vector3 InverseTransformPoint(Vector3 position)
		{
			if (m_parent != null) position = m_parent.InverseTransformPoint(position);
			return Div(Inverse(m_localRotation) * (position - m_localPosition), m_localScale);
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 direction = worldPosition - position;
			if (direction != Vector3.zero) rotation = Quaternion.LookRotation(direction);
		}

		// The angle is in radians, about an axis of the object's own space.
		public void RotateAroundLocal(Vector3 axis, float angle)
		{
			m_localRotation = m_localRotation * Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis);
		}

		public Matrix4x4 localToWorldMatrix
		{
			get { return Affine(TransformPoint(Vector3.zero), TransformPoint(Vector3.right), TransformPoint(Vector3.up), TransformPoint(Vector3.forward)); }
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return Affine(InverseTransformPoint(Vector3.zero), InverseTransformPoint(Vector3.right), InverseTransformPoint(Vector3.up), InverseTransformPoint(Vector3.forward)); }
		}

		// The matrix that maps 0 and the unit axes to the given points.
		static Matrix4x4 Affine(Vector3 o, Vector3 px, Vector3 py, Vector3 pz)
		{
			Vector3 x = px - o, y = py - o, z = pz - o;
			Matrix4x4 m = Matrix4x4.identity;
			m.m00 = x.x; m.m10 = x.y; m.m20 = x.z;
			m.m01 = y.x; m.m11 = y.y; m.m21 = y.z;
			m.m02 = z.x; m.m12 = z.y; m.m22 = z.z;
			m.m03 = o.x; m.m13 = o.y; m.m23 = o.z;
			return m;
		}

		static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
		static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z)); }
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		// --- hierarchy ---

		public Transform parent
		{
			get { return m_parent; }
			set
			{
				Transform p = value ? value : null;
				if (p == m_parent) return;
				for (Transform t = p; t != null; t = t.m_parent)
				{
					if (t == this)
					{
						Debug.LogError("Can't make " + name + " a child of itself");
						return;
					}
				}
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				Vector3 worldScale = lossyScale;
				Unlink();
				if (p != null) Link(p);
				position = worldPosition;
				rotation = worldRotation;
				m_localScale = p == null ? worldScale : Div(worldScale, p.lossyScale);
				Engine.RefreshTree(m_gameObject);
			}
		}

		internal void Link(Transform p)
		{
			m_parent = p;
			p.m_children.Add(this);
		}

		internal void Unlink()
		{
			if (m_parent != null) m_parent.m_children.Remove(this);
			m_parent = null;
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent != null) t = t.m_parent;
				return t;
			}
		}

		public int childCount { get { return m_children.Count; } }
		public int GetChildCount() { return m_children.Count; }
		public Transform GetChild(int index) { return m_children[index]; }

		// A child by name, or a path of names separated by '/'; inactive children count.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform child in t.m_children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
	}
}
