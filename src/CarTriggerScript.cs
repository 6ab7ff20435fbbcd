/*
 * Passes trigger contacts from a car part to the CarControl on its root object, counting only
 * enabled trigger colliders on layer 10; the flag picks the look-ahead call or the zombie-hit
 * call.
 */
using UnityEngine;

public class CarTriggerScript : MonoBehaviour {
    public CarControl carControl {
        get;
        private set;
    }

    public bool isHeroCamLookAheadTrigger;

    private void Start() {
        carControl = gameObject.transform.root.gameObject.GetComponent<CarControl>();
    }

    private void OnTriggerEnter(Collider other) {
		if(!other.collider.isTrigger) 
			return;
		if(!other.collider.enabled) 
			return;
        if(other.gameObject.layer != 10) 
			return;
        
		if(isHeroCamLookAheadTrigger) {
            carControl.OnHitZombie_LookAheadTrigger();
        } else {
				ZombieBase zb = other.gameObject.GetComponent<ZombieBase>();
				if(zb)
					carControl.OnHitZombie(zb);
		}
    }
}
