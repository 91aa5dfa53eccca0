// Stand-in for the engine's mesh-buffer and shadow types (UnityEngine.Rendering): plain values that
// Mesh stores and never draws.
using System;

namespace UnityEngine.Rendering {
	/// <summary>
	/// Only some of the engine's attributes are here: Tangent, Color, TexCoord6, TexCoord7,
	/// BlendWeight and BlendIndices are missing, while the values that are given match the
	/// engine's.
	/// </summary>
	public enum VertexAttribute {
		Position = 0,
		Normal = 1,
		TexCoord0 = 4,
		TexCoord1 = 5,
		TexCoord2 = 6,
		TexCoord3 = 7,
		TexCoord4 = 8,
		TexCoord5 = 9
	}

	public enum VertexAttributeFormat {
		Float32 = 0
	}

	public enum IndexFormat {
		UInt16 = 0,
		UInt32 = 1
	}

	public enum ShadowCastingMode {
		Off = 0,
		On = 1
	}

	[Flags]
	public enum MeshUpdateFlags {
		DontValidateIndices = 1,
		DontResetBoneBounds = 2,
		DontNotifyMeshUsers = 4,
		DontRecalculateBounds = 8
	}

	public struct VertexAttributeDescriptor {
		internal VertexAttribute attribute;
		internal VertexAttributeFormat format;
		internal int dimension;
		internal int stream;

		public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position, VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0) {
			this.attribute = attribute;
			this.format = format;
			this.dimension = dimension;
			this.stream = stream;
		}
	}

	public struct SubMeshDescriptor {
		internal int indexStart;
		internal int indexCount;

		public SubMeshDescriptor(int indexStart, int indexCount) {
			this.indexStart = indexStart;
			this.indexCount = indexCount;
		}
	}
}
