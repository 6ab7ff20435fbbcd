// Stand-in for the Unity engine (UnityEngine): Physics, plain. Queries test the world boxes of the
// live colliders (Collider.bounds) in the layers of the mask; a ray or sphere that starts inside a
// box does not hit it. Simulate, called by the frame loop each fixed step, moves the rigidbodies
// and sends OnTriggerEnter/Stay/Exit and OnCollisionEnter/Stay/Exit as boxes start, keep and stop
// overlapping (a pair needs a Rigidbody on one side; a collision needs a non-kinematic one).
// Then each non-kinematic body is pushed out of the static colliders (no Rigidbody, no trigger)
// it overlaps, along the axis of least overlap, and loses its speed into them: it rests on the
// ground and is stopped by walls. Bodies are not pushed apart from each other.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Physics
	{
		// Every layer but Ignore Raycast (layer 2).
		public const int DefaultRaycastLayers = ~(1 << 2);

		static readonly Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);

		static Collider[] LiveColliders(int layerMask)
		{
			List<Collider> result = new List<Collider>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if (c.IsLive() && (layerMask & (1 << c.gameObject.layer)) != 0)
				{
					result.Add(c);
				}
			}
			return result.ToArray();
		}

		// Every hit of a ray (thickened by radius) within maxDistance, nearest first.
		static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero)
			{
				return hits;
			}
			Ray ray = new Ray(origin, dir);
			foreach (Collider c in LiveColliders(layerMask))
			{
				Bounds b = c.bounds;
				b.extents += Vector3.one * radius;
				float d;
				if (b.SqrDistance(origin) == 0f || !b.IntersectRay(ray, out d) || d > maxDistance)
				{
					continue;
				}
				RaycastHit hit = new RaycastHit();
				hit.m_Collider = c;
				hit.m_Distance = d;
				hit.m_Normal = FaceNormal(b, ray.GetPoint(d));
				hit.m_Point = ray.GetPoint(d) - hit.m_Normal * radius;
				hits.Add(hit);
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		// The outward normal of the box face nearest to a point on its surface.
		static Vector3 FaceNormal(Bounds b, Vector3 p)
		{
			Vector3 lo = b.min, hi = b.max;
			Vector3 best = Vector3.up;
			float bestGap = float.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				float gapLo = System.Math.Abs(p[i] - lo[i]);
				float gapHi = System.Math.Abs(hi[i] - p[i]);
				if (gapLo < bestGap)
				{
					bestGap = gapLo;
					best = Vector3.zero;
					best[i] = -1f;
				}
				if (gapHi < bestGap)
				{
					bestGap = gapHi;
					best = Vector3.zero;
					best[i] = 1f;
				}
			}
			return best;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			List<RaycastHit> hits = Cast(origin, 0f, direction, distance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			return Cast(origin, 0f, direction, distance, layerMask).ToArray();
		}

		public static bool SphereCast(Ray ray, float radius, float distance, int layerMask)
		{
			return Cast(ray.origin, radius, ray.direction, distance, layerMask).Count > 0;
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			List<RaycastHit> hits = Cast(origin, radius, direction, distance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask)
		{
			return Cast(origin, radius, direction, distance, layerMask).ToArray();
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider c in LiveColliders(layerMask))
			{
				if (c.bounds.SqrDistance(position) <= radius * radius)
				{
					result.Add(c);
				}
			}
			return result.ToArray();
		}

		// ---- the fixed step ----

		// Pairs (in id order) that overlapped at the last step, and whether they were a trigger pair.
		static Dictionary<(Collider, Collider), bool> s_Touching = new Dictionary<(Collider, Collider), bool>();
		static ConditionalWeakTable<Collider, object> s_Ids = new ConditionalWeakTable<Collider, object>();
		static int s_NextId;

		static int Id(Collider c)
		{
			return (int)s_Ids.GetValue(c, k => ++s_NextId);
		}

		internal static void Simulate(float dt)
		{
			foreach (Object o in Object.FindObjectsOfType(typeof(Rigidbody)))
			{
				Rigidbody body = (Rigidbody)o;
				if (body != null && body.gameObject.active)
				{
					body.Step(dt, s_Gravity);
				}
			}

			Collider[] colliders = LiveColliders(~0);
			Bounds[] boxes = new Bounds[colliders.Length];
			Rigidbody[] bodies = new Rigidbody[colliders.Length];
			for (int i = 0; i < colliders.Length; i++)
			{
				boxes[i] = colliders[i].bounds;
				bodies[i] = colliders[i].attachedRigidbody;
			}

			Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();
			for (int i = 0; i < colliders.Length; i++)
			{
				for (int j = i + 1; j < colliders.Length; j++)
				{
					Rigidbody bi = bodies[i], bj = bodies[j];
					if ((bi == null && bj == null) || (bi != null && bi == bj) || !boxes[i].Intersects(boxes[j]))
					{
						continue;
					}
					bool trigger = colliders[i].isTrigger || colliders[j].isTrigger;
					if (!trigger && !((bi != null && !bi.isKinematic) || (bj != null && !bj.isKinematic)))
					{
						continue;
					}
					touching[Key(colliders[i], colliders[j])] = trigger;
				}
			}

			Dictionary<(Collider, Collider), bool> before = s_Touching;
			s_Touching = touching;
			foreach (KeyValuePair<(Collider, Collider), bool> pair in touching)
			{
				bool was;
				bool stay = before.TryGetValue(pair.Key, out was) && was == pair.Value;
				Notify(pair.Key.Item1, pair.Key.Item2, pair.Value, stay ? "Stay" : "Enter");
			}
			foreach (KeyValuePair<(Collider, Collider), bool> pair in before)
			{
				bool now;
				if (touching.TryGetValue(pair.Key, out now) && now == pair.Value)
				{
					continue;
				}
				Collider a = pair.Key.Item1, b = pair.Key.Item2;
				// no exit for a pair whose collider was destroyed, disabled or deactivated
				if (a.IsLive() && b.IsLive())
				{
					Notify(a, b, pair.Value, "Exit");
				}
			}

			foreach (Collider c in LiveColliders(~0))
			{
				Rigidbody body = c.attachedRigidbody;
				if (body == null || body.isKinematic || c.isTrigger)
				{
					continue;
				}
				foreach (Collider wall in colliders)
				{
					if (wall.attachedRigidbody == null && !wall.isTrigger && wall.IsLive())
					{
						PushOut(body, c.bounds, wall.bounds);
					}
				}
			}
		}

		// Moves the body so that its box leaves the wall's box, and drops its speed into the wall.
		static void PushOut(Rigidbody body, Bounds a, Bounds wall)
		{
			if (!a.Intersects(wall))
			{
				return;
			}
			Collision touch = MakeCollision(a, wall, Vector3.zero, Vector3.zero);
			Vector3 normal = touch.contacts[0].normal;
			int axis = normal.x != 0f ? 0 : (normal.y != 0f ? 1 : 2);
			Vector3 push = Vector3.zero;
			push[axis] = normal[axis] > 0f ? wall.max[axis] - a.min[axis] : wall.min[axis] - a.max[axis];
			body.transform.position += push;
			float into = Vector3.Dot(body.velocity, normal);
			if (into < 0f)
			{
				body.velocity -= normal * into;
			}
		}

		static (Collider, Collider) Key(Collider a, Collider b)
		{
			return Id(a) < Id(b) ? (a, b) : (b, a);
		}

		static void Notify(Collider a, Collider b, bool trigger, string phase)
		{
			Send(a, b, trigger, phase);
			if (a.IsLive() && b.IsLive())
			{
				Send(b, a, trigger, phase);
			}
		}

		// Tells self's object (and its rigidbody's object, if another) about other.
		static void Send(Collider self, Collider other, bool trigger, string phase)
		{
			object arg;
			string message;
			if (trigger)
			{
				message = "OnTrigger" + phase;
				arg = other;
			}
			else
			{
				message = "OnCollision" + phase;
				arg = MakeCollision(self, other);
			}
			GameObject target = self.gameObject;
			Rigidbody body = self.attachedRigidbody;
			Engine.SendToScripts(target, message, true, arg);
			if (body != null && body.gameObject != target && body.gameObject.active)
			{
				Engine.SendToScripts(body.gameObject, message, true, arg);
			}
		}

		static Collision MakeCollision(Collider self, Collider other)
		{
			Rigidbody selfBody = self.attachedRigidbody, otherBody = other.attachedRigidbody;
			Collision collision = MakeCollision(self.bounds, other.bounds, selfBody != null ? selfBody.velocity : Vector3.zero, otherBody != null ? otherBody.velocity : Vector3.zero);
			collision.m_GameObject = other.gameObject;
			collision.m_Rigidbody = otherBody;
			return collision;
		}

		static Collision MakeCollision(Bounds a, Bounds b, Vector3 selfVel, Vector3 otherVel)
		{
			// contact: the middle of the overlap; normal: along the axis of least overlap, from other to self
			Vector3 lo = Vector3.zero, hi = Vector3.zero;
			Vector3 normal = Vector3.up;
			float least = float.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				lo[i] = Mathf.Max(a.min[i], b.min[i]);
				hi[i] = Mathf.Min(a.max[i], b.max[i]);
				float overlap = hi[i] - lo[i];
				if (overlap < least)
				{
					least = overlap;
					normal = Vector3.zero;
					normal[i] = a.center[i] >= b.center[i] ? 1f : -1f;
				}
			}
			ContactPoint contact = new ContactPoint();
			contact.m_Point = (lo + hi) * 0.5f;
			contact.m_Normal = normal;

			Collision collision = new Collision();
			collision.m_RelativeVelocity = selfVel - otherVel;
			collision.m_Contacts = new ContactPoint[] { contact };
			return collision;
		}
	}
}
