/*
 * Models one skeleton joint read from FBX text and computes its bind and animated poses. The
 * constructor stores a world-space pose, AssignJoint then links a child to its parent and rewrites
 * the child's local offset and rotation relative to the parent. CacheBindPositionAndRotation,
 * GetPosition and GetRotation all walk up the parent chain and compose transforms from the root
 * down. The two getters memoize each result per animation name and frame, and nothing here clears
 * those caches. AssignJoint must therefore be called before any pose query, because the queries
 * read parent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalsaRix.Fbx {
	public class JointData {
		public JointData parent;
		public long jointId;
		public string name;
		public UnityEngine.Vector3 localOffset;
		internal UnityEngine.Quaternion globalRotation = Quaternion.Euler(0, 0, 0);
		internal UnityEngine.Vector3 globalPosition;
		public UnityEngine.Quaternion localRotation = Quaternion.Euler(0, 0, 0);
		public AutoDictionary<string, Dictionary<AnimationCurveNode.Type, AnimationCurveNode>> animationCurveNodeByNameThenType = new AutoDictionary<string, Dictionary<AnimationCurveNode.Type, AnimationCurveNode>>();
		internal UnityEngine.Vector3 bindPosition;
		internal UnityEngine.Quaternion bindRotation = Quaternion.Euler(0, 0, 0);
		/// <summary>
		/// Lets a child's bind computation skip recomputing a parent that is already done.
		/// </summary>
		internal bool bindSet;

		public JointData(string name, UnityEngine.Vector3 translation, UnityEngine.Vector3 rotation, long id, bool flipZ) {
			this.name = name;
			this.jointId = id;
			// Scaled and mirrored as in ModelData. A SubDeformer later replaces this pose with its bind pose.
			if (flipZ) {
				translation.z = -translation.z;
				// Mirroring along z flips the sense of rotations about x and y, while rotation
				// about z is unchanged.
				rotation.x = -rotation.x;
				rotation.y = -rotation.y;
			}
			// Local and global start out equal; AssignJoint later replaces the local values with
			// parent-relative ones.
			this.localOffset = this.globalPosition = translation * FBXModel.ScaleFactor;
			this.localRotation = this.globalRotation = Utility.QuaternionAnyOrder(rotation, Utility.RotSeq.zyx);
		}

		internal void AddAnimationCurveNode(AnimationCurveNode animationCurveNode, AnimationCurveNode.Type type, bool flipZ) {
			// A second curve node with the same animation name and type replaces the earlier one.
			this.animationCurveNodeByNameThenType[animationCurveNode.GetAnimationName()][type] = animationCurveNode;

			animationCurveNode.SetType(type, flipZ);
		}

		public void CacheBindPositionAndRotation() {
			if (this.parent != null) {
				if (!this.parent.bindSet) {
					this.parent.CacheBindPositionAndRotation();
				}
				// Example: parent bindPosition (0,1,0), bindRotation 90° about Y, localOffset
				// (1,0,0); the offset rotates to (0,0,-1), giving a bind position of (0,1,-1).
				this.bindPosition = this.parent.bindPosition + this.parent.bindRotation * this.localOffset;
				this.bindRotation = this.parent.bindRotation * this.localRotation;
			}
			else {
				this.bindPosition = this.localOffset;
				this.bindRotation = this.localRotation;
			}
			this.bindSet = true;
		}

		/// <summary>
		/// Returns 0 when the name is null, the animation is unknown, or it has neither a
		/// translation nor a rotation curve.
		/// </summary>
		public int GetAnimationLengthInFrames(string animationName) {
			int length = 0;
			if (animationName != null && this.animationCurveNodeByNameThenType.ContainsKey(animationName)) {
				// The longer of the translation and rotation curves decides the length.
				if (this.animationCurveNodeByNameThenType[animationName].ContainsKey(AnimationCurveNode.Type.LocalTranslation)) {
					length = Mathf.Max(length, this.animationCurveNodeByNameThenType[animationName][AnimationCurveNode.Type.LocalTranslation].GetMaximumLengthInFrames());
				}
				if (this.animationCurveNodeByNameThenType[animationName].ContainsKey(AnimationCurveNode.Type.LocalRotation)) {
					length = Mathf.Max(length, this.animationCurveNodeByNameThenType[animationName][AnimationCurveNode.Type.LocalRotation].GetMaximumLengthInFrames());
				}
			}
			return length;
		}

		/// <summary>
		/// Merges this joint's lengths into a dictionary shared across joints, so each animation
		/// ends up with the longest length seen on any joint.
		/// </summary>
		internal void GetAnimations(Dictionary<string, int> lengthByAnimation, string id) {
			FBXImporter.Log("Joint {0} {1}".Insert(this.name, this.jointId), id);
			foreach (string key in this.animationCurveNodeByNameThenType.Keys) {
				int test = 0;
				int newLength = this.GetAnimationLengthInFrames(key);
				if (!lengthByAnimation.TryGetValue(key, out test)) {
					lengthByAnimation[key] = newLength;
					FBXImporter.Log("Animation {0} first length = {1}".Insert(key, newLength), id);
				}
				else if (newLength > test) {
					lengthByAnimation[key] = newLength;
					FBXImporter.Log("Animation {0} new longest length = {1}".Insert(key, newLength), id);
				}
			}
		}

		AutoDictionary<string, Dictionary<int, Vector3>> positionCache 	= new AutoDictionary<string, Dictionary<int, Vector3>>();
		AutoDictionary<string, Dictionary<int, Quaternion>> rotationCache = new AutoDictionary<string, Dictionary<int, Quaternion>>();
		
		/// <summary>
		/// The name "bind" and animations without a translation curve both fall back to the static
		/// local offset.
		/// </summary>
		internal Vector3 GetPosition(string animationName, int frame) {
			Vector3 tmp1;
			if (positionCache[animationName].TryGetValue(frame, out tmp1)) {
				return tmp1;
			}
			Vector3 localOffset1;
			if (animationName != "bind" && this.animationCurveNodeByNameThenType.ContainsKey(animationName) && this.animationCurveNodeByNameThenType[animationName].ContainsKey(AnimationCurveNode.Type.LocalTranslation)) {
				// Curve values are scaled by the same factor that the constructor applies.
				localOffset1 = this.animationCurveNodeByNameThenType[animationName][AnimationCurveNode.Type.LocalTranslation].GetTransformation(frame) * FBXModel.ScaleFactor;
			}
			else {
				localOffset1 = this.localOffset;
			}

			if (this.parent != null) {
				tmp1 = this.parent.GetPosition(animationName, frame);
				// The parent's rotation at the same frame turns the local offset into world space
				// before the parent's position is added.
				tmp1 += this.parent.GetRotation(animationName, frame) * localOffset1;
			}
			else {
				tmp1 = localOffset1;
			}
			positionCache[animationName][frame] = tmp1;
			return tmp1;
		}

		internal Quaternion GetRotation(string animationName, int frame) {
			Quaternion rotation;
			if (rotationCache[animationName].TryGetValue(frame, out rotation)) {
				return rotation;
			}
			if (animationName != "bind" && this.animationCurveNodeByNameThenType.ContainsKey(animationName) && this.animationCurveNodeByNameThenType[animationName].ContainsKey(AnimationCurveNode.Type.LocalRotation)) {
				// Curve angles use the same zyx order as the constructor, so animated and static
				// rotations match.
				rotation = Utility.QuaternionAnyOrder(this.animationCurveNodeByNameThenType[animationName][AnimationCurveNode.Type.LocalRotation].GetTransformation(frame), Utility.RotSeq.zyx);
			}
			else {
				rotation = this.localRotation;
			}
			if (this.parent != null) {
				// The parent rotation is multiplied on the left, so the joint's own rotation is
				// applied within the parent's frame.
				rotation = this.parent.GetRotation(animationName, frame) * rotation;
			}
			rotationCache[animationName][frame] = rotation;
			return rotation;
		}

		internal void AssignJoint(JointData child) {
			child.parent = this;
			// Global poses here are still the ones set by the constructor; they are never updated
			// afterwards.
			child.localRotation = Quaternion.Inverse(this.globalRotation) * child.globalRotation; // I don't know why
			// Example: parent at (0,2,0) with identity rotation, child at (0,3,0); the child's
			// localOffset becomes (0,1,0).
			child.localOffset = Quaternion.Inverse(this.globalRotation) * (child.globalPosition - this.globalPosition);
		}

		/// <summary>
		/// Groups capture the model id, the name, then the optional translation and rotation value
		/// text.
		/// </summary>
		public const string REGEX = "[^g]Model: (\\d*), \"Model::(.*)\", \"(?:LimbNode|Null)\"(?:[^}]*?\"Lcl Translation\", \"Lcl Translation\", \"\", \"A\\+?\",(.*))?(?:[^}]*\"Lcl Rotation\", \"Lcl Rotation\", \"\", \"A\\+?\",(.*))?";
		/// <summary>
		/// Both connection patterns capture the two ids that follow "OO" on the connection line.
		/// </summary>
		public const string JOINT_TO_SUBDEFORMER = ";Model::.*SubDeformer::.*\\n.*C: \"OO\",(\\d*),(\\d*)";
		public const string JOINT_TO_JOINT = ";Model::.*Model::.*\\n.*C: \"OO\",(\\d*),(\\d*)";
	}
}
