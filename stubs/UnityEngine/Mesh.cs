// Stand-in for the engine's Mesh (UnityEngine): keeps the positions, vertex streams and indices the
// game uploads (through the list calls or the buffer calls) and draws nothing. Normals, colours and
// UVs are accepted but not kept, since nothing reads them back.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine {
	public class Mesh : Object {
		Vector3[] positions = new Vector3[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };
		int bufferVertexCount;
		readonly Array[] streams = new Array[4];
		int[] indexBuffer = new int[0];

		public Mesh() {
		}

		public IndexFormat indexFormat { get; set; }
		public Bounds bounds { get; set; }

		/// <summary>
		/// Only SetVertices fills what this returns; positions written through SetVertexBufferData
		/// stay in streams, whereas the engine reads vertices back from its vertex buffer.
		/// </summary>
		public Vector3[] vertices { get { return (Vector3[])positions.Clone(); } }

		public int subMeshCount {
			get { return subMeshes.Count; }
			set {
				while (subMeshes.Count < value) {
					subMeshes.Add(new int[0]);
				}
				if (subMeshes.Count > value) {
					subMeshes.RemoveRange(value, subMeshes.Count - value);
				}
			}
		}

		public void Clear() {
			positions = new Vector3[0];
			for (int i = 0; i < subMeshes.Count; i++) {
				subMeshes[i] = new int[0];
			}
			bufferVertexCount = 0;
			Array.Clear(streams, 0, streams.Length);
			indexBuffer = new int[0];
		}

		public void SetVertices(List<Vector3> inVertices) {
			positions = inVertices.ToArray();
		}

		public void SetVertices(Vector3[] inVertices, int start, int length) {
			positions = new Vector3[length];
			Array.Copy(inVertices, start, positions, 0, length);
		}

		public void SetNormals(List<Vector3> inNormals) {
		}

		public void SetColors(List<Color> inColors) {
		}

		public void SetUVs(int channel, List<Vector2> uvs) {
		}

		/// <summary>
		/// calculateBounds is ignored and indices are not checked against the vertex count, whereas
		/// the engine recomputes bounds when it is true and refuses indices past the last vertex.
		/// </summary>
		public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) {
			if (submesh < 0 || submesh >= subMeshes.Count) {
				throw new IndexOutOfRangeException("Specified submesh (" + submesh + ") is out of range. Must be greater or equal to 0 and less than subMeshCount (" + subMeshes.Count + ").");
			}
			subMeshes[submesh] = triangles.ToArray();
		}

		public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes) {
			bufferVertexCount = vertexCount;
			Array.Clear(streams, 0, streams.Length);
		}

		public void SetVertexBufferData<T>(T[] data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = 0) where T : struct {
			T[] target = streams[stream] as T[];
			if (target == null) {
				target = new T[bufferVertexCount];
				streams[stream] = target;
			}
			Array.Copy(data, dataStart, target, meshBufferStart, count);
		}

		public void SetIndexBufferParams(int indexCount, IndexFormat format) {
			indexBuffer = new int[indexCount];
			indexFormat = format;
		}

		public void SetIndexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, MeshUpdateFlags flags = 0) where T : struct {
			for (int i = 0; i < count; i++) {
				indexBuffer[meshBufferStart + i] = Convert.ToInt32(data[dataStart + i]);
			}
		}

		public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = 0) {
			int[] sub = new int[desc.indexCount];
			Array.Copy(indexBuffer, desc.indexStart, sub, 0, desc.indexCount);
			subMeshes[index] = sub;
		}
	}
}
