/*
 * Each frame, pins the material's _MainTex and _Normal texture scales at 1 and scrolls the
 * _MainTex, _Normal and _FakeReflect offsets by elapsed time times their own speed, wrapped with %
 * 1 and equal on U and V.
 */
using UnityEngine;

[System.Serializable()]
public partial class scrollSpeed : MonoBehaviour {
	public float a;
	public float scrollSpeedBump;
	public float scrollSpeedReflect;
	public scrollSpeed( )  {
		a = 0.005f;
		scrollSpeedBump = 0.01f;
		scrollSpeedReflect = -0.01f;
	}
	
	
	public virtual void Update ( )  {
		// The sine and cosine terms are multiplied by zero, so all four scales always come out as
		// 1.
		float xScale = Mathf.Cos(Time.time) * 0 + 1;
		float yScale = Mathf.Sin(Time.time) * 0 + 1;
		float xScale2 = Mathf.Cos(Time.time) * 0 + 1;
		float yScale2 = Mathf.Sin(Time.time) * 0 + 1;
		renderer.material.SetTextureScale ("_MainTex", new Vector2(xScale, yScale));
		renderer.material.SetTextureScale ("_Normal", new Vector2(xScale2, yScale2));
		// At a = 0.005 one full wrap takes 200 seconds; U and V share it, scrolling diagonally.
		float offsetU = Time.time * a;
		// At 0.01, the bump offset wraps every 100 seconds; at t = 150 it is 1.5 % 1 = 0.5.
		float offsetBump = Time.time * scrollSpeedBump;
		// With a negative speed the % 1 remainder stays negative, e.g. -1.5 % 1 = -0.5.
		float offsetReflect = Time.time * scrollSpeedReflect;
		renderer.material.SetTextureOffset ("_MainTex", new Vector2((offsetU % 1) - 0, offsetU % 1));
		renderer.material.SetTextureOffset ("_Normal", new Vector2(offsetBump % 1, (offsetBump % 1) + 0));
		renderer.material.SetTextureOffset ("_FakeReflect", new Vector2((offsetReflect % 1) - 0, (offsetReflect % 1) - 0));
	}
	
	public virtual void Main ( )  {
	}
}
