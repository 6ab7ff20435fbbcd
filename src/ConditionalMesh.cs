/*
 * Shows or hides this object's renderer depending on whether the car it belongs to has something
 * mounted at a chosen attach point. Start records the renderer's initial enabled state, and Apply
 * uses that state as the fallback. Apply maps the Condition to an ItemMountLocation, walks up the
 * hierarchy to find the CarControl, and checks the mount locations used by each
 * WeaponManagerScript under that car.
 */
using UnityEngine;

public class ConditionalMesh : MonoBehaviour
{
    public enum Action
    {
         Show
        ,Hide
    }
    public Action action;

    public enum Condition
    {
         AttachPointLeftIsOccupied
        ,AttachPointRightIsOccupied
        ,AttachPointBackIsOccupied
        ,AttachPointFrontIsOccupied
        ,AttachPointHoodLeftIsOccupied
        ,AttachPointHoodRightIsOccupied
        ,AttachPointRoofIsOccupied
    }
    public Condition condition;
    /// <summary>
    /// Remains false until Start runs, so an Apply before Start falls back to a hidden renderer.
    /// </summary>
    private bool defaultEnabledState = false;
    
    void Start()
    {
        if(renderer != null) {
            defaultEnabledState = renderer.enabled;
        }
    }

    public void Apply()
    {
    	if(renderer == null) {
    		return;
    	}
        switch(condition) {
        	case Condition.AttachPointLeftIsOccupied:
        		ApplyAttachPoint(ItemMountLocation.AttachPointLeft);
        		break;
        	case Condition.AttachPointRightIsOccupied:
        		ApplyAttachPoint(ItemMountLocation.AttachPointRight);
        		break;
        	case Condition.AttachPointBackIsOccupied:
        		ApplyAttachPoint(ItemMountLocation.AttachPointBack);
        		break;
        	case Condition.AttachPointFrontIsOccupied:
        		ApplyAttachPoint(ItemMountLocation.AttachPointFront);
        		break;
        	case Condition.AttachPointHoodLeftIsOccupied:
        		ApplyAttachPoint(ItemMountLocation.AttachPointHoodLeft);
        		break;
        	case Condition.AttachPointHoodRightIsOccupied:
        		ApplyAttachPoint(ItemMountLocation.AttachPointHoodRight);
        		break;
        	case Condition.AttachPointRoofIsOccupied:
        		ApplyAttachPoint(ItemMountLocation.AttachPointRoof);
        		break;
        }
    }

    /// <summary>
    /// Checks the object itself first and then each ancestor up to the root, returning null if none
    /// of them has a CarControl.
    /// </summary>
    CarControl FindCarControl(GameObject obj) {
    	CarControl rv = obj.GetComponent<CarControl>();
    	if(rv != null ) {
    		return rv;
    	}

    	if( obj.transform.parent != null ) {
    		return FindCarControl( obj.transform.parent.gameObject );
    	}

    	return null;
    }

    private void ApplyAttachPoint( ItemMountLocation attachPoint ) {

    	CarControl carControl = FindCarControl( gameObject );
    	if( carControl == null ) {
    		// A mesh that is not under a car goes back to its initial visibility.
    		renderer.enabled = defaultEnabledState;
    		return;
    	}

        WeaponManagerScript[] wmScripts = carControl.GetComponentsInChildren<WeaponManagerScript>();
        if(wmScripts == null ) {
            renderer.enabled = defaultEnabledState;
            return;
        }

        // Each weapon manager overwrites renderer.enabled in turn, so the last one in the array
        // decides. For example, if the first manager uses the attach point and the second does
        // not, the renderer ends up at its default state.
        foreach(WeaponManagerScript wmScript in wmScripts) {
            if( wmScript.UsedMountLocations.IndexOf( attachPoint ) != -1 ) {
                if(action == Action.Show) {
                    renderer.enabled = true;
                }
                if(action == Action.Hide) {
                    renderer.enabled = false;
                }
            }
            else {
                renderer.enabled = defaultEnabledState;
            }
        }
    }
}
