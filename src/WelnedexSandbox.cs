using UnityEngine;

public class WelnedexSandbox : MonoBehaviour {
	public Texture2D[] textures;
	public GameObject thing;

	// Use this for initialization
	void Start () {
		BriteviaScrollList list = GetComponent<BriteviaScrollList>(); 
		// Without a BriteviaScrollList on this object, the textures are never added.
		if (list == null)
			return;
		list.AddIcons (textures);
	
	}
}
