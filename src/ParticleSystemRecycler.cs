using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools the copies of one prefab. Instantiate reuses a handed-back copy when there is one and makes
/// a new copy otherwise. A copy comes back through OwnedObject.Destroy, or by itself once a one-shot
/// lifetime runs out; it is then deactivated and kept, not destroyed. Not a MonoBehaviour: its
/// ParticleSystemRecyclerManager calls Update and UnloadObjects.
/// </summary>
public class ParticleSystemRecycler
{
	/// <summary>
	/// Lifetime of a one-shot given 0 that has neither particle systems nor an animation clip to
	/// go by.
	/// </summary>
	private const float kDefaultOneShotLifeTime = 5.0f;

	/// <summary>
	/// One copy handed out by the recycler. It tests false once handed back or destroyed.
	/// </summary>
	public class OwnedObject
	{
		public GameObject spawnedObject;

		/// <summary>
		/// True when this spawn reused a handed-back copy. Its scripts' Start has already run, so
		/// the caller restarts them (e.g. MoverScript.RecycledObjStart).
		/// </summary>
		public bool isRecycledObject;

		internal ParticleSystemRecycler m_owner;
		internal bool m_inUse;
		internal bool m_isOneShot;
		internal float m_spawnTime;
		internal float m_expireTime;
		internal ParticleSystem[] m_particleSystems;

		/// <summary>
		/// Hands the copy back to its recycler. Once the recycler is unloaded, the copy is really
		/// destroyed instead.
		/// </summary>
		public void Destroy()
		{
			if (!m_inUse)
				return;

			if (m_owner != null)
			{
				m_owner.Recycle(this);
			}
			else
			{
				m_inUse = false;
				if (spawnedObject)
				{
					Object.Destroy(spawnedObject);
				}
				spawnedObject = null;
			}
		}

		public static implicit operator bool(OwnedObject ownedObject)
		{
			return ownedObject != null && ownedObject.m_inUse && ownedObject.spawnedObject;
		}
	}

	private GameObject m_prefab;
	private List<OwnedObject> m_inUse = new List<OwnedObject>();
	private Stack<OwnedObject> m_free = new Stack<OwnedObject>();
	private float m_animationLifeTime = -1.0f;

	public ParticleSystemRecycler(GameObject prefab)
	{
		m_prefab = prefab;
	}

	public OwnedObject Instantiate(Vector3 position, Quaternion rotation, bool isOneShot, float oneShotLifeTime)
	{
		OwnedObject owned = null;

		// Copies destroyed from outside while pooled (e.g. with a level) are dropped.
		while (m_free.Count > 0 && owned == null)
		{
			owned = m_free.Pop();
			if (!owned.spawnedObject)
				owned = null;
		}

		if (owned != null)
		{
			owned.isRecycledObject = true;
			Transform t = owned.spawnedObject.transform;
			t.parent = null;
			t.position = position;
			t.rotation = rotation;
			t.localScale = m_prefab.transform.localScale;
			owned.spawnedObject.SetActiveRecursively(true);

			foreach (ParticleSystem ps in owned.spawnedObject.GetComponentsInChildren<ParticleSystem>())
			{
				ps.Play();
			}
		}
		else
		{
			owned = new OwnedObject();
			owned.m_owner = this;
			owned.isRecycledObject = false;
			owned.spawnedObject = (GameObject)Object.Instantiate(m_prefab, position, rotation);
		}

		owned.m_inUse = true;
		owned.m_isOneShot = isOneShot;
		owned.m_spawnTime = Time.time;
		owned.m_particleSystems = null;
		if (isOneShot)
		{
			// A lifetime of 0 means the effect's own length: until its particle systems have died
			// out, else its longest animation clip.
			float lifeTime = oneShotLifeTime;
			if (lifeTime <= 0.0f)
			{
				ParticleSystem[] particleSystems = owned.spawnedObject.GetComponentsInChildren<ParticleSystem>();
				if (particleSystems.Length > 0)
				{
					owned.m_particleSystems = particleSystems;
					lifeTime = float.MaxValue;
				}
				else
				{
					lifeTime = GetAnimationLifeTime(owned.spawnedObject);
				}
			}
			owned.m_expireTime = (lifeTime == float.MaxValue) ? float.MaxValue : Time.time + lifeTime;
		}

		// The copy can find its way back to this entry, e.g. through ObjectRecycler.DestroyOwnedObject.
		RecycledObject recycledObject = owned.spawnedObject.GetComponent<RecycledObject>();
		if (!recycledObject)
		{
			recycledObject = owned.spawnedObject.AddComponent<RecycledObject>();
		}
		recycledObject.ownedObject = owned;

		m_inUse.Add(owned);
		return owned;
	}

	/// <summary>
	/// Hands back one-shots whose time is up, and forgets copies destroyed from outside.
	/// </summary>
	public void Update()
	{
		float now = Time.time;
		for (int i = m_inUse.Count - 1; i >= 0; --i)
		{
			OwnedObject owned = m_inUse[i];
			if (!owned.spawnedObject)
			{
				owned.m_inUse = false;
				m_inUse.RemoveAt(i);
			}
			else if (owned.m_isOneShot && (now >= owned.m_expireTime || HasDiedOut(owned, now)))
			{
				Recycle(owned);
			}
		}
	}

	/// <summary>
	/// Destroys the pooled copies. Copies still handed out are left to their holders, and are
	/// destroyed when handed back.
	/// </summary>
	public void UnloadObjects()
	{
		while (m_free.Count > 0)
		{
			OwnedObject owned = m_free.Pop();
			owned.m_owner = null;
			if (owned.spawnedObject)
			{
				Object.Destroy(owned.spawnedObject);
			}
			owned.spawnedObject = null;
		}

		foreach (OwnedObject owned in m_inUse)
		{
			owned.m_owner = null;
		}
		m_inUse.Clear();
	}

	private void Recycle(OwnedObject owned)
	{
		owned.m_inUse = false;
		m_inUse.Remove(owned);

		if (!owned.spawnedObject)
			return;

		// Unparented so that destroying whatever it was attached to does not take the copy along.
		owned.spawnedObject.transform.parent = null;
		owned.spawnedObject.SetActiveRecursively(false);
		m_free.Push(owned);
	}

	/// <summary>
	/// True once none of a one-shot's particle systems is alive. Checked from the frame after the
	/// spawn, so the systems have had a frame to start.
	/// </summary>
	private static bool HasDiedOut(OwnedObject owned, float now)
	{
		if (owned.m_particleSystems == null || now <= owned.m_spawnTime)
			return false;

		foreach (ParticleSystem ps in owned.m_particleSystems)
		{
			if (ps && ps.IsAlive(true))
				return false;
		}
		return true;
	}

	/// <summary>
	/// The longest animation clip on the prefab, else kDefaultOneShotLifeTime. Worked out once per
	/// prefab.
	/// </summary>
	private float GetAnimationLifeTime(GameObject gob)
	{
		if (m_animationLifeTime < 0.0f)
		{
			float lifeTime = 0.0f;
			foreach (Animation anim in gob.GetComponentsInChildren<Animation>())
			{
				if (anim.clip != null)
				{
					lifeTime = Mathf.Max(lifeTime, anim.clip.length);
				}
			}
			m_animationLifeTime = (lifeTime > 0.0f) ? lifeTime : kDefaultOneShotLifeTime;
		}
		return m_animationLifeTime;
	}
}
