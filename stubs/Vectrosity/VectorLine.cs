// Stands in for the Vectrosity vector-line library: VectorLine holds its points and settings;
// drawing is left out.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity {
	public class VectorLine {
		public List<Vector3> points3;
		public List<Vector2> points2;
		public float textureScale;
		public float textureOffset;
		public string endCap;
		public int layer;

		public VectorLine(string name, List<Vector3> points, float width) {
			points3 = points;
		}

		public VectorLine(string name, List<Vector2> points, float width) {
			points2 = points;
		}

		public void Draw() {
		}

		public void Draw3DAuto() {
		}

		public static void Destroy(ref VectorLine line) {
			line = null;
		}
	}
}
