// Stand-in for the Unity engine (UnityEngine): Rigidbody, Collision and RigidbodyConstraints.
// Physics.Simulate moves each body by its velocity every fixed step.
using System;

namespace UnityEngine
{
	[Flags]
	public enum RigidbodyConstraints
	{
		FreezePositionY = 4,
		FreezeRotationX = 16,
		FreezeRotationZ = 64
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		// Radians per second about each world axis.
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public RigidbodyConstraints constraints;

		// Force added since the last step (applied over one fixed step, as the engine does).
		[System.NonSerialized]
		Vector3 m_Force;

		public Vector3 position
		{
			get { return transform.position; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void AddForce(Vector3 force)
		{
			m_Force += force;
		}

		internal void Step(float dt, Vector3 gravity)
		{
			Vector3 force = m_Force;
			m_Force = Vector3.zero;
			if (isKinematic)
			{
				return;
			}
			if (useGravity)
			{
				velocity += gravity * dt;
			}
			if (mass > 0f)
			{
				velocity += force * (dt / mass);
			}
			velocity *= Mathf.Clamp01(1f - drag * dt);
			angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0)
			{
				velocity.y = 0f;
			}
			if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0)
			{
				angularVelocity.x = 0f;
			}
			if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0)
			{
				angularVelocity.z = 0f;
			}
			Transform t = transform;
			t.position += velocity * dt;
			float w = angularVelocity.magnitude;
			if (w > 0f)
			{
				t.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * t.rotation;
			}
		}
	}

	// What OnCollisionEnter/Stay/Exit receive: the other object and how the two met.
	public class Collision
	{
		internal GameObject m_GameObject;
		internal Rigidbody m_Rigidbody;
		internal Vector3 m_RelativeVelocity;
		internal ContactPoint[] m_Contacts;

		public GameObject gameObject { get { return m_GameObject; } }
		public Rigidbody rigidbody { get { return m_Rigidbody; } }
		public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
		public ContactPoint[] contacts { get { return m_Contacts; } }
	}
}
