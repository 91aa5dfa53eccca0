/*
 * Builds its own mesh from plain List buffers holding positions, per-submesh indices, UVs, colors
 * and normals. Callers fetch and fill the lazily created buffers, then call UpdateMeshWithBuffers.
 * The next LateUpdate clears the mesh and uploads each existing buffer, vertices before triangles.
 * When triangles exist, the shared collection bounds replace the computed ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// use this over Mesh only when you need to singlecall vertex or triangle stuff often (usually under 50 calls or vert count under 400)
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class ManualMesh : MonoBehaviour
{
    private Mesh mesh;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    /// <summary>
    /// The other per-vertex buffers must match its length when they are uploaded.
    /// </summary>
    private List<Vector3> vertexBuffer = null;
    private List<List<int>> triangleBuffer = null;
    private List<Vector2> uvBuffer = null;
    private List<Color> colorBuffer = null;
    private List<Vector3> normalBuffer = null;
    private bool updateMesh = false;
    /// <summary>
    /// The shared bounds are assigned on every rebuild with triangles, since mesh.Clear resets
    /// them.
    /// </summary>
    private bool boundsOverriden = false;
    private void Awake()
    {
        meshFilter = GetComponent<MeshFilter>();
        meshRenderer = GetComponent<MeshRenderer>();
        mesh = new Mesh();
        meshFilter.sharedMesh = mesh;
        meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
        meshRenderer.allowOcclusionWhenDynamic = false;
    }

    private void OnDestroy()
    {
        UnityEngine.Object.Destroy(mesh);
    }

    public Mesh GetMesh()
    {
        return mesh;
    }

    public List<Vector3> GetVertexBuffer(int capacity)
    {
        if (vertexBuffer == null)
        {
            vertexBuffer = new List<Vector3>(capacity);
        }
        return vertexBuffer;
    }

    /// <summary>
    /// Grows the outer list until the index exists; each list becomes one submesh, in order.
    /// </summary>
    public List<int> GetTriangleBuffer(int capacity, int index = 0)
    {
        if (triangleBuffer == null)
        {
            triangleBuffer = new List<List<int>>(1);
        }
        while (triangleBuffer.Count <= index)
        {
            triangleBuffer.Add(new List<int>(capacity));
        }
        return triangleBuffer[index];
    }

    public List<Vector2> GetUVBuffer(int capacity)
    {
        if (uvBuffer == null)
        {
            uvBuffer = new List<Vector2>(capacity);
        }
        return uvBuffer;
    }

    public List<Color> GetColorBuffer(int capacity)
    {
        if (colorBuffer == null)
        {
            colorBuffer = new List<Color>(capacity);
        }
        return colorBuffer;
    }

    public List<Vector3> GetNormalBuffer(int capacity)
    {
        if (normalBuffer == null)
        {
            normalBuffer = new List<Vector3>(capacity);
        }
        return normalBuffer;
    }

    /// <summary>
    /// Only sets a flag; the upload waits for LateUpdate, so several calls in one frame cost a
    /// single rebuild.
    /// </summary>
    public void UpdateMeshWithBuffers()
    {
        updateMesh = true;
    }

    public virtual void LateUpdate()
    {
        if (updateMesh)
        {
            mesh.Clear();
            boundsOverriden = false;
            if (vertexBuffer != null)
            {
                // SetVertices computes bounds from these positions, and they stay when there are
                // no triangles.
                mesh.SetVertices(vertexBuffer);
            }
            if (triangleBuffer != null)
            {
                mesh.subMeshCount = triangleBuffer.Count;
                if (!boundsOverriden)
                {
                    // Set after the vertices and before SetTriangles, whose false argument skips
                    // recomputing bounds, so these bounds remain.
                    mesh.bounds = Parameters.values.voCollectionBounds;
                    boundsOverriden = true;
                }
                for (int tris = 0; tris < triangleBuffer.Count; tris++)
                {
                    mesh.SetTriangles(triangleBuffer[tris], tris, false);
                }
            }
            if (uvBuffer != null)
            {
                // UV, color and normal counts must match the vertex count.
                mesh.SetUVs(0, uvBuffer);
            }
            if (colorBuffer != null)
            {
                mesh.SetColors(colorBuffer);
            }
            if (normalBuffer != null)
            {
                mesh.SetNormals(normalBuffer);
            }
            // Cleared last, so each request triggers one rebuild.
            updateMesh = false;
        }
    }

    public virtual void Clear()
    {
        // Empties the mesh and cancels a pending rebuild; the buffers keep their contents.
        mesh.Clear();
        boundsOverriden = false;
        updateMesh = false;
    }

    public void SetMaterial(Material mat)
    {
        meshRenderer.sharedMaterial = mat;
    }

    public void SetMaterials(Material[] mats)
    {
        meshRenderer.sharedMaterials = mats;
    }

    public bool HasMaterial()
    {
        return meshRenderer.sharedMaterial != null;
    }

    public MeshRenderer GetMeshRenderer()
    {
        return meshRenderer;
    }

    public void Set32BitIndexBuffer()
    {
        // Must be set before triangles reference vertices beyond the 16-bit index range.
        mesh.indexFormat = IndexFormat.UInt32;
    }

    public void ClearBuffers()
    {
        // Empties the lists but keeps the same objects.
        if (vertexBuffer != null) vertexBuffer.Clear();

        if (triangleBuffer != null)
        {
            foreach (List<int> list in triangleBuffer)
            {
                if (list != null) list.Clear();
            }
        }

        if (colorBuffer != null) colorBuffer.Clear();
        if (uvBuffer != null) uvBuffer.Clear();
        if (normalBuffer != null) normalBuffer.Clear();

        Clear();
    }

    public void WipeBuffers()
    {
        // With the references dropped, later Get calls start new lists with the capacity they
        // pass.
        vertexBuffer = null;
        triangleBuffer = null;
        colorBuffer = null;
        uvBuffer = null;
        normalBuffer = null;
        Clear();
    }
}
