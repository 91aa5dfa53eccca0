using System.Collections.Generic;
using UnityEngine;

namespace ZalsaRix.Fbx {
	/// <summary>
	/// One "Mesh" model node: its name, placement and materials, and the geometry connected to it.
	/// The order in which materials are connected is the geometry's own material numbering.
	/// </summary>
	public class ModelData {
		public string name;
		public Vector3 translation;
		public Quaternion rotation;
		private Geometry geometry;
		private List<MaterialData> materials = new List<MaterialData>();

		/// <summary>
		/// Translation is scaled like the vertices. Rotation is Euler XYZ in degrees (x applied
		/// first); mirroring z negates the translation's z and the rotation's x and y.
		/// </summary>
		public ModelData(string name, Vector3 translation, Vector3 rotationEuler, bool flipZ) {
			this.name = name;
			if (flipZ) {
				translation.z = -translation.z;
				rotationEuler.x = -rotationEuler.x;
				rotationEuler.y = -rotationEuler.y;
			}
			this.translation = translation * FBXModel.ScaleFactor;
			this.rotation = Utility.QuaternionAnyOrder(rotationEuler, Utility.RotSeq.zyx);
		}

		internal void AssignGeometry(Geometry g) {
			this.geometry = g;
			g.AssignModelData(this);
		}

		internal void AddMaterial(MaterialData md, int indexInMaterialList) {
			this.materials.Add(md);
			if (this.geometry != null) {
				this.geometry.AddMaterial(indexInMaterialList);
			}
		}

		internal void CacheAnimations(Dictionary<string, int> orderByName, Dictionary<string, int> lengths, string id) {
			if (this.geometry != null) {
				this.geometry.CacheAnimations(orderByName, lengths, id);
			}
		}

		internal void UpdateTextureCoordsAndUvs(MaterialData md, TextureData td) {
			int localMaterialIndex = this.materials.IndexOf(md);
			if (this.geometry != null && localMaterialIndex != -1) {
				this.geometry.UpdateUVs(localMaterialIndex, td);
			}
		}
	}
}
