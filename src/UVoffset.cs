/*
 * Sets the material's main texture offset once at start from the two public fields.
 */
using UnityEngine;

[System.Serializable()]
public partial class UVoffset : MonoBehaviour {
	public float offsetU;
	public float offsetV;
	public UVoffset( )  {
	}
	
	
	public virtual void Start ( )  {
		renderer.material.SetTextureOffset ("_MainTex", new Vector2(offsetU, offsetV));
	}
	
	public virtual void Main ( )  {
	}
}
