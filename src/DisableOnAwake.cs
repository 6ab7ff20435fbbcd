using UnityEngine;

public class DisableOnAwake : PerformanceController {

	public string[] objectNames;
	private GameObject[] objectsInOrder;
	//if this is true, then the enabled state will be restored when this object is destroyed
	public bool enableWhenDone = true;

	void DoEnable( bool b ){
		if (IsProfile () && objectsInOrder != null)
		for ( int i=0; i != objectsInOrder.Length; i++ ){
			if (objectsInOrder[i] != null)
			objectsInOrder[i].SetActiveRecursively( b );
		}
	}

	void Awake (){
		if (objectNames != null)
		{	
			objectsInOrder = new GameObject[objectNames.Length];
			for ( int i=0; i != objectNames.Length; i++ ){
				GameObject go = GameObject.Find( objectNames[i] );
				// Only objects found active at Awake are recorded, so a restore re-enables only
				// those.
				if (go != null && go.active)
					objectsInOrder[i] = go;
			}
		}
		DoEnable (false);
	}

	//restore
	void OnDestroy (){
		// Restoring also requires IsProfile to hold at destroy time.
		if (enableWhenDone)
			DoEnable( true );
	}
}
