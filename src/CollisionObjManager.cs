/*
 * Scene-wide singleton reached through get(), with a helper that sphere-casts along a segment and
 * wraps the hit.
 */
using UnityEngine;

public class CollisionObjManager : MonoBehaviour
{
	public class HitInfo
	{
		public Vector3 m_normal { get { return m_rayCastHit.normal; } }
		public RaycastHit	m_rayCastHit;
	}

	public bool		AutoAddWorldObjects = true;

	[HideInInspector]
	public bool		Is2dGame = true;
	
	private static CollisionObjManager	s_this						= null;
	public static CollisionObjManager @get()
	{
		return s_this;
	}
	
	// Use this for initialization
	void Start () 
	{
		// A second instance only logs; it still replaces the stored one.
		if( s_this )
		{
            L.Log("!!!!!!!!! MORE THAN ONE CollisionObjManager!!!!!!!!!");
        }
        
        s_this = this;
	}
	
	void OnDestroy()
	{
		s_this = null;
	}
	
	public static HitInfo sweepTo2d( Vector3 start, Vector3 end, float radius )
	{
		return sweepTo2d( start, end, radius, Physics.DefaultRaycastLayers );
	}

	// returns null when nothing was hit
	public static HitInfo sweepTo2d( Vector3 start, Vector3 end, float radius, int layerBits )
	{
		// A zero-length segment has no direction, so no hit is returned.
		if( start == end )
			return null;
		
		RaycastHit result; bool did_hit;
				
		float length;
			
		length = (end - start).magnitude;
		// The sphere starts raised by radius + 0.1 on y (radius 0.5 starts 0.6 up) and travels
		// exactly the segment length.
		did_hit = Physics.SphereCast(start + new Vector3(0,radius + 0.1f,0), radius, (end - start).normalized, out result, length, layerBits);
			
		if( !did_hit )
			return null;

		HitInfo		hitInfo = new HitInfo();
		hitInfo.m_rayCastHit = result;

		return hitInfo;
	}
}
