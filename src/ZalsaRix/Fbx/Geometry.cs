using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ZalsaRix.Fbx {
	/// <summary>
	/// One mesh rebuilt from the text arrays. Vertices are split so every vertex carries exactly
	/// one UV and one normal. It holds a material array per set id and optional per-frame vertex
	/// caches for animation.
	/// </summary>
	public class Geometry {
		/// <summary>
		/// Finish gives every id listed here an entry in materialSetById, null when the geometry
		/// has no material for it.
		/// </summary>
		private static string[] GeometrySetIds = new string[] { Standard, UI, UIMaskable };

		public static string GetCachePath(string cacheId) {
			return Backbone.GAME_DATA_PATH + "Models/cache/" + cacheId;
		}

		public System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3[]>> GetVertexAnimationsForCache() {
			return this.vertexAnimations;
		}

		public void SetVertexAnimationsForCache(System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3[]>> animations) {
			this.vertexAnimations = animations;
		}

		private Deformer deformer;
		public string name;
		public UnityEngine.Vector3 translation;
		public UnityEngine.Quaternion rotation = Quaternion.identity;
		public long id;
		public string cacheId;
		public string timeStamp;
		public bool castsShadows = true;
		public bool receivesShadows = true;
		public UnityEngine.Vector3[] vertices;
		public UnityEngine.Vector2[] uv;
		public UnityEngine.Vector3[] normals;
		public int[] triangles;
		public int[] materialIndex;
		public System.Collections.Generic.Dictionary<string, UnityEngine.Material[]> materialSetById = new System.Collections.Generic.Dictionary<string, Material[]>();
		public System.Collections.Generic.List<int> geometryMatNumberByModelMatNumber = new List<int>();
		private AutoDictionary<int, List<int>> indexConverter = new AutoDictionary<int, List<int>>();
		private bool containsVerticesOccupyingSamePosition = false;
		public bool atLeastOneMaterialIsTransparent = false;
		public System.Collections.Generic.Dictionary<string, int> animOrderByName;
		
		public Geometry()
		{
		}
		
		public Geometry(	float[]	vertexFloats, 
						float[]	uvFloats, 
						int[]	oldTriangles,
						int[]	uvIndex,
						float[]	normalFloats,
						string	normalMappingMode,
						int[]	matIndex,
						long	id,
						bool	flipZ,
						string	cacheId,
						string	timeStamp,
						bool	needsNormals,
						string	materialMappingInformationType) {
			this.id = id;
			// The geometry id is appended so geometries of one model get distinct cache ids:
			// "tree" with id 42 gives "tree42".
			this.cacheId = cacheId + this.id;
			this.timeStamp = timeStamp;

			// Vertices arrive as a flat x,y,z list, so a length such as 10 cannot be split into
			// points and is rejected.
			if ((vertexFloats.Length / 3) * 3 != vertexFloats.Length) {
				throw new System.Exception("Error: array of vertex coordinates not divisible by 3.");
			}
			Vector3[] oldVertices = new Vector3[vertexFloats.Length / 3];

			for (int i = 0; i < oldVertices.Length; i++) {
				// Positions are scaled by 0.01 after the optional z flip: (100, 0, 50) with flipZ
				// becomes (1, 0, -0.5).
				oldVertices[i] = new Vector3(vertexFloats[i * 3], vertexFloats[i * 3 + 1], vertexFloats[i * 3 + 2] * (flipZ ? -1 : 1)) * FBXModel.ScaleFactor;
			}
			
			if ((uvFloats.Length / 2) * 2 != uvFloats.Length) {
				throw new System.Exception("Error: array of uv coordinates not divisible by 2.");
			}
			Vector2[] oldUVs = new Vector2[uvFloats.Length / 2];

			for (int i = 0; i < oldUVs.Length; i++) {
				oldUVs[i] = new Vector2(uvFloats[i * 2], uvFloats[i * 2 + 1]);
			}
			
			if ((normalFloats.Length / 3) * 3 != normalFloats.Length) {
				throw new System.Exception("Error: array of normal vectors not divisible by 3.");
			}
		
			// ByPolygonVertex supplies one normal per PolygonVertexIndex entry, ByVertice one per
			// vertex; any other mapping mode is rejected.
			if (normalMappingMode == "ByPolygonVertex") {
				if (normalFloats.Length / 3 != oldTriangles.Length) {
					throw new System.Exception("Error: length of Normals array (divided by 3) not equal to length of PolygonVertexIndex array.");
				}
			}
			else if (normalMappingMode == "ByVertice") {
				if (normalFloats.Length != vertexFloats.Length) {
					throw new System.Exception("Error: length of Normals array not equal to length of Vertices array.");
				}
			}
			else {
				throw new System.Exception("Error: MappingInformationType for Normal array not recognised: \"" + normalMappingMode + "\"");
			}
			UnityEngine.Vector3[] oldNormals = new UnityEngine.Vector3[normalFloats.Length / 3];
			for (int i = 0; i < oldNormals.Length; i++) {
				// Normals get the same z flip as positions but no scaling, so they keep their
				// length.
				oldNormals[i] = new UnityEngine.Vector3(normalFloats[i * 3], normalFloats[i * 3 + 1], normalFloats[i * 3 + 2] * (flipZ ? -1 : 1));
			}
			
			for (int i = 0; i < oldTriangles.Length; i++) {
				// Fbx files store vertex indexes of the triangulated vertices in a weird way
				// They are stored 3 at a time, like normal, but if the index is negative,
				// this means that's the end of a polygon.
				// e.g. Array: "3 4 12 -1 12 5 6" would correspond to a quad and a triangle
				// To convert a polygon vertex index to the correct vertex index, you do a
				// bitwise NOT (~) on it
				// e.g. ~-1 = 0
				if (oldTriangles[i] < 0) {
					// This rewrites the caller's array in place; every later step relies on all
					// indices being non-negative.
					oldTriangles[i] = ~oldTriangles[i];
					// A polygon may only end on every third entry. "3 4 -13" passes as a triangle
					// ending at vertex 12, while an end marker in the fourth entry throws.
					if ((i + 1) % 3 != 0) {
						throw new System.Exception("Error: mesh not triangulated. Model: " + cacheId + ", Geometry ID: " + id);
					}
				}
			}
			
			if (matIndex != null) {
				// AllSame gives every triangle the single listed material. A list that is not
				// exactly one entry, or whose entry is -1, leaves materialIndex null.
				if (materialMappingInformationType == "AllSame") {
					this.materialIndex = new int[oldTriangles.Length / 3];
					if (matIndex.Length != 1 || matIndex[0] == -1) {
						this.materialIndex = null;
					}
					else {
						for (int i = 0; i < this.materialIndex.Length; i++) {
							this.materialIndex[i] = matIndex[0];
						}
					}
				}
				else {
					// Otherwise there must be one material index per triangle, and a single -1
					// anywhere discards the whole array. A null materialIndex makes UpdateUVs do
					// nothing and lets Finish choose materials by name.
					if (matIndex.Length * 3 != oldTriangles.Length) {
						throw new System.Exception("Error: length of materials array (multiplied by 3) not equal to length of PolygonVertexIndex array.");
					}
					// Haven't seen this one, so not sure what it looks like. It's just a 1-1 correlation with the triangle indexes, it seems
					this.materialIndex = matIndex;
					for (int i = 0; i < this.materialIndex.Length; i++) {
						if (this.materialIndex[i] == -1) { // Some geometries (invisible bones) can have material index -1 for some reason
							this.materialIndex = null;
							break;
						}
					}
				}
			}

			// Each polygon vertex entry needs its own UV index, so the two arrays must run in
			// parallel.
			if (oldTriangles.Length != uvIndex.Length) {
				throw new System.Exception("Error: length of PolygonVertexIndex array not equal to length of UVIndex array.");
			}

			// Running through all the list, this loop rewinds the Fbx vertex ordering, and creates
			// new vertexes for each of these cases:
			//		Vertex coordinates are used twice but with different UV coordinates
			//		A vertex coordinate is used on an angle, so has two different normals
			// Why do it? Because each vertex has one normal, and only one normal.
			// So as you loop round, construct a new vertex array, triangle array, uv array
			// and normals array. We need to keep track of where each old vertex has gone, so
			// we keep that information in several Dictionaries for later reference.

			List<VertexData> newVertices = new List<VertexData>();
			List<int> newTriangles = new List<int>();
			// Maps each input vertex index to every output vertex split from it. indexConverter
			// records the same mapping and is handed to the deformer in AddDeformer.
			Dictionary<int, List<int>> newVerticesFromOldIndex = new Dictionary<int, List<int>>();

			
			for (int i = 0; i < oldTriangles.Length; i++) {
				// See what's at the old index I'm looking at right now
				int oldIndex = oldTriangles[i];

				// Look up its coordinates
				Vector3 thisVertex = oldVertices[oldIndex];
				
				// Look up the normal for this vertex
				Vector3 thisNormal;
				
				// ByPolygonVertex normals are indexed by position in the polygon list, ByVertice
				// normals by the input vertex index.
				if (normalMappingMode == "ByPolygonVertex") {
					thisNormal = oldNormals[i];
				}
				else {
					thisNormal = oldNormals[oldIndex];
				}
				
				// Look up the coordinates to texture the texture with
				Vector2 thisUV = oldUVs[uvIndex[i]];
				// Check to see if we've come across this old vertex before
				if (!newVerticesFromOldIndex.ContainsKey(oldIndex)) {
					// We haven't, so make a note that we have now!
					
					// Add new data into the vertex, uv, and normal arrays,
					// and track it's index within these arrays
					
					var newVertexData = new VertexData(thisVertex, thisUV, thisNormal);
					
					newVertices.Add(newVertexData);
					
					var addedIndex = newVertices.Count - 1;
					
					// Add the corresponding index to the triangles list
					newTriangles.Add(addedIndex);

					// Create the new dictionary entry for this old index
					List<int> newIndexArray = new List<int>();
					newIndexArray.Add (addedIndex);
					newVerticesFromOldIndex[oldIndex] = newIndexArray;

					indexConverter[oldIndex].Add(addedIndex);
				}
				else { // We have come across this vertex before...
					// Get the existing dictionary entry for this old index
					List<int> newIndexArray = newVerticesFromOldIndex[oldIndex];

					// See if the UV is the same as one we've come across before
					// (and in doing so, find out what its new vertex index was)
					bool hasSameData = false;

					foreach (int index in newIndexArray) {
						// A match reuses the existing output vertex; HasSameData may also blend
						// the stored normal toward this one.
						if (newVertices[index].HasSameData(thisUV, thisNormal, needsNormals)) {
							// Add the corresponding index for the new vertex, normal, and UV to the
							// triangles list
							newTriangles.Add(index);
							hasSameData = true;
							break;
						}
					}
					
					if (!hasSameData) {
						var newVertexData = new VertexData(thisVertex, thisUV, thisNormal);
						
						newVertices.Add (newVertexData);

						// Reached only when an input vertex needs a second output vertex, which is
						// when containsVerticesOccupyingSamePosition gets set.
						int newIndexSize = newVertices.Count - 1;
						
						// ... add an entry for it
						containsVerticesOccupyingSamePosition = true;

						newTriangles.Add(newIndexSize);

						indexConverter[oldIndex].Add(newIndexSize);
					}
				}
			}
			
			// By now, we should have populated newVertices with all the vertices, normals and uvs
			// needed as input for the Mesh. We now have to unpack this into the form that Unity wants.
			// We should also have filled newTriangles with the corresponding new vertex indexes
			
			vertices = new Vector3[newVertices.Count];
			uv = new Vector2[newVertices.Count];
			normals = new Vector3[newVertices.Count];
			for (int i = 0; i < newVertices.Count; i++) {
				var currentVertex = newVertices[i];
				vertices[i] = currentVertex.pos;
				uv[i] = currentVertex.uv;
				normals[i] = currentVertex.normal;
			}
			
			// Mirroring z reverses triangle winding, so the first and third index of each triangle
			// are swapped to restore it: (0, 1, 2) becomes (2, 1, 0).
			if (flipZ) {
				this.triangles = new int[newTriangles.Count];
				for (int i = 0; i < this.triangles.Length; i += 3) {
					this.triangles[i] = newTriangles[i+2];
					this.triangles[i+1] = newTriangles[i+1];
					this.triangles[i+2] = newTriangles[i];
				}
			}
			else {
				this.triangles = newTriangles.ToArray();
			}
			
			// Without normals, the splitting above compared UVs only; a null normals array is what
			// GetNeedsNormals reports.
			if (!needsNormals) {
				this.normals = null;
			}
		}

		internal bool GetNeedsNormals() {
			return !(this.normals == null);
		}
		
		private class VertexData {
			public Vector3 pos;
			public Vector2 uv;
			public Vector3 normal;
			
			public VertexData(Vector3 pos, Vector2 uv, Vector3 normals) {
				this.pos = pos;
				this.uv = uv;
				this.normal = normals;
			}

			/// <summary>
			/// Uses Unity's approximate Vector2 equality. When normals count as roughly equal, the
			/// stored normal is replaced by the halfway rotation between both, so later merges
			/// weigh more. Merging a, b, then c leaves roughly a/4 + b/4 + c/2.
			/// </summary>
			internal bool HasSameData(Vector2 uv, Vector3 normal, bool needsNormals) {
				if (this.uv == uv) {
					if (!needsNormals)
					{
						return true;
					}
					if (this.normal.NormalsRoughlyEqual(normal)) {
						this.normal = Quaternion.Slerp(	Quaternion.LookRotation(this.normal),
														Quaternion.LookRotation(normal), 
														0.5f) 
										* Vector3.forward;
						this.normal.Normalize();
						return true;
					}
					return false;
				}
				else {
					return false;
				}
			}
		}

		/// <summary>
		/// Group 1 is the geometry id and group 2 the comma-separated coordinate list.
		/// </summary>
		public const string VERTICES_REGEX					= "Geometry: (\\d*)[\\s\\S]*?Vertices:.*{[^}]*a:([^}]*)";
		public const string INDICES_REGEX					= "PolygonVertexIndex:.*{[^}]*a:([^}]*)";
		/// <summary>
		/// Group 1 is the normal mapping mode checked in the constructor, group 2 the normal
		/// values.
		/// </summary>
		public const string NORMALS_REGEX					= "LayerElementNormal.*{[\\s\\S]*?MappingInformationType: \"(.*)\"[\\s\\S]*?Normals:.*{[^}]*a:([^}]*)";
		public const string UV_REGEX						= "[^t]UV:.*{[^}]*a:([^}]*)";
		/// <summary>
		/// Groups 2 and 3, the material mapping type and material indices, are optional and stay
		/// empty when no material layer follows.
		/// </summary>
		public const string UV_INDEX_REGEX					= "UVIndex:.*{[^}]*a:([^}]*)}\\s*}\\s*Layer(?:ElementMaterial:[\\s\\S]*?MappingInformationType: \"([^\"]*)\"[\\s\\S]*?Materials.*{[^}]*a:([^}]*)})?";
		public const string GEOMETRY_TO_MODEL				= ";Geometry::.*\n.*C: \"OO\",(\\d*),(\\d*)";

		/// <summary>
		/// Applies rotation then translation to the base vertices and every cached frame, then
		/// resets both, so a second call changes nothing.
		/// </summary>
		public void BakeRotationAndTranslationIntoVerts() {
			if (rotation != Utility.quaternionIdentidy) {
				for (int i = 0; i < vertices.Length; i++) {
					vertices[i] = rotation * vertices[i] + translation;
				}
				if (vertexAnimations != null) {
					foreach (var animation in vertexAnimations) {
						foreach (var frame in animation) {
							for (int i = 0; i < frame.Length; i++) {
								frame[i] = rotation * frame[i] + translation;
							}
						}
					}
				}
				rotation = Utility.quaternionIdentidy;
				translation = Vector3.zero;
			}
			else if (translation != Vector3.zero) {
				for (int i = 0; i < vertices.Length; i++) {
					vertices[i] = vertices[i] + translation;
				}
				if (vertexAnimations != null) {
					foreach (var animation in vertexAnimations) {
						foreach (var frame in animation) {
							for (int i = 0; i < frame.Length; i++) {
								frame[i] = frame[i] + translation;
							}
						}
					}
				}
				translation = Vector3.zero;
			}
		}
		
		internal void AssignModelData(ModelData modelData) {
			this.name = modelData.name;
			this.translation = modelData.translation;
			this.rotation = modelData.rotation;
		}

		/// <summary>
		/// Remaps the UVs of triangles using material m into the atlas rectangle. With rect x 0.25,
		/// y 0, width 0.5, height 0.5, uv (0.5, 0.5) becomes (0.5, 0.25).
		/// </summary>
		public void UpdateUVs(int m, TextureData td) {
			if (this.materialIndex == null) {
				return;
			}
			// Triangles share vertices, so without this set a shared vertex would be remapped once
			// per triangle. The set lives for one call only, so calling twice for the same
			// material remaps twice.
			System.Collections.Generic.HashSet<int> alreadyUpdated = new System.Collections.Generic.HashSet<int>();
			
			for (int triangleIndex = 0; triangleIndex < this.materialIndex.Length; triangleIndex++) {
				if (this.materialIndex[triangleIndex] == m) {
					this.UpdateUVInPlace(this.triangles[triangleIndex * 3], td.rect, alreadyUpdated);
					this.UpdateUVInPlace(this.triangles[triangleIndex * 3 + 1], td.rect, alreadyUpdated);
					this.UpdateUVInPlace(this.triangles[triangleIndex * 3 + 2], td.rect, alreadyUpdated);
				}
			}
		}

		private void UpdateUVInPlace(int i, UnityEngine.Rect rect, System.Collections.Generic.HashSet<int> alreadyUpdated) {
			if (!alreadyUpdated.Contains(i)) {
				this.uv[i] = new UnityEngine.Vector2(this.uv[i].x * rect.width + rect.x, this.uv[i].y * rect.height + rect.y);
				alreadyUpdated.Add(i);
			}
		}

		/// <summary>
		/// The list position is the geometry's material slot, the value the model's material
		/// number.
		/// </summary>
		internal void AddMaterial(int matNumber) {
			this.geometryMatNumberByModelMatNumber.Add(matNumber);
		}

		internal void AssignMaterial(string id, UnityEngine.Material material, int mNumber) {
			int geometryMatNumber = -1;
			
			// There is no break, so if a model number appears twice the last slot wins; an unknown
			// number is ignored below.
			for (int i = 0; i < this.geometryMatNumberByModelMatNumber.Count; i++) {
				if (this.geometryMatNumberByModelMatNumber[i] == mNumber) {
					geometryMatNumber = i;
				}
			}
			
			if (geometryMatNumber == -1) {
				return;
			}

			UnityEngine.Material[] materials;
			if (!this.materialSetById.TryGetValue(id, out materials)) {
				// The array is sized to the slot count at the first assignment for this id.
				this.materialSetById[id] = new UnityEngine.Material[this.geometryMatNumberByModelMatNumber.Count];
			}
			this.materialSetById[id][geometryMatNumber] = material;

			// Transparency is detected by the material name alone.
			if (material.name.Contains("Transparent")) {
				this.atLeastOneMaterialIsTransparent = true;
			}
		}

		/// <summary>
		/// Seconds per cached frame, about 30 per second: 1 s of animation time is frame 30.
		/// </summary>
		public const float FrameLength = 0.0333f;
		
		public const string Standard = "Standard";
		public const string UI = "UI";
		public const string UIMaskable = "UIMaskable";

		/// <summary>
		/// Gives named water and sand surfaces fixed materials when no material indices were read.
		/// It then fills every set id and turns off shadows when a set's only material is
		/// transparent.
		/// </summary>
		internal void Finish() {
			if (materialIndex == null) {
				if (name == FBXModel.WaterSurface) {
					this.materialSetById[Standard] = new UnityEngine.Material[] {
						SingletonPrefab<Backbone>.instance.resourceManager.materialByName["WaterTransparentWobble"]
					};
					this.materialSetById[UI] = new UnityEngine.Material[] {
						SingletonPrefab<Backbone>.instance.resourceManager.materialByName["WaterTransparentWobbleUI"]
					};
					this.materialSetById[UIMaskable] = new UnityEngine.Material[] {
						SingletonPrefab<Backbone>.instance.resourceManager.materialByName["WaterTransparentWobbleMaskable"]
					};
					this.receivesShadows = false;
					this.castsShadows = false;
					this.atLeastOneMaterialIsTransparent = true;
				}
				else if (name == FBXModel.SandSurface) {
					this.materialSetById[Standard] = new UnityEngine.Material[] {
						SingletonPrefab<Backbone>.instance.resourceManager.materialByName["Sand"]
					};
					// UI shares the Standard array instance, so changing an element of one changes
					// both.
					this.materialSetById[UI] = this.materialSetById[Standard];
					this.materialSetById[UIMaskable] = new UnityEngine.Material[] {
						SingletonPrefab<Backbone>.instance.resourceManager.materialByName["SandMaskable"]
					};
					this.receivesShadows = true;
					this.castsShadows = false;
				}
				else if (name == FBXModel.SandEdge) {
					this.materialSetById[Standard] = new UnityEngine.Material[] {
						SingletonPrefab<Backbone>.instance.resourceManager.materialByName["SandEdge"]
					};
					this.materialSetById[UI] = this.materialSetById[Standard];
					this.materialSetById[UIMaskable] = new UnityEngine.Material[] {
						SingletonPrefab<Backbone>.instance.resourceManager.materialByName["SandEdgeMaskable"]
					};
					this.receivesShadows = false;
					this.castsShadows = false;
				}
			}
			foreach (string geometrySetId in GeometrySetIds) {
				if (!this.materialSetById.ContainsKey(geometrySetId)) {
					// This is used for collider meshes and their ilk.
					// Assigning a null reference to denote that this shouldn't have a material
					this.materialSetById[geometrySetId] = null;
				}
				else {
					// Only single-material sets are checked; a transparent material among several
					// leaves shadows as they are.
					if (this.materialSetById[geometrySetId].Length == 1) {
						if (this.materialSetById[geometrySetId][0].name.Contains("Transparent")) {
							this.receivesShadows = false;
							this.castsShadows = false;
						}
					}
				}
			}
		}

		internal void AddDeformer(Deformer deformer) {
			if (this.deformer != null) {
				Debug.LogError("Error: Multiple deformers assigned to the same geometry: " + this.id);
			}
			this.deformer = deformer;
			// The old-to-new index map is handed over once and then released, so it is null for
			// any later call.
			deformer.UpdateVertexIndexes(this.indexConverter);
			this.indexConverter = null;
		}

		/// <summary>
		/// Precomputes every frame's vertices, storing animations in animOrderByName order so the
		/// value looked up by name is the position in vertexAnimations.
		/// </summary>
		internal void CacheAnimations(
				System.Collections.Generic.Dictionary<string, int> animOrderByName,
				System.Collections.Generic.Dictionary<string, int> animationLengths,
				string id
			) {
			if (this.deformer != null) {
				FBXImporter.Log("Caching animation on geometry: {0}".Insert(this.name), id);
				this.animOrderByName = animOrderByName;
				this.deformer.CacheBindPositionAndRotations();

				// There is a bit of redundancy here, as lengthByAnimation will give us the animation names that it requires.
				// Let's calculate the length from there, then populate the array/s in the same order.
				// That way, the indices returned by animOrderByName will point at the relative array index.

				System.Collections.Generic.Dictionary<string, int> framesByName = this.deformer.GetAnimations(id);
				// Mismatches between the two maps are only logged here.
				foreach (string animationName in framesByName.Keys) {
					if (!animOrderByName.ContainsKey(animationName)) {
						UnityEngine.Debug.LogWarning("FBX model {0}, geometry {1} has an animation, {2}, in framesByName but not in animOrderByName.".Insert(this.cacheId, this.name, animationName));
					}
				}
				foreach (string animationName in animOrderByName.Keys) {
					if (!framesByName.ContainsKey(animationName)) {
						UnityEngine.Debug.LogWarning("FBX model {0}, geometry {1} has an animation, {2}, in animOrderByName but not in framesByName.".Insert(this.cacheId, this.name, animationName));
					}
				}

				if (framesByName.Count == 0) {
					UnityEngine.Debug.LogWarning("FBX model {0}, geometry {1} has a deformer but no animations. Setting deformer and animOrderByName to null.".Insert(this.cacheId, this.name));
					this.deformer = null;
					this.animOrderByName = null;
					return;
				}
				
				// Lengths given here replace the deformer's frame counts and can add names it did
				// not report.
				if (animationLengths != null) {
					foreach (string key in animationLengths.Keys) {
						UnityEngine.Debug.Log("Manually trimming animation {0} to length: {1}".Insert(key, animationLengths[key]));
						framesByName[key] = animationLengths[key];
					}
				}

				// Now iterate through, populating the vertsByFrame array (the cache) in the same order as the array keys appear
				List<string> listAnimations = framesByName.Keys.OrderBy(s => animOrderByName[s]).ToList();

				// Built in animOrderByName order. A name missing from that map makes the preceding
				// sort throw. Positions match its values only when they run 0, 1, 2 … over exactly
				// these names.
				vertexAnimations = new List<List<Vector3[]>>();
				for (int i = 0; i < listAnimations.Count; i++) {
					string currentAnimation = listAnimations[i];
					List<Vector3[]> vertsByFrame = new List<Vector3[]>();
					if (framesByName[currentAnimation] > 0) {
						FBXImporter.Log("Caching animation: {0}".Insert(currentAnimation), null);
						for (int j = 0; j < framesByName[currentAnimation]; j++) {
							vertsByFrame.Add(CalculateVerticesForAnimationAndFrame(currentAnimation, j));
						}
					}
					else {
						FBXImporter.Log("framesByName[{0}] is 0.".Insert(currentAnimation), null);
					}
					// Zero-length animations still get an empty list so later positions stay
					// aligned.
					vertexAnimations.Add(vertsByFrame);
				}
				// The deformer is released after caching, so joint positions can only be queried
				// before this point.
				deformer = null;
			}
			else {
				FBXImporter.Log("No deformer on geometry: {0}".Insert(this.name), null);
			}
		}

		private AutoDictionary<string, System.Collections.Generic.Dictionary<int, UnityEngine.Vector3[]>> ConvertFromSerialized (AutoDictionary<string, System.Collections.Generic.Dictionary<int, SerializableVector3[]>> oldDict) {
			AutoDictionary<string, System.Collections.Generic.Dictionary<int, UnityEngine.Vector3[]>> returnValue = new AutoDictionary<string, System.Collections.Generic.Dictionary<int, UnityEngine.Vector3[]>>();
			foreach (string key in oldDict.Keys) {
				foreach (int key2 in oldDict[key].Keys) {
					SerializableVector3[] oldArray = oldDict[key][key2];
					UnityEngine.Vector3[] newArray = new UnityEngine.Vector3[oldArray.Length];
					returnValue[key][key2] = newArray;
					for (int i = 0; i < newArray.Length; i++) {
						newArray[i] = oldArray[i];
					}
				}
			}
			return returnValue;
		}

		private UnityEngine.Vector3[] CalculateVerticesForAnimationAndFrame(string currentAnimation, int frame) {
			UnityEngine.Quaternion inverseGlobalRotation = UnityEngine.Quaternion.Inverse(this.rotation);
			return this.deformer.TransformVerticesBasedOnAnimation(this.vertices, currentAnimation, frame, this.rotation, inverseGlobalRotation, this.translation);
		}

		/// <summary>
		/// Equality and hash use the name only, so two entries differing just in length count as
		/// the same; a null name makes GetHashCode throw.
		/// </summary>
		public class AnimationAndLength
		{
			public string name;
			public int length;

			public override bool Equals(object obj)
			{
				AnimationAndLength other = obj as AnimationAndLength;
				if (other == null) {
					return false;
				}
				return name == other.name;
			}

			public override int GetHashCode()
			{
				return name.GetHashCode();
			}
		}

		private System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3[]>> vertexAnimations;

		/// <summary>
		/// Falls back to the unanimated vertices whenever the animation, cache or order map is
		/// missing, or the time is negative.
		/// </summary>
		internal UnityEngine.Vector3[] GetVerticesForAnimationAndTime(
				string currentAnimation,
				float animationTime,
				bool dontLoop) {
			if (currentAnimation == null || this.vertexAnimations == null || this.animOrderByName == null) {
				return this.vertices;
			}

			if (animationTime < 0) {
				UnityEngine.Debug.LogException(new System.Exception("Animation time is negative: {0} on geometry {1}".Insert(currentAnimation, this.name)));
				return this.vertices;
			}

			// Truncates toward zero, so each frame is shown for its full 0.0333 s.
			int frame = (int)(animationTime / FrameLength);

			int currentAnimationRelativeIndex;
			try {
				currentAnimationRelativeIndex = this.animOrderByName[currentAnimation];
			}
			catch (System.Collections.Generic.KeyNotFoundException) {
				UnityEngine.Debug.LogException(new System.Exception(
					"Could not find animation name: {0} on geometry {1}".Insert(currentAnimation, this.name)
					));
				return this.vertices;
			}

			System.Collections.Generic.List<UnityEngine.Vector3[]> vertexAnimation;
			try {
				vertexAnimation = this.vertexAnimations[currentAnimationRelativeIndex];
			}
			catch (System.ArgumentOutOfRangeException) {
				UnityEngine.Debug.LogException(new System.Exception(
					"Found animation name: {0} on geometry {1}, but index ({2}) was out of range of animation cache (length: {3}).".Insert(currentAnimation, this.name, currentAnimationRelativeIndex, this.vertexAnimations.Count)
					));
				return this.vertices;
			}
			if (vertexAnimation.Count == 0) {
				UnityEngine.Debug.LogException(new System.Exception(
					"vertsByFrame.Count is zero for: {0} on geometry {1}".Insert(currentAnimation, this.name)
					));
				return this.vertices;
			}
			// Looping wraps, otherwise the last frame holds. With 12 frames and time 0.5 s, frame
			// 15 becomes 3 when looping and 11 when not.
			return vertexAnimation[dontLoop? UnityEngine.Mathf.Min(frame, vertexAnimation.Count - 1) : frame % vertexAnimation.Count];
		}

		public float GetAnimationLength(string animation, float animationSpeed) {
			// Length in seconds: 30 frames at speed 2 gives 30 × 0.0333 / 2 ≈ 0.5 s. A speed of 0
			// yields infinity, or NaN for zero frames.
			return this.GetAnimationLengthInFrames(animation) * FrameLength / animationSpeed;
		}

		public int GetAnimationLengthInFrames(string animation) {
			// Any failure, including a missing name or null caches, logs and returns 1.
			try {
				return vertexAnimations[this.animOrderByName[animation]].Count;
			}
			catch (System.Exception) {
				UnityEngine.Debug.LogException(new System.Exception("Error: animation does not exist, {0} for geometry {1}".Insert(animation, this.name)));
				return 1; // should never happen anyway
			}
		}

		internal bool IsAnimationExists(string id) {
			// Throws when animOrderByName is null, as it is for geometries without cached
			// animations.
			return this.animOrderByName.ContainsKey(id);
		}

		internal System.Collections.Generic.IEnumerable<UnityEngine.Vector3[]> GetJointPositionsForAnimationAndTime(string animationName, int frame) {
			// Needs the deformer, which CacheAnimations releases once it has cached frames.
			return this.deformer.GetJointPositionsForAnimationAndTime(animationName, frame);
		}
	}
}
