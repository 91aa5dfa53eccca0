using System.Collections.Generic;
using UnityEngine;

namespace ZalsaRix.Fbx {
	/// <summary>
	/// A skin: the clusters that move one geometry's vertices with their joints (linear blend
	/// skinning from the bind pose).
	/// </summary>
	public class Deformer {
		private List<SubDeformer> subDeformers = new List<SubDeformer>();

		internal void AddSubDeformer(SubDeformer subDeformer) {
			this.subDeformers.Add(subDeformer);
		}

		internal void UpdateVertexIndexes(AutoDictionary<int, List<int>> oldToNewIndexes) {
			foreach (SubDeformer subDeformer in this.subDeformers) {
				subDeformer.UpdateVertexIndexes(oldToNewIndexes);
			}
		}

		internal void CacheBindPositionAndRotations() {
			foreach (JointData joint in GetJoints()) {
				joint.CacheBindPositionAndRotation();
			}
		}

		/// <summary>
		/// Animation name to length in frames, the longest over the skin's joints and their
		/// parents, since a parent's curves move its children too.
		/// </summary>
		internal Dictionary<string, int> GetAnimations(string id) {
			var lengthByAnimation = new Dictionary<string, int>();
			var seen = new HashSet<JointData>();
			foreach (JointData joint in GetJoints()) {
				for (JointData j = joint; j != null && seen.Add(j); j = j.parent) {
					j.GetAnimations(lengthByAnimation, id);
				}
			}
			return lengthByAnimation;
		}

		/// <summary>
		/// verts are in the geometry's own space, which rotation and translation place in the
		/// model; the result is in the same space. A vertex no cluster weighs stays where it is.
		/// </summary>
		internal Vector3[] TransformVerticesBasedOnAnimation(Vector3[] verts, string animationName, int frame, Quaternion rotation, Quaternion inverseGlobalRotation, Vector3 translation) {
			var skinned = new Vector3[verts.Length];
			var totalWeight = new float[verts.Length];
			foreach (SubDeformer subDeformer in this.subDeformers) {
				if (subDeformer.joint == null || subDeformer.indexes == null) {
					continue;
				}
				JointData joint = subDeformer.joint;
				Quaternion delta = joint.GetRotation(animationName, frame) * Quaternion.Inverse(joint.bindRotation);
				Vector3 position = joint.GetPosition(animationName, frame);
				for (int i = 0; i < subDeformer.indexes.Length; i++) {
					int v = subDeformer.indexes[i];
					float w = subDeformer.weights[i];
					Vector3 bindVertex = rotation * verts[v] + translation;
					skinned[v] += (position + delta * (bindVertex - joint.bindPosition)) * w;
					totalWeight[v] += w;
				}
			}
			for (int v = 0; v < verts.Length; v++) {
				if (totalWeight[v] > 0f) {
					skinned[v] = inverseGlobalRotation * (skinned[v] / totalWeight[v] - translation);
				}
				else {
					skinned[v] = verts[v];
				}
			}
			return skinned;
		}

		/// <summary>
		/// One pair per skinned joint: its position and its parent's (its own for a root).
		/// </summary>
		internal IEnumerable<Vector3[]> GetJointPositionsForAnimationAndTime(string animationName, int frame) {
			foreach (JointData joint in GetJoints()) {
				Vector3 position = joint.GetPosition(animationName, frame);
				Vector3 parentPosition = joint.parent != null ? joint.parent.GetPosition(animationName, frame) : position;
				yield return new Vector3[] { position, parentPosition };
			}
		}

		private IEnumerable<JointData> GetJoints() {
			foreach (SubDeformer subDeformer in this.subDeformers) {
				if (subDeformer.joint != null) {
					yield return subDeformer.joint;
				}
			}
		}
	}
}
