/*
 * Static front for the object pool held by CommonPrefabsScript. Prefabs without a RecycledObject
 * component are instantiated normally, while pooled prefabs and all owned objects go through the
 * pool. DestroyOwnedObject returns pooled objects through RecycledObject.Destroy and destroys
 * anything else outright.
 */
using UnityEngine;
using System;

//------------------------------------------------------------------------------
// A generic god-like object for dealing with recyling objects.
//------------------------------------------------------------------------------
public class ObjectRecycler{
    public ObjectRecycler(){
    }
    
    public static GameObject Instantiate_OneShot(GameObject prefabGOB, Vector3 position,Quaternion rotation){
        // Whether the prefab has a RecycledObject component decides if pooling applies.
        if(prefabGOB.GetComponent<RecycledObject>() == false){
            // Not pooled, so do a basic instantiation
            return (GameObject)UnityEngine.Object.Instantiate(prefabGOB, position, rotation);
        }else{
            return CommonPrefabsScript.get().objectRecycler.Instantiate_OneShot(prefabGOB, position, rotation);
        }
    }
    
    public static ParticleSystemRecycler.OwnedObject Instantiate_Owned(GameObject prefabGOB, Vector3 position,Quaternion rotation){
        // Always goes through the pool, without checking for a RecycledObject component.
        return CommonPrefabsScript.get().objectRecycler.Instantiate_Owned(prefabGOB, position, rotation);
    }
    
    //--------------------------------------------------------------------------
    // Handles both owned and oneshot
    //--------------------------------------------------------------------------
    public static void DestroyOwnedObject(GameObject gob){
        RecycledObject r = gob.GetComponent<RecycledObject>();
        // Objects with no RecycledObject, or with no owner record, fall back to a plain Destroy.
        if(r && r.ownedObject != null){
            if(gob != r.ownedObject.spawnedObject){
                L.LogError("Objects don't match!!  This shouldn't be possible!!!");
            }
            r.Destroy();
        }else{
            GameObject.Destroy(gob);
        }
    }
}
