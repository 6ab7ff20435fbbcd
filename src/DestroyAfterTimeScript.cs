using UnityEngine;

/// <summary>
/// Destroys its object once destroyTime has passed, then spawns effectToSpawnWhenDone in its place.
/// SmashableScript adds it to a non-persistent smash effect. The tracker is shared with the
/// WorldStreamer: the spawned effect is recorded there as the persistent object, so unloading the
/// sector can destroy it, and the streamer clears effectToSpawnWhenDone when the sector goes away
/// before the time is up.
/// </summary>
public class DestroyAfterTimeScript : MonoBehaviour
{
	public float destroyTime = 5.0f;

	public Object effectToSpawnWhenDone = null;

	public SmashableScript.PersistentEffectTracker persistentEffectTracker = null;

	private float m_startTime;

	void Start()
	{
		m_startTime = Time.time;
	}

	void Update()
	{
		if (Time.time - m_startTime < destroyTime)
			return;

		if (effectToSpawnWhenDone != null)
		{
			GameObject effect = Instantiate(effectToSpawnWhenDone, transform.position, transform.rotation) as GameObject;
			if (persistentEffectTracker != null)
			{
				persistentEffectTracker.persistentObject = effect;
			}
		}

		// The tracker no longer points at a timer that is about to go.
		if (persistentEffectTracker != null && persistentEffectTracker.destroyAfterTimeScript == this)
		{
			persistentEffectTracker.destroyAfterTimeScript = null;
		}

		effectToSpawnWhenDone = null;
		enabled = false;
		Destroy(gameObject);
	}
}
