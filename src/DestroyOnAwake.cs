/*
 * On Awake, destroys each non-null listed object in array order, but only when the inherited
 * IsProfile check passes.
 */
using UnityEngine;

public class DestroyOnAwake : PerformanceController {

	public Object[] objectsInOrder;

	void Awake (){
		if (IsProfile () && objectsInOrder != null)
		for ( int i=0; i != objectsInOrder.Length; i++ ){
			if ( objectsInOrder[i] != null)
				Destroy ( objectsInOrder[i] );
		}
	}
}
