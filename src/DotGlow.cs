/*
 * Shows a camera-facing glow quad as a child of this object, sized and faded by how directly the
 * object's forward axis points at the main camera. Start builds the quad mesh and a private
 * material copy, then looks up the camera. Update turns the quad toward the camera each frame and
 * retries the camera lookup while none is found. OnDestroy frees the mesh.
 */
using UnityEngine;

public class DotGlow : MonoBehaviour {
	public Material material;
	
	private GameObject glow;
	private Mesh mesh;
	
	private Camera viewCamera;
	
	public float size = 1f;
	public float minSize = 0.5f;
	
	public Color color = Color.white;
	
	void Start() {
		glow = new GameObject("glow_mesh");
		glow.active = false;
		
		glow.transform.parent = gameObject.transform;
		glow.transform.localPosition = new Vector3(0f, 0f, 0f);
		
		// Corners span size on each axis around the pivot, so a size of 1 puts them at ±0.5.
		Vector3 mn = new Vector3(-size*0.5f, -size*0.5f, 0f);
		Vector3 mx = new Vector3(size*0.5f, size*0.5f, 0f);
		
		Vector3[] verts = new Vector3[4];
		Vector2[] uvs = new Vector2[4];
		int[] indices = new int[6];
		
		verts[0] = new Vector3(mn.x, mn.y, 0f);
		verts[1] = new Vector3(mx.x, mn.y, 0f);
		verts[2] = new Vector3(mx.x, mx.y, 0f);
		verts[3] = new Vector3(mn.x, mx.y, 0f);
		
		uvs[0] = new Vector2(0f, 0f);
		uvs[1] = new Vector2(0f, 1f);
		uvs[2] = new Vector2(1f, 1f);
		uvs[3] = new Vector2(1f, 0f);
		
		indices[0] = 0;
		indices[1] = 2;
		indices[2] = 1;
		indices[3] = 0;
		indices[4] = 3;
		indices[5] = 2;
		
		mesh = new Mesh();
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.triangles = indices;
		
		MeshFilter mf = glow.AddComponent<MeshFilter>();
		mf.sharedMesh = mesh;
		
		MeshRenderer mr = glow.AddComponent<MeshRenderer>();
		// This copies the material, so the color written each frame changes only this glow.
		mr.material = new Material(material);
		mr.castShadows = false;
		mr.receiveShadows = false;
		
		UpdateCamera();
	}
	
	void OnDestroy() {
		Object.Destroy(mesh);
	}
	
	void UpdateCamera() {
		Camera[] cameras = Object.FindObjectsOfType(typeof(Camera)) as Camera[];
		
		foreach(Camera c in cameras) {
			// Picks the first active camera tagged MainCamera. If none matches, viewCamera keeps
			// its old value.
			if (c.gameObject.active && c.gameObject.CompareTag("MainCamera")) {
				viewCamera = c;
				break;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (glow.active == false) {
			glow.active = true;
		}
		
		float sz = 1f;
		float alpha = 1f;
		
		if (viewCamera == null) {
			UpdateCamera();
		}
		
		if (viewCamera != null) {
			Vector3 dirToCamera = transform.position - viewCamera.transform.position;
			dirToCamera.Normalize();
			
			// This is the dot of the camera-to-object unit direction with -forward, which is 1
			// when forward points straight at the camera. With minSize 0.5, a dot of 0.25 gives
			// alpha 0.5 and scale 0.5. A negative dot gives scale and alpha 0. Without a camera
			// the scale stays 1 and the color is untouched.
			sz = Vector3.Dot(dirToCamera, -transform.forward);
			
			if (sz < 0.0f) {
				sz = 0.0f;
				alpha = 0.0f;
			} else if (sz < minSize) {
				alpha = sz/minSize;
				sz = minSize;
			}
				
			glow.transform.LookAt(viewCamera.transform.position);
			Color col = color;
			col.a = alpha;
			
			glow.renderer.material.color = col;
		}
		
		glow.transform.localScale = new Vector3(sz, sz, sz);
	}
}
