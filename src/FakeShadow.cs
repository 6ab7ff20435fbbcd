/*
 * Fakes a ground shadow by building one flat quad, sized from the largest child mesh's bounds, and
 * sliding it over the y = 0 plane each frame. Start picks the first light with soft shadows,
 * measures the bounds and creates a separate, unparented shadow object with its own mesh. Update
 * then offsets that quad along the light direction by the object's height, and hides it when the
 * object is below ground. OnEnable and OnDisable toggle the shadow's renderer, and OnDestroy
 * deletes the shadow object and its mesh because nothing else owns them.
 */
using UnityEngine;

public class FakeShadow : MonoBehaviour {

	///////////////////////////
	// inspector props	//////
	///////////////////////////
	
	public Material material;
	
	
	public float opacity =	1f;
	public float bias =		0.02f;	// prevents z fighting
	public Vector2 scale =	new Vector2( 1 , 1 );
	
	/// <summary>
	/// Added to the object's height before projecting. The shadow shows while height plus this
	/// value is at least zero, so with 0.2 an object may sink to y = -0.2 before its shadow
	/// disappears.
	/// </summary>
	public float lightBias =	0.2f;
	
	
	///////////////////////////
	// publics		//////
	///////////////////////////
	
	public GameObject ShadowObj
	{
		get { return shadow; }
	}
	
	
	///////////////////////////
	// privates	//////
	///////////////////////////
	
	private Renderer renderer;
	private Light lightSource;
	private GameObject shadow;
	private Mesh mesh;
	
	
	/// <summary>
	/// Returns the object (self or child) whose mesh has the largest squared bounds diagonal, or
	/// null when no filter has a mesh. Bounds are in mesh space, so transform scale is not taken
	/// into account.
	/// </summary>
	private GameObject FindLargestObject()
	{
		var largestVec = 0f;
		GameObject largestObject = null;
		
		var meshfilters = GetComponentsInChildren<MeshFilter>();
		if (meshfilters == null)
			return null;
		
		foreach ( var meshfilter in meshfilters )
		{
			// the meshfilter may not actually have a mesh
			if ( meshfilter.sharedMesh == null )
				continue;
			
			// skip this one is its smaller than an earlier one
			if ( meshfilter.sharedMesh.bounds.size.sqrMagnitude > largestVec )
			{
				largestVec = meshfilter.sharedMesh.bounds.size.sqrMagnitude;
				largestObject = meshfilter.gameObject;
			}
		}
		
		return largestObject;
	}
	
	/// <summary>
	/// Both outputs stay zero when no mesh is found, which gives a zero-sized quad.
	/// </summary>
	private void FindMaxBounds( out Vector3 min , out Vector3 max )
	{
		min = Vector3.zero;
		max = Vector3.zero;
		
		var largestObject = FindLargestObject();
		if ( largestObject != null )
		{
			var meshfilter = largestObject.GetComponent<MeshFilter>();
			if ( meshfilter != null )
			{
				min = meshfilter.sharedMesh.bounds.min;
				max = meshfilter.sharedMesh.bounds.max;
			}
		}
	}
	
	void Start () {
		
		// find shadow casting light
		var lights = 	FindObjectsOfType( typeof( Light ) ) as Light[];
		// Only the first soft-shadow light found is used; if there is none, lightSource stays null
		// and Update projects straight down.
		foreach( var light in lights )
		{
			if ( light.shadows == LightShadows.Soft )
			{
				lightSource = light;
				break;
			}
		}
		
		// get bounding box
		Vector3 min,max;
		FindMaxBounds( out min , out max );
		
		// Scale stretches the footprint in x and z; scale.y applies to the z axis because the quad
		// lies flat.
		min.x *= scale.x;
		min.z *= scale.y;
		max.x *= scale.x;
		max.z *= scale.y;
		
	
		// create shadow object
		shadow = new GameObject( gameObject.name + "_shadow" );
		// With no parent, the shadow inherits neither the object's rotation nor its scale; Update
		// places it in world space every frame.
		shadow.transform.parent =		null;
		shadow.transform.position =		Vector3.zero;
		shadow.transform.rotation =	Quaternion.identity	;
		shadow.transform.localScale =	Vector3.one;

		shadow.AddComponent( typeof( MeshFilter ) );
		renderer = shadow.AddComponent<MeshRenderer>();

		shadow.renderer.material =			material;
		shadow.renderer.castShadows =		false;
		shadow.renderer.receiveShadows =		false;
	
		// create shadow mesh
		mesh = new Mesh();
		mesh.name = 				name + "shadow_mesh";
		shadow.GetComponent<MeshFilter>().mesh = mesh;

		
		// build the plane mesh
		Vector3[] verts =	new Vector3[4];
		Vector2[] uvs =	new Vector2[4];
		Color[] colors =	new Color[4];
		int[] tris =		new int[6];
		
		// vertices
		verts[ 0 ] =	new Vector3( min.x , bias , min.z );
		// Corners lie on the plane y = bias around the shadow object's origin, so the quad sits
		// just above the ground it is moved onto.
		verts[ 1 ] =	new Vector3( max.x , bias , min.z );
		verts[ 2 ] =	new Vector3( max.x , bias , max.z );
		verts[ 3 ] =	new Vector3( min.x , bias , max.z );
		
		// texture uv's
		uvs[ 0 ] = new Vector2( 0 , 0 );
		uvs[ 1 ] = new Vector2( 0 , 1 );
		uvs[ 2 ] = new Vector2( 1 , 1 );
		uvs[ 3 ] = new Vector2( 1 , 0 );
		
		// colors
		colors[ 0 ] = Color.white;
		colors[ 1 ] = Color.white;
		colors[ 2 ] = Color.white;
		colors[ 3 ] = Color.white;
		// Opacity goes into vertex alpha, which only changes the result if the material's shader
		// reads vertex colour.
		colors[ 0 ].a = opacity;
		colors[ 1 ].a = opacity;
		colors[ 2 ].a = opacity;
		colors[ 3 ].a = opacity;
		
		// tri's
		tris[ 0 ] = 0;
		// Triangles 0-2-1 and 0-3-2 are wound clockwise when seen from above, so the front face of
		// the quad points up.
		tris[ 1 ] = 2;
		tris[ 2 ] = 1;
		
		tris[ 3 ] = 0;
		tris[ 4 ] = 3;
		tris[ 5 ] = 2;

		mesh.Clear();
		mesh.vertices =	verts;
		mesh.uv =		uvs;
		mesh.colors =	colors;
		mesh.triangles =	tris;
	}
	
	void Update () {
			
		if ( shadow == null )
			return;
		// The shadow is anchored on y = 0 directly under the object, then shifted by the projected
		// light ray.
		var planepos = gameObject.transform.position;
		planepos.y = 0;
		
		// if we have a lightsource, find a projection vector that follows it.
		var ray = new Vector3( 0 , -1 , 0 );
		if ( lightSource != null )
		{
			// A directional light's forward is used as it is. For other lights the ray runs from
			// the light to the object, so the shadow swings as the object passes the light.
			if ( lightSource.type == LightType.Directional )
			{
				ray = lightSource.transform.forward;
			}
			else
			{
				ray = gameObject.transform.position - lightSource.transform.position;
				ray.Normalize();
			}
		}
		
		
		var distToGround = gameObject.transform.position.y;
		distToGround += lightBias;

		if ( distToGround >= 0 )
		{
			if ( !(shadow.renderer.enabled) )
				shadow.renderer.enabled = true;
			// Example: height 1, lightBias 0.2 and directional ray (0.6, -0.8, 0) scale to (0.72,
			// -0.96, 0); y is dropped, so the shadow sits 0.72 units along x from the point under
			// the object.
			ray.Scale( new Vector3( distToGround , distToGround , distToGround ) );
			ray.y = 0;
			shadow.transform.position =		planepos + ray;
			
			// follow y-rotation only
			var euler = gameObject.transform.eulerAngles;
			euler.x = 0;
			euler.z = 0;
			shadow.transform.eulerAngles = euler;
		}
		else 
		{
			if ( shadow.renderer.enabled )
				shadow.renderer.enabled = false;
		}
	}
	
	/// <summary>
	/// The shadow object is unparented and the mesh was created in code, so both must be destroyed
	/// here or they outlive this component.
	/// </summary>
	void OnDestroy()
	{
		Destroy( shadow );
		Destroy( mesh );
	}
	
	void OnEnable()
	{
		// renderer is null until Start has run, hence the check.
		if ( renderer )
			renderer.enabled = true;
	}
	
	void OnDisable()
	{
		if ( renderer )
			renderer.enabled = false;
	}
}
