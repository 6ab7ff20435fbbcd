/*
 * Each frame, copies the main camera's rotation onto this object when a main camera exists.
 */
using UnityEngine;

[System.Serializable()]
public class LookAtCamera : MonoBehaviour {
	public LookAtCamera( )  {
	}
	
	
	public virtual void Update ( )  {
		if(Camera.main) this.transform.eulerAngles = Camera.main.transform.eulerAngles;
	}
	
	public virtual void Main ( )  {
	}
}
