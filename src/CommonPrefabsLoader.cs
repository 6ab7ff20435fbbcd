/*
 * Creates the CommonObjectsAndPrefabs object on Awake, unless CommonPrefabsScript.get() already
 * returns a live object.
 */
using System;
using UnityEngine;

public class CommonPrefabsLoader : MonoBehaviour
{
    private void Awake()
    {
        if (CommonPrefabsScript.get())
        {
            return;
        }
        UnityEngine.Object.Instantiate(CommonObjectsAndPrefabs);
    }

    public GameObject CommonObjectsAndPrefabs;
}
