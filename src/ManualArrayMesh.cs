/*
 * Keeps CPU buffers for positions, per-submesh indices, UVs, colors and normals, and copies them
 * into a mesh it owns during LateUpdate. A full-rebuild flag clears the mesh and uploads every
 * non-null buffer, while a vertices-only flag re-uploads just the positions. When both flags are
 * set, the full rebuild wins. Positions are read from the underlying array of a DirectAccessList
 * under vBufLock, and every position upload resets the bounds to the shared collection bounds.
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
public class ManualArrayMesh : MonoBehaviour
{
    private Mesh mesh;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    /// <summary>
    /// Only its first Count elements are uploaded.
    /// </summary>
    private DirectAccessList<Vector3> vertexBuffer = null;
    private List<List<int>> triangleBuffer = null;
    private List<Vector2> uvBuffer = null;
    private List<Color> colorBuffer = null;
    private List<Vector3> normalBuffer = null;
    private bool updateMesh = false;
    private bool updateVertsOnly = false;
    /// <summary>
    /// Held only while positions are copied to the mesh.
    /// </summary>
    protected object vBufLock = new object();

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

    public DirectAccessList<Vector3> GetVertexBuffer(int capacity)
    {
        if (vertexBuffer == null)
        {
            vertexBuffer = new DirectAccessList<Vector3>(capacity);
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

    public void SetUpdateMeshAtFrameEnd()
    {
        updateMesh = true;
    }
    public void SetUpdateMeshVertsOnlyAtFrameEnd()
    {
        updateVertsOnly = true;
    }

    public virtual void LateUpdate()
    {
        if (updateMesh)
        {
            // The rebuild includes positions, so the vertices-only flag is dropped as well.
            updateMesh = false;
            updateVertsOnly = false;
            UpdateMesh();
        }
        else if (updateVertsOnly)
        {
            updateVertsOnly = false;
            UpdateVerts();
        }
    }

    private void UpdateMesh()
    {
        mesh.Clear();
        // Vertices go in before triangles so the index lists refer to vertices that already exist.
        UpdateVerts();
        if (triangleBuffer != null)
        {
            mesh.subMeshCount = triangleBuffer.Count;
            for (int tris = 0; tris < triangleBuffer.Count; tris++)
            {
                // The false argument skips bounds calculation; UpdateVerts has already set the
                // bounds.
                mesh.SetTriangles(triangleBuffer[tris], tris, false);
            }
        }
        if (uvBuffer != null)
        {
            // The UV, color and normal buffers must each hold as many entries as there are
            // vertices.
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
    }

    private void UpdateVerts()
    {
        if (vertexBuffer != null)
        {
            lock (vBufLock)
            {
                // Passing Count uploads only the filled part of the array.
                mesh.SetVertices(vertexBuffer.GetUnderlyingArray(), 0, vertexBuffer.Count);
            }
            // Set after SetVertices, which recalculates bounds by default, so the shared bounds
            // replace the computed ones.
            mesh.bounds = Parameters.values.voCollectionBounds;
        }
    }

    public virtual void Clear()
    {
        // Cancels a pending full rebuild but not a vertices-only request, which would still upload
        // positions into the emptied mesh.
        mesh.Clear();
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
        // Applied to the mesh immediately; it must be set before triangles reference vertices
        // beyond the 16-bit index range.
        mesh.indexFormat = IndexFormat.UInt32;
    }

    public void ClearBuffers()
    {
        // Empties the buffers but keeps them, so references handed out by the Get methods stay in
        // use.
        if (vertexBuffer != null) vertexBuffer.Clear(true);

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
        // The next Get calls allocate new buffers.
        vertexBuffer = null;
        triangleBuffer = null;
        colorBuffer = null;
        uvBuffer = null;
        normalBuffer = null;
        Clear();
    }

    public int GetVertexBufferCount() => vertexBuffer == null ? 0 : vertexBuffer.Count;

    /// <summary>
    /// The length of the array behind the vertex list, as opposed to its Count.
    /// </summary>
    public int GetVertexBufferUnderlyingArrayLength() => vertexBuffer == null ? 0 : vertexBuffer.GetUnderlyingArray().Length;
    public int GetUVBufferCount() => uvBuffer == null ? 0 : uvBuffer.Count;

    public int GetNormalBufferCount() => normalBuffer == null ? 0 : normalBuffer.Count;
}
