// Stand-in for the Unity engine (UnityEngine): Renderer and its kinds. They hold their values and
// draw nothing; bounds come from the object's MeshFilter, and isVisible tests them against the
// enabled cameras' frustums. At each frame's end (where the engine renders) the scripts on a
// renderer's object get OnBecameVisible when its bounds come into the main camera's view and
// OnBecameInvisible when they leave it (or the renderer is disabled); Camera.current is the main
// camera during those calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		// The renderers the main camera saw at the last frame's end.
		static HashSet<Renderer> s_seen = new HashSet<Renderer>();

		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		public int lightmapIndex = -1;

		[SerializeField]
		Material[] m_Materials = new Material[0];

		// Set once this renderer has its own material copies (reading material/materials).
		[System.NonSerialized]
		Renderer m_InstancedBy;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				Material[] mats = (Material[])m_Materials.Clone();
				if (mats.Length == 0)
				{
					mats = new Material[1];
				}
				mats[0] = value;
				m_Materials = mats;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		// Reading gives this renderer its own copy of the material, as the engine does.
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[] { new Material() };
				}
				Instance();
				return m_Materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				Instance();
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		void Instance()
		{
			if (m_InstancedBy == this)
			{
				return;
			}
			Material[] mats = new Material[m_Materials.Length];
			for (int i = 0; i < mats.Length; i++)
			{
				mats[i] = m_Materials[i] != null ? new Material(m_Materials[i]) : null;
			}
			m_Materials = mats;
			m_InstancedBy = this;
		}

		// World-space box of the mesh drawn (a point at the object's position when there is none).
		public Bounds bounds
		{
			get
			{
				Mesh mesh = LocalMesh();
				if (mesh == null)
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				return Collider.TransformBounds(transform, mesh.bounds);
			}
		}

		internal virtual Mesh LocalMesh()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null ? filter.sharedMesh : null;
		}

		public bool isVisible
		{
			get
			{
				if (!enabled || !gameObject.active)
				{
					return false;
				}
				Bounds b = bounds;
				foreach (Object o in Object.FindObjectsOfType(typeof(Camera)))
				{
					Camera cam = (Camera)o;
					if (cam.enabled && (cam.cullingMask & (1 << gameObject.layer)) != 0
						&& GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(cam), b))
					{
						return true;
					}
				}
				return false;
			}
		}


		// Run by the frame loop after LateUpdate.
		internal static void SendVisibility()
		{
			Camera cam = Camera.main;
			HashSet<Renderer> seen = new HashSet<Renderer>();
			if (cam != null)
			{
				Plane[] planes = GeometryUtility.CalculateFrustumPlanes(cam);
				foreach (Object o in Object.FindObjectsOfType(typeof(Renderer)))
				{
					Renderer r = (Renderer)o;
					if (r.enabled && (cam.cullingMask & (1 << r.gameObject.layer)) != 0 && GeometryUtility.TestPlanesAABB(planes, r.bounds))
					{
						seen.Add(r);
					}
				}
			}
			HashSet<Renderer> before = s_seen;
			s_seen = seen;
			Camera.s_current = cam;
			try
			{
				foreach (Renderer r in before)
				{
					if (!seen.Contains(r) && r != null && r.gameObject.activeInHierarchy)
					{
						Engine.SendToScripts(r.gameObject, "OnBecameInvisible", false, null);
					}
				}
				foreach (Renderer r in seen)
				{
					if (!before.Contains(r) && r != null && r.gameObject.activeInHierarchy)
					{
						Engine.SendToScripts(r.gameObject, "OnBecameVisible", false, null);
					}
				}
			}
			finally
			{
				Camera.s_current = null;
			}
		}

		// The renderers in view of the main camera, as of the last frame's end.
		internal static List<Renderer> Seen()
		{
			List<Renderer> seen = new List<Renderer>();
			foreach (Renderer r in s_seen)
			{
				if (r != null) seen.Add(r);
			}
			return seen;
		}

		internal static void Reset()
		{
			s_seen.Clear();
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public bool updateWhenOffscreen;
	}

	public class ParticleRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position)
		{
			m_Positions[index] = position;
		}
	}
}
