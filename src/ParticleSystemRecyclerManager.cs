/*
 * Keeps one ParticleSystemRecycler per prefab in a dictionary, creating it the first time that
 * prefab is requested, and sends both one-shot and owned spawns through it. Prefabs that carry a
 * legacy ParticleEmitter skip the recyclers and are copied directly. The owner has to call Update
 * to drive every recycler. OnDestroy or UnloadAll unloads each recycler's objects and empties the
 * map, and the finalizer also calls UnloadAll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParticleSystemRecyclerManager
{
    ~ParticleSystemRecyclerManager()
    {
        UnloadAll();
    }

    public void OnDestroy()
    {
        UnloadAll();
    }

    public GameObject Instantiate_OneShot(GameObject prefabGOB, Vector3 position, Quaternion rotation)
    {
        // Uses a one-shot lifetime of 0f when the caller gives none.
        return Instantiate_OneShot(prefabGOB, position, rotation, 0f);
    }

    public GameObject Instantiate_OneShot(GameObject prefabGOB, Vector3 position, Quaternion rotation, float oneShotLifeTime)
    {
        // A prefab with a ParticleEmitter is not pooled: a plain copy is returned and
        // oneShotLifeTime is ignored.
        if (prefabGOB.GetComponent<ParticleEmitter>())
        {
            return (GameObject)UnityEngine.Object.Instantiate(prefabGOB, position, rotation);
        }
        return Instantiate(prefabGOB, position, rotation, true, oneShotLifeTime).spawnedObject;
    }

    public ParticleSystemRecycler.OwnedObject Instantiate_Owned(GameObject prefabGOB, Vector3 position, Quaternion rotation)
    {
        return Instantiate(prefabGOB, position, rotation, false, 0f);
    }

    private ParticleSystemRecycler.OwnedObject Instantiate(GameObject prefabGOB, Vector3 position, Quaternion rotation, bool isOneShot, float oneShotLifeTime)
    {
        ParticleSystemRecycler particleSystemRecycler = null;
        // The prefab object itself is the key, so two different prefabs always get separate
        // recyclers, even if they look alike.
        if (!mCollection.TryGetValue(prefabGOB, out particleSystemRecycler))
        {
            particleSystemRecycler = new ParticleSystemRecycler(prefabGOB);
            mCollection.Add(prefabGOB, particleSystemRecycler);
        }
        return particleSystemRecycler.Instantiate(position, rotation, isOneShot, oneShotLifeTime);
    }

    public void Update()
    {
        foreach (KeyValuePair<GameObject, ParticleSystemRecycler> keyValuePair in mCollection)
        {
            keyValuePair.Value.Update();
        }
    }

    public void UnloadAll()
    {
        if (mCollection != null)
        {
            foreach (KeyValuePair<GameObject, ParticleSystemRecycler> keyValuePair in mCollection)
            {
                keyValuePair.Value.UnloadObjects();
            }
            // The map is emptied after unloading, so a later call, for example the finalizer
            // running after OnDestroy, finds nothing left to unload.
            mCollection.Clear();
        }
    }

    private Dictionary<GameObject, ParticleSystemRecycler> mCollection = new Dictionary<GameObject, ParticleSystemRecycler>();
}
