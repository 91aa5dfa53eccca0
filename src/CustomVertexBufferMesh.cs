/*
 * Keeps CPU-side vertex data for a Unity Mesh split across four vertex streams, plus one index
 * list per submesh, and copies them into the mesh during LateUpdate. Callers fetch the lazily
 * created buffers, fill them, then raise a flag. A full-rebuild flag makes LateUpdate reset the
 * layout, upload every stream, rebuild the shared index buffer and submeshes, and reapply the
 * shared bounds. Per-stream flags re-upload only those streams. Stream copies happen under
 * vBufLock, so code that writes the buffers while holding the same lock never overlaps an upload.
 * Awake must run first, as it creates the mesh and the stream layout.
 */
using Unity.Profiling;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Profiling;
using static System.Net.Mime.MediaTypeNames;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class CustomVertexBufferMesh : MonoBehaviour
{
    private Mesh mesh;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    /// <summary>
    /// Stream 0 (positions); its Count is taken as the vertex count on a full rebuild, so this
    /// buffer has to exist before a rebuild is requested.
    /// </summary>
    private DirectAccessList<CustomVertexData1> vertexBuffer1 = null;
    private DirectAccessList<CustomVertexData2> vertexBuffer2 = null;
    private DirectAccessList<CustomVertexData3> vertexBuffer3 = null;
    private DirectAccessList<CustomVertexData4> vertexBuffer4 = null;
    /// <summary>
    /// Index lists in submesh order; on a full rebuild they are packed back to back into a single
    /// index buffer.
    /// </summary>
    private List<List<int>> triangleBuffer = null;
    /// <summary>
    /// Full-rebuild request; when set it overrides the per-stream flags below for that frame.
    /// </summary>
    private bool updateMesh = false;
    private bool updateVerts1 = false;
    private bool updateVerts2 = false;
    private bool updateVerts3 = false;
    private bool updateVerts4 = false;
    /// <summary>
    /// Held while vertex arrays are copied to the mesh; it is protected so subclasses can take the
    /// same lock while writing the buffers.
    /// </summary>
    protected object vBufLock = new object();
    /// <summary>
    /// Built in Awake; it assigns each attribute to one of the four streams.
    /// </summary>
    private VertexAttributeDescriptor[] customVertexStream = null;
    /// <summary>
    /// Read only on a full rebuild, so a change takes effect at the next one.
    /// </summary>
    private IndexFormat indexFormat = IndexFormat.UInt32;

    /// <summary>
    /// One position per vertex, 12 bytes, matching stream 0 of the layout.
    /// </summary>
    public struct CustomVertexData1
    {
        public Vector3 position;
    }

    /// <summary>
    /// Stream 1 element, 32 bytes; the array is copied byte for byte, so the field order must
    /// follow the layout's stream 1 attributes: normal, texcoord0, texcoord3.
    /// </summary>
    public struct CustomVertexData2
    {
        public Vector3 normal;
        public Vector2 texcoord0;
        public Vector3 texcoord3;
    }

    /// <summary>
    /// Stream 2 element, 32 bytes, with fields in the order texcoord1, texcoord2, texcoord5, as
    /// declared for stream 2.
    /// </summary>
    public struct CustomVertexData3
    {
        public Vector3 texcoord1;
        public Vector4 texcoord2;
        public float texcoord5;         // mat4 id
    }

    /// <summary>
    /// Stream 3 element holding a single three-float texcoord4.
    /// </summary>
    public struct CustomVertexData4
    {
        public Vector3 texcoord4;
    }

    public Mesh GetMesh()
    {
        return mesh;
    }

    /// <summary>
    /// Creates the list on the first call only; later calls ignore their capacity and return the
    /// existing list with its contents.
    /// </summary>
    public DirectAccessList<CustomVertexData1> GetVertexBuffer1(int capacity)
    {
        if (vertexBuffer1 == null)
        {
            vertexBuffer1 = new DirectAccessList<CustomVertexData1>(capacity);
        }
        return vertexBuffer1;
    }

    public DirectAccessList<CustomVertexData2> GetVertexBuffer2(int capacity)
    {
        if (vertexBuffer2 == null)
        {
            vertexBuffer2 = new DirectAccessList<CustomVertexData2>(capacity);
        }
        return vertexBuffer2;
    }

    public DirectAccessList<CustomVertexData3> GetVertexBuffer3(int capacity)
    {
        if (vertexBuffer3 == null)
        {
            vertexBuffer3 = new DirectAccessList<CustomVertexData3>(capacity);
        }
        return vertexBuffer3;
    }

    public DirectAccessList<CustomVertexData4> GetVertexBuffer4(int capacity)
    {
        if (vertexBuffer4 == null)
        {
            vertexBuffer4 = new DirectAccessList<CustomVertexData4>(capacity);
        }
        return vertexBuffer4;
    }

    /// <summary>
    /// Grows the outer list until the index exists. Asking for index 2 on an empty buffer creates
    /// lists 0, 1 and 2, each with the given capacity, and every list becomes one submesh.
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

    /// <summary>
    /// Creates a mesh owned by this component, which OnDestroy destroys.
    /// </summary>
    private void Awake()
    {
        meshFilter = GetComponent<MeshFilter>();
        meshRenderer = GetComponent<MeshRenderer>();
        mesh = new Mesh();
        meshFilter.sharedMesh = mesh;
        meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
        meshRenderer.allowOcclusionWhenDynamic = false;

        // Four streams: 0 holds the position; 1 holds normal, texcoord0 and texcoord3; 2 holds
        // texcoord1, texcoord2 and the texcoord5 float; 3 holds texcoord4. These numbers are the
        // stream argument passed in UpdateVerts.
        customVertexStream = new VertexAttributeDescriptor[8]
        {
            new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0),   // vertex
            new VertexAttributeDescriptor(VertexAttribute.Normal,   VertexAttributeFormat.Float32, 3, 1),   // normToVert
            new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 2, 1), // texCoord_0
            new VertexAttributeDescriptor(VertexAttribute.TexCoord1,  VertexAttributeFormat.Float32, 3, 2), // texCoord_1
            new VertexAttributeDescriptor(VertexAttribute.TexCoord2,  VertexAttributeFormat.Float32, 4, 2), // texCoord_2
            new VertexAttributeDescriptor(VertexAttribute.TexCoord3, VertexAttributeFormat.Float32, 3, 1), // texCoord_3
            new VertexAttributeDescriptor(VertexAttribute.TexCoord4, VertexAttributeFormat.Float32, 3, 3), // texCoord_4
            new VertexAttributeDescriptor(VertexAttribute.TexCoord5, VertexAttributeFormat.Float32, 1, 2)  // mat4 id
        };
    }

    private void OnDestroy()
    {
        // The mesh was created with new Mesh in Awake rather than loaded as an asset, so it is
        // released here.
        UnityEngine.Object.Destroy(mesh);
    }

    public virtual void LateUpdate()
    {
        if (updateMesh)
        {
            // A full rebuild uploads every stream itself, so the per-stream flags are cleared
            // first to avoid copying them again next frame.
            updateMesh = false;
            updateVerts1 = false;
            updateVerts2 = false;
            updateVerts3 = false;
            updateVerts4 = false;
            UpdateMesh();
        }
        else UpdateVerts(false);
    }

    private void UpdateMesh()
    {
        mesh.Clear();
        // Allocates the vertex buffers before any SetVertexBufferData call. Each stream is later
        // uploaded with its own Count, which must fit the vertex count set here from stream 0.
        mesh.SetVertexBufferParams(vertexBuffer1.Count, customVertexStream);

        UpdateVerts(true);
        if (triangleBuffer != null)
        {
            // All submeshes share one index buffer. Lists of 300 and 600 indices give a total of
            // 900, with the first written at offset 0 and the second at offset 300.
            int total = triangleBuffer.Sum(b => b.Count);
            mesh.SetIndexBufferParams(total, indexFormat);
            mesh.subMeshCount = triangleBuffer.Count;
            int start = 0;
            for (int tris = 0; tris < triangleBuffer.Count; tris++)
            {
                int size = triangleBuffer[tris].Count;
                mesh.SetIndexBufferData(triangleBuffer[tris], 0, start, size, MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds);
                // Each submesh covers the range just written; index validation is skipped, so
                // indices beyond the vertex count are not caught here.
                mesh.SetSubMesh(tris, new SubMeshDescriptor(start, size), MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds);
                start += size;
            }
        }
        // Every upload passes DontRecalculateBounds, so bounds are set explicitly on each rebuild;
        // single-stream uploads keep them.
        mesh.bounds = Parameters.values.voCollectionBounds;
    }

    private void UpdateVerts(bool all)
    {
        lock (vBufLock)
        {
            // The non-short-circuit | combines each flag with all. Each flag is cleared under the
            // lock before its copy, and only the first Count elements of the underlying array go
            // to the stream named by the last int argument.
            if (vertexBuffer1 != null && (updateVerts1|all)) { updateVerts1 = false;
                mesh.SetVertexBufferData(vertexBuffer1.GetUnderlyingArray(), 0, 0, vertexBuffer1.Count, 0, MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds); }
            if (vertexBuffer2 != null && (updateVerts2|all)) { updateVerts2 = false;
                mesh.SetVertexBufferData(vertexBuffer2.GetUnderlyingArray(), 0, 0, vertexBuffer2.Count, 1, MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds); }
            if (vertexBuffer3 != null && (updateVerts3|all)) { updateVerts3 = false;
                mesh.SetVertexBufferData(vertexBuffer3.GetUnderlyingArray(), 0, 0, vertexBuffer3.Count, 2, MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds); }
            if (vertexBuffer4 != null && (updateVerts4|all)) { updateVerts4 = false;
                mesh.SetVertexBufferData(vertexBuffer4.GetUnderlyingArray(), 0, 0, vertexBuffer4.Count, 3, MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds); }
        }
    }

    public virtual void Clear()
    {
        // Empties the mesh and drops a pending full rebuild; the CPU buffers and the per-stream
        // flags stay as they are.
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
        // Only stored here; it is applied when UpdateMesh sets the index buffer parameters.
        indexFormat = IndexFormat.UInt32;
    }

    // leaves the List objects intact
    public void ClearBuffers()
    {
        if (vertexBuffer1 != null) vertexBuffer1.Clear(true);
        if (vertexBuffer2 != null) vertexBuffer2.Clear(true);
        if (vertexBuffer3 != null) vertexBuffer3.Clear(true);
        if (vertexBuffer4 != null) vertexBuffer4.Clear(true);

        if (triangleBuffer != null)
        {
            foreach (List<int> list in triangleBuffer)
            {
                if (list != null) list.Clear();
            }
        }
        // Also clears the mesh and any pending rebuild, so after a refill SetUpdateMeshAtFrameEnd
        // has to be called again.
        Clear();
    }

    // removes the list objects
    public void WipeBuffers()
    {
        // Later Get calls allocate fresh buffers with their own capacity; buffers handed out
        // earlier are no longer read by this component.
        vertexBuffer1 = null;
        vertexBuffer2 = null;
        vertexBuffer3 = null;
        vertexBuffer4 = null;
        triangleBuffer = null;
        Clear();
    }

    public void SetUpdateMeshAtFrameEnd()
    {
        // Checked in the next LateUpdate, where it takes priority over the per-stream flags.
        updateMesh = true;
    }

    /// <summary>
    /// Ignored when a full rebuild is pending that frame, because the rebuild uploads every stream.
    /// </summary>
    public void SetUpdateVerts1AtFrameEnd() { updateVerts1 = true; }
    public void SetUpdateVerts2AtFrameEnd() { updateVerts2 = true; }
    public void SetUpdateVerts3AtFrameEnd() { updateVerts3 = true; }
    public void SetUpdateVerts4AtFrameEnd() { updateVerts4 = true; }

    public int GetVertexBufferCount() => vertexBuffer1 == null ? 0 : vertexBuffer1.Count;
    /// <summary>
    /// Reports the length of the array behind stream 0 rather than its filled Count.
    /// </summary>
    public int GetVertexBufferUnderlyingArrayLength() => vertexBuffer1 == null ? 0 : vertexBuffer1.GetUnderlyingArray().Length;
}
