/*
 * Each frame while visible, fades the renderer's material rim color from one color to another and
 * back.
 */
using UnityEngine;

[System.Serializable()]
public partial class AnimatedColor : MonoBehaviour {
	public Color colorStart;
	public Color colorEnd;
	public float duration;
	public AnimatedColor( )  {
		colorStart = new Color(1, 0.86f, 0, 1);
		colorEnd = new Color(0, 0, 0, 1);
		duration = 2.0f;
	}
	
	
	public virtual void Start ( )  {
	}
	
	public virtual void Update ( )  {
		if(renderer.isVisible)
		{
			// PingPong climbs to duration and then falls back, so amount spans 0 to 1; with
			// duration 2 at time 3, amount is 1/2 = 0.5.
			float amount       = Mathf.PingPong (Time.time, duration) / duration;
			renderer.material.SetColor ("_RimColor", Color.Lerp (colorStart, colorEnd, amount));
		}
	}
	
	public virtual void Main ( )  {
	}
}
