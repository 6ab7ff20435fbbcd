/*
 * Flings severed zombie heads as physics objects and can splash blood on the camera.
 * MaybeDoHeadFly decides whether to spawn a head and whether it aims at the camera, then sets its
 * launch velocity and spin. Each head's Update destroys it after 3 seconds or once it nearly
 * stops. For a camera-bound head, Update bends its path toward the camera and spawns one on-screen
 * blood effect once the head is close enough.
 */
using UnityEngine;

public class ZombieHeadScript : MonoBehaviour
{
	bool isFlyingToCamera = false;
	float timer = 0.0f;
    bool didBloodSplash = false;

	void Start()
	{
	}
	
	void Update()
	{
		// The speed test removes heads slower than about 0.32 m/s, the square root of 0.1.
		if ((timer += Time.deltaTime) > 3.0f || rigidbody.velocity.sqrMagnitude < 0.1)
		{
			Destroy(gameObject);
		}

        if (!didBloodSplash && isFlyingToCamera && PerfManagerScript.s_enableParticles)
        {
            GameObject camGob = GameManagerScript.get().gameCamera.gameObject;
            Vector3 camPos = camGob.transform.position;

            Vector3 diff = camPos - transform.position;
            Vector3 velocity = rigidbody.velocity;

            // accelerate towards the camera. While a bit hacky, it helps to kind of thwart the effects of gravity.
            {
                // Adds a small pull toward the camera, then rescales to the original speed, so
                // only the direction changes.
                float origMag = velocity.magnitude;
                velocity += diff.normalized * 2.0f * Time.deltaTime;
                velocity *= origMag / velocity.magnitude;
                rigidbody.velocity = velocity;
            }

            Vector3 camFwd = GameManagerScript.get().gameCamera.transform.forward;

            float diffMag = diff.magnitude;
            // Normally the head must be within 3 m and the head-to-camera direction within about
            // 45 degrees of the camera's forward (dot above 0.7). The screen blood option widens
            // the range to 8 m and drops the angle check.
            if (diffMag < (s_doScreenBlood ? 8.0f : 3.0f))
            {
                if (s_doScreenBlood || Vector3.Dot(diff/diffMag, camFwd) > 0.7f)
                {
                    didBloodSplash = true;

                    GameObject blood = (GameObject)Instantiate(CommonPrefabsScript.get().ZombieBloodOnScreenPrefab, camPos + camFwd * 1.0f, camGob.transform.rotation);
                    // Parented to the camera 1 m ahead so the blood stays fixed on screen.
                    blood.transform.parent = camGob.transform;
                }
            }
        }
	}

    private static float timeOfLastHeadFly = 0f;

    static DebugOption s_headspeed = new DebugOption("Enemy/head fly speed", 11, 1, 100);
    static DebugOption s_lookAheadDist = new DebugOption("Enemy/head lookahead dist", 11, 0, 30);
    static DebugOptionBool s_doScreenBlood = new DebugOptionBool("Enemy/do screen blood", false);

	// this also destroys them after 3 seconds
	public static void MaybeDoHeadFly(Vector3 pos, Vector3 vel)
	{
		bool isFlyingToCamera = Random.value > 0.75f;
        if (s_doScreenBlood)
        {
            isFlyingToCamera = true;
        }
        if (!s_doScreenBlood)
        {
            // Without the debug option, camera heads are suppressed in the first 30 s of a level
            // and within 100 s of the last one, and two thirds of calls spawn no head at all.
            if (Time.timeSinceLevelLoad < 30 || Time.time - timeOfLastHeadFly < 100)
                isFlyingToCamera = false;
            if(Random.value > 0.33f)
                return;
        }

		pos += Vector3.up * 3.0f; // an arbitrary head height for flinging

		GameObject head = (GameObject)Instantiate(CommonPrefabsScript.get().ZombieFlyingHeadPrefab, pos, Quaternion.identity);

		if (isFlyingToCamera)
		{
			head.rigidbody.velocity = MathUtil.computeTrajectoryBySpeed(pos, GameManagerScript.get().gameCamera.transform.position + vel.normalized * s_lookAheadDist, s_headspeed, 9.8f);
			head.GetComponent<ZombieHeadScript>().isFlyingToCamera = true;
			timeOfLastHeadFly = Time.time;
		}
		else
		{
			Vector3 v = vel;
			// Vertical speed becomes 10–40% of the kill speed and the whole vector is scaled by
			// 2.25, so vel (4,0,0) gives (9, 0.9..3.6, 0).
			v.y = vel.magnitude * Random.Range(0.1f, 0.4f);
			v *= 2.25f;
			head.rigidbody.velocity = v;
		}
		head.rigidbody.angularVelocity = new Vector3(Random.Range(-150,150), Random.Range(-150,150), Random.Range(-150,150));
	}
}
