using UnityEngine;

/// <summary>
/// A reward orb dropped in the world. After a short pause it homes in on the player's car,
/// speeding up as it goes; on reaching the car it calls OnArrival, which subclasses use to hand
/// over their reward, and then goes back to the recycler (or is destroyed if it wasn't pooled).
/// </summary>
public class Orb : MonoBehaviour
{
	public float delayBeforeHoming = 0.25f;
	public float acceleration = 60.0f;
	public float maxSpeed = 80.0f;
	public float arrivalDistance = 1.0f;

	private float m_startTime;
	private float m_speed;
	private bool m_arrived;
	private bool m_recycledObjStartCalled = false;

	/// <summary>
	/// Restarts the orb, for new and recycled orbs alike. Start skips this if the spawner already
	/// called it.
	/// </summary>
	public void RecycledObjStart()
	{
		m_recycledObjStartCalled = true;
		m_startTime = Time.time;
		m_speed = 0.0f;
		m_arrived = false;
		enabled = true;
	}

	/// <summary>
	/// A new orb of type T at the position, kept at least 1 unit up like the XP orb, and started.
	/// </summary>
	protected static T Spawn<T>(Vector3 position) where T : Orb
	{
		position.y = Mathf.Max(position.y, 1.0f);

		GameObject gob = new GameObject(typeof(T).Name);
		gob.transform.position = position;

		T orb = gob.AddComponent<T>();
		orb.RecycledObjStart();
		return orb;
	}

	void Start()
	{
		if (!m_recycledObjStartCalled)
		{
			RecycledObjStart();
		}
	}

	void Update()
	{
		if (m_arrived || Time.time - m_startTime < delayBeforeHoming)
			return;

		CarControl car = CarControl.get();
		if (car == null)
			return;

		m_speed = Mathf.Min(m_speed + acceleration * Time.deltaTime, maxSpeed);
		float step = m_speed * Time.deltaTime;

		Vector3 toCar = car.transform.position - transform.position;
		if (toCar.magnitude <= arrivalDistance + step)
		{
			m_arrived = true;
			OnArrival();
			ObjectRecycler.DestroyOwnedObject(gameObject);
			return;
		}

		transform.position += toCar.normalized * step;
	}

	public virtual void OnArrival()
	{
	}
}
