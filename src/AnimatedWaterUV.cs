/*
 * Scrolls the material's main texture sideways at a constant rate.
 */
using UnityEngine;

[System.Serializable()]
public partial class AnimatedWaterUV : MonoBehaviour {
	public float scrollSpeed;
	public AnimatedWaterUV( )  {
		this.scrollSpeed = 0.5f;
	}
	
	
	public virtual void Update ( )  {
		// The offset keeps growing with time; at 0.5, ten seconds give 5.
		float offsetU = Time.time * scrollSpeed;
		renderer.material.SetTextureOffset ("_MainTex", new Vector2(offsetU, 0));
	}
	
	public virtual void Main ( )  {
	}
}
