using System;
using UnityEngine;

namespace ZalsaRix.Fbx {
	/// <summary>
	/// The x, y and z curves of one animated joint property in one animation. An axis without a
	/// curve stays 0.
	/// </summary>
	public class AnimationCurveNode {
		public enum Type {
			LocalTranslation,
			LocalRotation,
			Ignore
		}

		private AnimationCurve[] curveByAxis = new AnimationCurve[3];
		private AnimationLayer animationLayer;
		private Type type = Type.Ignore;
		private bool flipZ;

		/// <summary>
		/// Scaling and every other property are not animated here.
		/// </summary>
		public static Type ConvertToType(string propertyName) {
			if (propertyName == "Lcl Translation") {
				return Type.LocalTranslation;
			}
			if (propertyName == "Lcl Rotation") {
				return Type.LocalRotation;
			}
			return Type.Ignore;
		}

		/// <summary>
		/// "d|X", "d|Y" and "d|Z" give 0, 1 and 2; any other channel is an error in the file.
		/// </summary>
		public static int ConvertToAxis(string channel) {
			switch (channel) {
				case "d|X":
					return 0;
				case "d|Y":
					return 1;
				case "d|Z":
					return 2;
			}
			throw new Exception("Error: animation curve connected to unknown channel \"" + channel + "\".");
		}

		internal void AddAnimationCurve(AnimationCurve curve, int axis) {
			this.curveByAxis[axis] = curve;
		}

		internal void AssignAnimationLayer(AnimationLayer animationLayer) {
			this.animationLayer = animationLayer;
		}

		/// <summary>
		/// Null until the layer and its stack are connected.
		/// </summary>
		public string GetAnimationName() {
			if (animationLayer == null || animationLayer.animationStack == null) {
				return null;
			}
			return animationLayer.animationStack.name;
		}

		internal void SetType(Type type, bool flipZ) {
			this.type = type;
			this.flipZ = flipZ;
		}

		public int GetMaximumLengthInFrames() {
			int length = 0;
			foreach (AnimationCurve curve in curveByAxis) {
				if (curve != null) {
					length = Mathf.Max(length, curve.GetLengthInFrames());
				}
			}
			return length;
		}

		/// <summary>
		/// The file's values at this frame: a translation in file units, or Euler angles in degrees.
		/// Mirroring z negates a translation's z and a rotation's x and y.
		/// </summary>
		public Vector3 GetTransformation(int frame) {
			Vector3 v = new Vector3(
				curveByAxis[0] == null ? 0f : curveByAxis[0].GetValue(frame),
				curveByAxis[1] == null ? 0f : curveByAxis[1].GetValue(frame),
				curveByAxis[2] == null ? 0f : curveByAxis[2].GetValue(frame));
			if (flipZ) {
				if (type == Type.LocalTranslation) {
					v.z = -v.z;
				}
				else if (type == Type.LocalRotation) {
					v.x = -v.x;
					v.y = -v.y;
				}
			}
			return v;
		}
	}
}
