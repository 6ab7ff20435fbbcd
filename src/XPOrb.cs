using UnityEngine;

public class XPOrb : Orb
{
	public int XPToGivePlayer = 0; 

	public static void Spawn(GameObject spawner, int XPFromKill)
	{	
		if (spawner != null && CommonPrefabsScript.get().XPOrbPrefab != null)
		{
			Vector3 pos = spawner.transform.position;
			
			// Keeps the spawn at least 1 unit up.
			pos.y = Mathf.Max(pos.y, 1.0f); // don't let it get below the floor!
			
			GameObject gob;

			// The recycler is used for every performance type except FAST, which instantiates
			// fresh.
			if (GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST) {
				gob = ObjectRecycler.Instantiate_Owned(
					CommonPrefabsScript.get().XPOrbPrefab,
					pos,
					Quaternion.identity
				).spawnedObject;
			} else {
				gob = (GameObject)Instantiate (
					CommonPrefabsScript.get().XPOrbPrefab,
					pos,
					Quaternion.identity
				);
			}
			
			// if performance doesn't call for particles, destroy them now
			if (!PerfManagerScript.s_enableParticles)
			{
				PerfManagerScript.EnableParticlesOnGob(gob, false);
			}
			
			XPOrb o = gob.GetComponent<XPOrb>();
			if (!o)
			{
				// The prefab lacked an XPOrb, so one is added. On the recycled path, its first
				// child is removed too.
				o = gob.AddComponent<XPOrb>();
                if (GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST)
                {// destroy the model, it'll get created when we next spawn from the recycler
                    if (gob.transform.GetChildCount() > 0)
                        Destroy(gob.transform.GetChild(0).gameObject);
                }
            }
			o.XPToGivePlayer = XPFromKill;
            // Called after XP is set so every spawn, recycled or not, restarts its state.
            o.RecycledObjStart();
		}
	}

	public override void OnArrival()
	{
		// XP is credited when the orb arrives, not when it spawns.
		Profile.XPThisLevel += XPToGivePlayer;
	}
}
