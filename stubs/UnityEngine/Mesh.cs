// Stand-in for the Unity engine (UnityEngine): Mesh and MeshFilter. A mesh holds its arrays and
// the box around its vertices; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Holds copies of the mesh arrays and the bounds around its vertices; colors, uv2 and
	/// subMeshCount can only be set here, while Unity can also read them.
	/// </summary>
	public sealed class Mesh : Object
	{
		[SerializeField]
		Vector3[] m_Vertices = new Vector3[0];
		[SerializeField]
		Vector3[] m_Normals = new Vector3[0];
		[SerializeField]
		Color[] m_Colors = new Color[0];
		[SerializeField]
		Vector2[] m_UV = new Vector2[0];
		[SerializeField]
		Vector2[] m_UV2 = new Vector2[0];
		// The triangles (vertex indices, three a triangle) of each sub-mesh.
		List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

		Bounds m_Bounds;
		bool m_HasBounds;

		public Mesh()
		{
		}

		static T[] Copy<T>(T[] a)
		{
			return a != null ? (T[])a.Clone() : new T[0];
		}

		public Vector3[] vertices
		{
			get { return Copy(m_Vertices); }
			set
			{
				m_Vertices = Copy(value);
				RecalculateBounds();
			}
		}

		public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
		public Color[] colors { set { m_Colors = Copy(value); } }
		public Vector2[] uv { get { return Copy(m_UV); } set { m_UV = Copy(value); } }
		public Vector2[] uv2 { set { m_UV2 = Copy(value); } }

		public int vertexCount
		{
			get { return m_Vertices.Length; }
		}

		// Every sub-mesh's triangles, one after another; setting makes a single sub-mesh.
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] tris in m_SubMeshes)
				{
					all.AddRange(tris);
				}
				return all.ToArray();
			}
			set
			{
				m_SubMeshes = new List<int[]> { Copy(value) };
			}
		}

		public int subMeshCount
		{
			set
			{
				while (m_SubMeshes.Count < value)
				{
					m_SubMeshes.Add(new int[0]);
				}
				if (value >= 0 && m_SubMeshes.Count > value)
				{
					m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
				}
			}
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			m_SubMeshes[submesh] = Copy(triangles);
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Colors = new Color[0];
			m_UV = new Vector2[0];
			m_UV2 = new Vector2[0];
			m_SubMeshes = new List<int[]> { new int[0] };
			RecalculateBounds();
		}

		public Bounds bounds
		{
			get
			{
				if (!m_HasBounds)
				{
					RecalculateBounds();
				}
				return m_Bounds;
			}
		}

		public void RecalculateBounds()
		{
			Bounds b = new Bounds(m_Vertices.Length > 0 ? m_Vertices[0] : Vector3.zero, Vector3.zero);
			foreach (Vector3 v in m_Vertices)
			{
				b.Encapsulate(v);
			}
			m_Bounds = b;
			m_HasBounds = true;
		}

		// Bytes the arrays take (for Profiler).
		internal int MemorySize()
		{
			int size = m_Vertices.Length * 12 + m_Normals.Length * 12 + m_Colors.Length * 16 + m_UV.Length * 8 + m_UV2.Length * 8;
			foreach (int[] tris in m_SubMeshes)
			{
				size += tris.Length * 4;
			}
			return size;
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh;

		/// <summary>
		/// Unity's mesh property also has a getter, which gives the filter its own copy of the
		/// mesh.
		/// </summary>
		public Mesh mesh
		{
			set { sharedMesh = value; }
		}
	}
}
