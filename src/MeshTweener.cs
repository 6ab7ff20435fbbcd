/*
 * Builds meshes that blend two meshes with matching vertex counts, and can show one blend in this
 * object's MeshFilter as a preview. RefreshPreview rebuilds only when previewPosition has changed.
 * It destroys the previous preview mesh before replacing it and passes the start and end prefabs'
 * shared meshes to Evaluate. Evaluate interpolates positions and normals per vertex and reuses the
 * first mesh's UVs and triangles. CreateFromExistingMesh copies positions and normals into a new
 * mesh with the same UVs and triangles.
 */
using System;
using UnityEngine;


[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class MeshTweener : MonoBehaviour
{
    public float previewPosition;

    public GameObject previewStartPrefab;
    public GameObject previewEndPrefab;

    private Mesh previewMesh;
    /// <summary>
    /// Starts at -1 so the first call builds a mesh, unless previewPosition is also -1.
    /// </summary>
    private float lastPosition = -1;

    public void RefreshPreview()
    {
        if (lastPosition == previewPosition)
            return;

        MeshFilter fromMesh = previewStartPrefab.GetComponent<MeshFilter>();
        MeshFilter toMesh   = previewEndPrefab.GetComponent<MeshFilter>();

        if (fromMesh == null || toMesh == null)
        {
            Debug.LogWarning("MeshTweener preview requires two GameObjects with valid meshes");
            return;
        }

        if (previewMesh != null)
            DestroyImmediate(previewMesh);

        previewMesh = Evaluate(fromMesh.sharedMesh, toMesh.sharedMesh, previewPosition);
        if (previewMesh != null)
        {
            MeshFilter mf = GetComponent<MeshFilter>() as MeshFilter;
            mf.sharedMesh = previewMesh;
        }

        lastPosition = previewPosition;
    }

    public static Mesh Evaluate(Mesh a, Mesh b, float f)
    {
        if (a == null || b == null)
        {
            Debug.LogError("CreateTweenedMesh requires two valid input meshes");
            return null;
        }

        if (a.vertices.Length != b.vertices.Length)
        {
            Debug.LogError("CreateTweenedMesh requires both input meshes to have identical vertex counts");
            return null;
        }

        // Blend values outside 0..1 are clamped, so 1.5 gives exactly the second mesh.
        f = Mathf.Clamp(f, 0, 1);

        int vertCount = a.vertexCount;
        Vector3[] verts = new Vector3[vertCount];

        Vector3[] aVerts = a.vertices;
        Vector3[] bVerts = b.vertices;

        Vector3[] normals = new Vector3[vertCount];
        Vector3[] nA = a.normals;
        Vector3[] nB = b.normals;

        for (int i = 0; i < vertCount; ++i)
        {
            // At f 0.25, the vertices (0,0,0) and (4,0,0) blend to (1,0,0).
            verts[i] = aVerts[i] + (bVerts[i] - aVerts[i]) * f;
            normals[i] = nA[i] + (nB[i] - nA[i]) * f;
            // Blended normals are renormalized: halfway between (1,0,0) and (0,1,0) gives
            // (0.5,0.5,0), scaled to about (0.707,0.707,0).
            normals[i].Normalize();
        }
        return new Mesh {
            vertices = verts,
            normals = normals,
            uv = a.uv,
            triangles = a.triangles
        };
    }

    public static Mesh CreateFromExistingMesh(Mesh a)
    {
        if (a == null)
        {
            Debug.LogError("CreateFromExistingMesh requires a mesh!");
            return null;
        }

        if (a.vertices.Length == 0)
        {
            Debug.LogError("CreateFromExistingMesh requires some vers!");
            return null;
        }

        int vertCount = a.vertexCount;
        Vector3[] verts = new Vector3[vertCount];
        Vector3[] normals = new Vector3[vertCount];

        Vector3[] aVerts = a.vertices;
        Vector3[] aNormals = a.normals;


        for (int i = 0; i < vertCount; ++i)
        {
            verts[i] = aVerts[i];
            normals[i] = aNormals[i];
        }

        return new Mesh
        {
            vertices  = verts,
            normals   = normals,
            uv        = a.uv,
            triangles = a.triangles
        };
    }

}
