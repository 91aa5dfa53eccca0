using System.Collections.Generic;
using UnityEngine;

namespace ZalsaRix.Fbx {
	/// <summary>
	/// One skin cluster: the vertices one joint moves and their weights, and that joint's bind
	/// pose. Matrices are the file's 16 numbers with the translation in elements 12 to 14.
	/// </summary>
	public class SubDeformer {
		public int[] indexes;
		public float[] weights;
		public JointData joint;
		private float[] transformLink;

		public SubDeformer(int[] indexes, float[] weights, float[] transform, float[] transformLink) {
			this.indexes = indexes;
			this.weights = weights;
			this.transformLink = transformLink;
		}

		/// <summary>
		/// Gives the joint its global bind pose from TransformLink. A joint without a parent keeps it
		/// as its local pose too; a later JointData.AssignJoint makes a child's pose relative.
		/// </summary>
		internal void AssignJoint(JointData joint, bool flipZ) {
			this.joint = joint;
			float[] m = this.transformLink;
			float z = flipZ ? -1f : 1f;
			Vector3 forward = new Vector3(m[8] * z, m[9] * z, m[10]);
			Vector3 up = new Vector3(m[4], m[5], m[6] * z);
			joint.globalPosition = new Vector3(m[12], m[13], m[14] * z) * FBXModel.ScaleFactor;
			joint.globalRotation = Quaternion.LookRotation(forward, up);
			joint.localOffset = joint.globalPosition;
			joint.localRotation = joint.globalRotation;
		}

		/// <summary>
		/// Geometry splits vertices, so each file vertex index is replaced by every vertex made from
		/// it, each with the same weight.
		/// </summary>
		internal void UpdateVertexIndexes(Dictionary<int, List<int>> oldToNewIndexes) {
			if (this.indexes == null) {
				return;
			}
			var newIndexes = new List<int>();
			var newWeights = new List<float>();
			for (int i = 0; i < this.indexes.Length; i++) {
				List<int> newIndexList;
				if (oldToNewIndexes.TryGetValue(this.indexes[i], out newIndexList)) {
					foreach (int newIndex in newIndexList) {
						newIndexes.Add(newIndex);
						newWeights.Add(this.weights[i]);
					}
				}
			}
			this.indexes = newIndexes.ToArray();
			this.weights = newWeights.ToArray();
		}
	}
}
