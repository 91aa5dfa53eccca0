/*
 * Parses the text of an ASCII FBX file into meshes, materials, textures, joints and animation data
 * by running regular expressions over its Objects and Connections sections. LoadObjects fills
 * dictionaries keyed by the numeric FBX object id. LoadConnections then looks those ids up to link
 * children to parents, so it must run after LoadObjects, and most links fail with an exception
 * when an id was never read. Geometries collect in the public geometries list, where the caller
 * can bake, filter and assign materials to them. Finish finalizes each geometry, moves transparent
 * ones to the end and nulls every lookup table and materialList, so UpdateTextureAndUvs,
 * CacheAnimations and the load methods must run before it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ZalsaRix.Fbx
{
    public class FBXModel
    {
        public const float ScaleFactor = .01f;

        /// <summary>
        /// Tags every log line, goes into the text of error messages and is handed to each Geometry
        /// and to ModelData.CacheAnimations.
        /// </summary>
        public string id;
		/// <summary>
		/// Passed to every Geometry as a string when ReadMeshData builds it.
		/// </summary>
		public long timeStamp;

		/// <summary>
		/// Sends the message to FBXImporter.Log together with this model's id, so the output of
		/// several models loading at once can be told apart.
		/// </summary>
		public void Log(string s)
		{
			FBXImporter.Log (s, id);
		}

        /// <summary>
        /// The lookup tables below are keyed by the numeric id that follows each object's type in
        /// the Objects section. The Read methods fill them, the Connect methods read them, and
        /// CleanUp sets them to null. A duplicate id overwrites the earlier entry.
        /// </summary>
        private Dictionary<long, ModelData>    modelDataById = new Dictionary<long, ModelData>();
        private Dictionary<long, JointData>    jointDataById = new Dictionary<long, JointData>();
        /// <summary>
        /// Holds every geometry in the order its vertex array appears in the file. Finish replaces
        /// the list with an opaque-first copy, and IgnoreGeometryWithoutMaterials can remove
        /// entries from it.
        /// </summary>
        public List<Geometry>                 geometries   = new List<Geometry>();
        private Dictionary<long, Geometry>     geometryById  = new Dictionary<long, Geometry>();

        private Dictionary<long, MaterialData> materialDataById = new Dictionary<long, MaterialData>();
        /// <summary>
        /// A material's position in this list is the material number that ConnectMaterialsToModels
        /// hands to a model, so the list must keep file order.
        /// </summary>
        public List<MaterialData>              materialList     = new List<MaterialData>();

        private Dictionary<long, LayeredTexture> layeredTextureById = new Dictionary<long, LayeredTexture>();
        private Dictionary<long, Texture>        textureById        = new Dictionary<long, Texture>();

        /// <summary>
        /// Animation objects, filled with ids only or with key data by ReadAnimationData and linked
        /// into stack, layer, curve node and curve chains by ConnectAnimations.
        /// </summary>
        private Dictionary<long, AnimationStack>     animationStackById     = new Dictionary<long, AnimationStack>();
        private Dictionary<long, AnimationLayer>     animationLayerById     = new Dictionary<long, AnimationLayer>();
        private Dictionary<long, AnimationCurveNode> animationCurveNodeById = new Dictionary<long, AnimationCurveNode>();
        private Dictionary<long, AnimationCurve>     animationCurveById     = new Dictionary<long, AnimationCurve>();

        /// <summary>
        /// Skin deformers and their clusters. Each sub-deformer carries its own vertex indices,
        /// weights and transform matrices.
        /// </summary>
        private Dictionary<long, Deformer>      deformerById      = new Dictionary<long, Deformer>();
        private Dictionary<long, SubDeformer>   subDeformerById   = new Dictionary<long, SubDeformer>();

		/// <summary>
		/// Mesh names that IgnoreGeometryWithoutMaterials keeps even when no material is connected.
		/// The match must be exact.
		/// </summary>
		public static string WaterSurface = "water_surface";
		public static string SandSurface = "sand_surface";
		public static string SandEdge = "sand_edge";

		public FBXModel(string id, long timeStamp)
        {
            this.id = id;
			this.timeStamp = timeStamp;
        }

        /// <summary>
        /// Each Read method scans the whole object text for one kind of object. flipZ is passed
        /// only to the model, mesh and joint readers. ReadMeshData throws when any mesh array is
        /// missing or the array counts differ.
        /// </summary>
        public void LoadObjects(string objectArrayString, string folderPath, bool flipZ)
        {
            ReadModelData         (objectArrayString, flipZ);
            ReadTextures          (objectArrayString, folderPath);
            ReadLayeredTextures   (objectArrayString);
            ReadMaterials         (objectArrayString);
            ReadMeshData          (objectArrayString, flipZ);
            ReadJointData         (objectArrayString, flipZ);
            ReadAnimationData     (objectArrayString);
        }

        /// <summary>
        /// Every step expects the objects named in a connection to have been read by LoadObjects
        /// first. Animation failures are rethrown wrapped with this model's id.
        /// </summary>
        public void LoadConnections(string connectionsString, bool flipZ)
        {
            ConnectGeometryToModel    (connectionsString);
            ConnectTextureToMaterial  (connectionsString);
            ConnectMaterialsToModels  (connectionsString);
            ConnectAnimations         (connectionsString, flipZ);
        }

        /// <summary>
        /// Passes the material and texture to every ModelData. It reads modelDataById, so it cannot
        /// be called after Finish.
        /// </summary>
        public void UpdateTextureAndUvs(MaterialData md, TextureData td)
        {
            foreach (var g in modelDataById.Values)
            {
                g.UpdateTextureCoordsAndUvs(md, td);
            }
        }

        /// <summary>
        /// The geometries must be finished before the reorder so that their transparency flags are
        /// final. CleanUp runs last because the steps before it still use the tables.
        /// </summary>
        public void Finish()
        {
            foreach (var g in geometries)
            {
                g.Finish();
            }

            ReorderGeometriesOpaqueFirst();
            CleanUp();
        }

        /// <summary>
        /// Builds a map from stack name to its position among the stacks in the file. Each model
        /// then uses that map, together with the caller's frame lengths, to cache its animations.
        /// Because modelDataById is read here, this must run before Finish.
        /// </summary>
        public void CacheAnimations(Dictionary<string, int> animationLengths)
        {
            var animationNameToOrderInFile = new Dictionary<string, int>();

            foreach (AnimationStack animationStack in animationStackById.Values)
            {
                // Two stacks with the same name share one entry, and the one read later wins.
                animationNameToOrderInFile[animationStack.name] = animationStack.orderInFile;

                Log("{0}: order in file = {1}".Insert(animationStack.name, animationStack.orderInFile));
            }

            foreach (var model in modelDataById)
            {
                Log("Caching animations in model {0}, {1}".Insert(model.Value.name, model.Key));                

                model.Value.CacheAnimations(animationNameToOrderInFile, animationLengths, id);
            }
        }

        /// <summary>
        /// Delegates to each geometry in turn. It needs no lookup tables, so it works before or
        /// after Finish.
        /// </summary>
        internal void BakeRotationAndTranslationIntoVerts()
        {
            foreach (var geom in geometries)
            {
                geom.BakeRotationAndTranslationIntoVerts();
            }
        }

        /// <summary>
        /// Drops every geometry whose material map is null or empty, except those named exactly
        /// after one of the three surface names. A near miss such as "water_surface.001" is dropped
        /// with a hint to rename it. The hint is logged and, for non-official mods, also added to
        /// the mod's load warnings.
        /// </summary>
        internal void IgnoreGeometryWithoutMaterials(ModInfo modInfo)
        {
            // Iterates over a copy, because removing from the list being enumerated would throw
            // InvalidOperationException.
            List<Geometry> p = new List<Geometry>(geometries);

            foreach (Geometry g in p)
            {
                if (g.geometryMatNumberByModelMatNumber == null || g.geometryMatNumberByModelMatNumber.Count == 0)
                {
                    if (g.name != WaterSurface && g.name != SandEdge && g.name != SandSurface)
                    {
                        geometries.Remove(g);

                        // The checks are tested in order, so a name containing both the water and
                        // a sand name gets only the water hint.
                        if (g.name.Contains(WaterSurface))
                        {
                            // Logs "Vanilla" in place of a folder name when no ModInfo is given.
                            Debug.LogWarning("Mod: {1}, FbxModel: {0}, Mesh: {2}. To auto-assign water material, rename mesh to '{3}'.".Insert(id, modInfo != null ? modInfo.folderName : "Vanilla", g.name, WaterSurface));
                            if (modInfo != null && !modInfo.officialContent)
                            {
                                modInfo.AddLoadWarning("FbxModel: {0}, Mesh: {1}.\nTo auto-assign water material, rename mesh to '{2}'.".Insert(id, g.name, WaterSurface));
                            }
                        }
                        else if (g.name.Contains(SandEdge))
                        {
                            Debug.LogWarning("Mod: {1}, FbxModel: {0}, Mesh: {2}. To auto-assign sand edge material, rename mesh to '{3}'.".Insert(id, modInfo != null ? modInfo.folderName : "Vanilla", g.name, SandEdge));
                            if (modInfo != null && !modInfo.officialContent)
                            {
                                modInfo.AddLoadWarning("FbxModel: {0}, Mesh: {1}.\nTo auto-assign sand edge material, rename mesh to '{2}'.".Insert(id, g.name, SandEdge));
                            }
                        }
                        else if (g.name.Contains(SandSurface))
                        {
                            Debug.LogWarning("Mod: {1}, FbxModel: {0}, Mesh: {2}. To auto-assign sand surface material, rename mesh to '{3}'.".Insert(id, modInfo != null ? modInfo.folderName : "Vanilla", g.name, SandSurface));
                            if (modInfo != null && !modInfo.officialContent)
                            {
                                modInfo.AddLoadWarning("FbxModel: {0}, Mesh: {1}.\nTo auto-assign sand surface material, rename mesh to '{2}'.".Insert(id, g.name, SandSurface));
                            }
                        }
                        else
                        {
                            // The generic message for a materialless mesh whose name contains none
                            // of the three surface names.
                            Debug.LogWarning("Mod: {1}, FbxModel: {0}, Mesh: {2}. 0 materials assigned to mesh, ignoring.".Insert(id, modInfo != null ? modInfo.folderName : "Vanilla", g.name));
                            if (modInfo != null && !modInfo.officialContent)
                            {
                                modInfo.AddLoadWarning("FbxModel: {0}, Mesh: {1}.\n0 materials assigned to a mesh, ignoring.".Insert(id, g.name));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A stable partition: the relative order within each group is kept. For example,
        /// [A(transparent), B, C(transparent), D] becomes [B, D, A, C].
        /// </summary>
        internal void ReorderGeometriesOpaqueFirst()
        {
            List<Geometry> newG = new List<Geometry>();

            foreach (var g in geometries)
            {
                if (!g.atLeastOneMaterialIsTransparent)
                {
                    newG.Add(g);
                }
            }

            foreach (var g in geometries)
            {
                if (g.atLeastOneMaterialIsTransparent)
                {
                    newG.Add(g);
                }
            }

            // Replaces the field with a new list, so a caller still holding the old list reference
            // sees the old order.
            geometries = newG;
        }

        /// <summary>
        /// Hands the material to every geometry along with the set id and material number. Each
        /// geometry decides for itself whether the number applies to it.
        /// </summary>
        internal void AssignFinalMaterial(string setId, Material material, MaterialData materialData, int mNumber)
        {
            foreach (Geometry g in geometries)
            {
                g.AssignMaterial(setId, material, mNumber);
            }
        }

		/// <summary>
		/// Builds a readable text dump of the geometry arrays and material settings. The two counts
		/// are printed exactly as the caller passes them, not counted here. Animations are not
		/// written out; only a line saying whether any exist is emitted. Because materialList is
		/// read, this depends on the list still being set.
		/// </summary>
		internal string ToOutput(int nGeometries, int nMaterials)
		{
			string output = id + "\n";

			output += "nGeometries: " + nGeometries + "\n";
			output += "nMaterials: " + nMaterials + "\n";

			foreach (var g in geometries)
			{
				output += "name = " + g.name + "\n";

				output += "vertices.Length = " + g.vertices.Length + "\n";
				// The "R" format writes the floats so they parse back to the same values.
				output += "vertices = " + g.vertices.PrintArray((v) => v.ToString("R")) + "\n";

				output += "uv.Length = " + g.uv.Length + "\n";
				output += "uv = " + g.uv.PrintArray((v) => v.ToString("R")) + "\n";

                if (g.normals != null)
                {
				    output += "normals.Length = " + g.normals.Length + "\n";
				    output += "normals = " + g.normals.PrintArray((v) => v.ToString("R")) + "\n";
                }

				output += "triangles.Length = " + g.triangles.Length + "\n";
				output += "triangles = " + g.triangles.PrintArray() + "\n";

                if (g.materialIndex != null)
                {
                    output += "materialIndex.Length = " + g.materialIndex.Length + "\n";
                    output += "materialIndex = " + g.materialIndex.PrintArray() + "\n";
                }

                if (g.animOrderByName != null)
                {
                    output += "Animations would follow\n";
                }
                else
                {
                    output += "No animations\n";
                }
            }

            int c = 0;
            foreach (var m in materialList)
            {
                output += "\nmaterial number " + c + "\n";
                output += "unshaded = " + m.unshaded + "\n";
                output += "color = " + m.color + "\n";
                output += "emissive = " + m.emissive + "\n";
                output += "diffuseHasAlpha = " + m.diffuseHasAlpha + "\n";
                output += "unshaded = " + m.unshaded + "\n";

                // Lists each texture on the material by its type key, with its path and alpha
                // flag.
                foreach (var t in m.textureKey.textureByType)
                {
                    output += t.Key + " : " + t.Value.path + ", hasAlpha = " + t.Value.hasAlpha + "\n";
                }

                c++;
            }

			return output;
		}

		/// <summary>
		/// Releases the lookup tables once loading is done. geometries is kept. Any later call that
		/// reads one of these fields throws NullReferenceException.
		/// </summary>
		private void CleanUp()
        {
            modelDataById = null;
            jointDataById = null;
            geometryById = null;
            materialDataById = null;
            materialList = null;
            layeredTextureById = null;
            textureById = null;
            animationStackById = null;
            animationLayerById = null;
            animationCurveNodeById = null;
            animationCurveById = null;
            deformerById = null;
            subDeformerById = null;
        }

        /// <summary>
        /// Reads only Model objects of type "Mesh" that directly follow a closing brace and a
        /// tab-indented line. Group 1 is the id, group 2 the name, and groups 3 and 4 the optional
        /// local translation and rotation, whose flag is "A" or "A+". A missing property leaves its
        /// group empty, which ConvertToVector3 turns into Vector3.zero.
        /// </summary>
        private void ReadModelData(string objectArrayString, bool flipZ)
        {
            var matches = Regex.Matches(objectArrayString, @"}\n\tModel: (\d*), ""Model::(.*)"", ""Mesh"" (?:[^}]*?""Lcl Translation"", ""Lcl Translation"", """", ""A\+?"",(.*))?(?:[^}]*""Lcl Rotation"", ""Lcl Rotation"", """", ""A\+?"",(.*))?");

            for (int i = 0; i < matches.Count; i++)
            {
                Log("Adding model " + long.Parse(matches[i].Groups[1].Value));
                modelDataById[long.Parse(matches[i].Groups[1].Value)] = new ModelData(matches[i].Groups[2].Value, ConvertToVector3(matches[i].Groups[3].Value), ConvertToVector3(matches[i].Groups[4].Value), flipZ);
            }
        }

        /// <summary>
        /// A texture is read only when both RelativeFilename and Texture_Alpha_Source appear. The
        /// alpha flag is set only when the source is "Alpha_Black". The stored path keeps just the
        /// file name from RelativeFilename and appends it to folderPath.
        /// </summary>
        private void ReadTextures(string objectArrayString, string folderPath)
        {
            var matches = Regex.Matches(objectArrayString, @"}\n\tTexture: (\d*), ""[^""]*"", """" {\n[\s\S]*?RelativeFilename: ""([^""]*)""[\s\S]*?Texture_Alpha_Source: ""([^""]*)""");
            if (matches.Count == 0)
            {
                Log("No textures in this model.");
                return;
            }

            for (int i = 0; i < matches.Count; i++)
            {
                var hasAlphaFlag = matches[i].Groups[3].Value == "Alpha_Black";

                // Splits on both slash kinds so Windows and Unix paths reduce the same way. For
                // example, "maps\wood/oak.png" ends as "oak.png".
                var split = matches[i].Groups[2].Value.Split(new char[] { '/', '\\' });

                // Plain concatenation, so folderPath must already end with a separator.
                var path = folderPath + split[split.Length - 1];

                Log("Adding texture " + long.Parse(matches[i].Groups[1].Value) + ", " + path + ", alpha? = " + hasAlphaFlag);

                CreateNewTexture(long.Parse(matches[i].Groups[1].Value), path, hasAlphaFlag);
            }
        }

        /// <summary>
        /// A later texture with the same id replaces the earlier one.
        /// </summary>
        private void CreateNewTexture(long id, string path, bool hasAlpha)
        {
            textureById[id] = new Texture(path, hasAlpha);
        }

        /// <summary>
        /// Only the ids are read here. Each LayeredTexture starts empty and gets its texture in
        /// ConnectTextureToMaterial.
        /// </summary>
        private void ReadLayeredTextures(String objectArrayString)
        {
            var matches = Regex.Matches(objectArrayString, @"LayeredTexture: (\d*)[\s\S]*?}");
            if (matches.Count == 0)
            {
                Log("No layered textures in this model.");
                return;
            }

            for (int i = 0; i < matches.Count; i++)
            {
                Log("Adding layered texture " + long.Parse(matches[i].Groups[1].Value));
                layeredTextureById[long.Parse(matches[i].Groups[1].Value)] = new LayeredTexture();
            }
        }

        /// <summary>
        /// Needs an Emissive property followed later by a Diffuse property. Both colours are taken
        /// from the rest of their lines and turned into Colors by ConvertToColor. Unlike the
        /// texture readers, it does not return when nothing matches; the loop simply does not run.
        /// </summary>
        private void ReadMaterials(string objectArrayString)
        {
            var matches = Regex.Matches(objectArrayString, @"Material: (\d*), ""Material::([^""]*)"", ""[\s\S]*?""Emissive"", ""Vector3D"", ""Vector"", """",(.*)[\s\S]*?""Diffuse"", ""Vector3D"", ""Vector"", """",(.*)");

            if (matches.Count == 0)
            {
                Log("No materials in this model.");
            }

            for (int i = 0; i < matches.Count; i++)
            {
                Log("Adding material " + long.Parse(matches[i].Groups[1].Value) + ", name = " + matches[i].Groups[2].Value + ", emissive: " + matches[i].Groups[3].Value + ", diffuse: " + matches[i].Groups[4].Value);
                var matData = new MaterialData(matches[i].Groups[2].Value, ConvertToColor(matches[i].Groups[3].Value), ConvertToColor(matches[i].Groups[4].Value));
                materialDataById[long.Parse(matches[i].Groups[1].Value)] = matData;
                // Adds to the list in match order, which sets the material numbers used later.
                materialList.Add(matData);
            }
        }

        /// <summary>
        /// Runs five separate searches and pairs their results by position. The i-th vertex, index,
        /// normal, UV and UV-index matches are assumed to belong to the i-th geometry. A missing
        /// array kind or unequal counts throws, so a file without meshes cannot load.
        /// </summary>
        private void ReadMeshData(string objectArrayString, bool flipZ)
        {
            var vertexMatches   = Regex.Matches(objectArrayString, @"Geometry: (\d*)[\s\S]*?Vertices:.*{[^}]*a:([^}]*)");
            var triangleMatches = Regex.Matches(objectArrayString, @"PolygonVertexIndex:.*{[^}]*a:([^}]*)");
            var normalMatches   = Regex.Matches(objectArrayString, @"LayerElementNormal.*{[\s\S]*?MappingInformationType: ""(.*)""[\s\S]*?Normals:.*{[^}]*a:([^}]*)");
            var uvMatches       = Regex.Matches(objectArrayString, @"[^t]UV:.*{[^}]*a:([^}]*)");
            // Group 1 is the UV index array. The optional tail captures the material mapping type
            // in group 2 and the per-polygon material indices in group 3. Both are empty when
            // there is no material layer, so ConvertToInts then yields null.
            var uvIndexMatches  = Regex.Matches(objectArrayString, @"UVIndex:.*{[^}]*a:([^}]*)}\s*}\s*Layer(?:ElementMaterial:[\s\S]*?MappingInformationType: ""([^""]*)""[\s\S]*?Materials.*{[^}]*a:([^}]*)})?");

            Log("vertexArrays.Count = " + vertexMatches.Count);
            if (vertexMatches.Count == 0)
            {
                throw new Exception("Error: could not find vertex array");
            }

            Log("trianglesArrays.Count = " + triangleMatches.Count);
            if (triangleMatches.Count == 0)
            {
                throw new Exception("Error: could not find indices array");
            }

            Log("normalsArrays.Count = " + normalMatches.Count);
            if (normalMatches.Count == 0)
            {
                throw new Exception("Error: could not find Normals array");
            }

            Log("uvArrays.Count = " + uvMatches.Count);
            if (uvMatches.Count == 0)
            {
                throw new Exception("Error: could not find UV array");
            }

            Log("uvIndexAndMaterialsArrays.Count = " + uvIndexMatches.Count);
            if (uvIndexMatches.Count == 0)
            {
                throw new Exception("Error: could not find UV index array");
            }

            if (vertexMatches.Count != triangleMatches.Count || vertexMatches.Count != normalMatches.Count || vertexMatches.Count != uvMatches.Count || vertexMatches.Count != uvIndexMatches.Count)
            {
                throw new Exception("Error in {0}: different number of arrays (vertices, indices, uvs, uv indices or materials) found in FBX file".Insert(id));
            }

            for (int i = 0; i < vertexMatches.Count; i++)
            {
                Log("Adding geometry " + long.Parse(vertexMatches[i].Groups[1].Value));

                // The normals flag is decided from the whole object text, not per mesh. A single
                // "unshaded_" anywhere turns caching off for every geometry, unless "guest" or the
                // override string also appears somewhere in the text.
                var geo = new Geometry(
                    ConvertToFloats(vertexMatches[i].Groups[2].Value),
                    ConvertToFloats(uvMatches[i].Groups[1].Value),
                    ConvertToInts(triangleMatches[i].Groups[1].Value),
                    ConvertToInts(uvIndexMatches[i].Groups[1].Value),
                    ConvertToFloats(normalMatches[i].Groups[2].Value),
                    normalMatches[i].Groups[1].Value,
                    ConvertToInts(uvIndexMatches[i].Groups[3].Value),
                    long.Parse(vertexMatches[i].Groups[1].Value),
                    flipZ,
					id,
					timeStamp.ToString(),

					// Cache the normals if:
					// 1) no material is unshaded,
					// 2) we are loading a guest mesh, or
					// 3) normals are explicitly requested
					!objectArrayString.Contains("unshaded_") ||
					objectArrayString.Contains ("guest") ||
					objectArrayString.Contains ("OVERRIDE:INCLUDE_NORMALS"),
					
					uvIndexMatches [i].Groups [2].Value
                    );

                // Registered by id so that ConnectGeometryToModel and the deformer links can find
                // the geometry later.
                geometryById[long.Parse(vertexMatches[i].Groups[1].Value)] = geo;
                geometries.Add(geo);
            }
        }

        /// <summary>
        /// Joints are Model objects of type LimbNode or Null. Their id is passed into the JointData
        /// as well as used as the key. Translation and rotation are optional, just as in
        /// ReadModelData.
        /// </summary>
        private void ReadJointData(string objectArrayString, bool flipZ)
        {
            var matches = Regex.Matches(objectArrayString, @"[^g]Model: (\d*), ""Model::(.*)"", ""(?:LimbNode|Null)""(?:[^}]*?""Lcl Translation"", ""Lcl Translation"", """", ""A\+?"",(.*))?(?:[^}]*""Lcl Rotation"", ""Lcl Rotation"", """", ""A\+?"",(.*))?");

            for (int i = 0; i < matches.Count; i++)
            {
                Log("Adding joint " + long.Parse(matches[i].Groups[1].Value));

                jointDataById[long.Parse(matches[i].Groups[1].Value)] = new JointData(matches[i].Groups[2].Value, ConvertToVector3(matches[i].Groups[3].Value), ConvertToVector3(matches[i].Groups[4].Value), long.Parse(matches[i].Groups[1].Value), flipZ);
            }
        }

        /// <summary>
        /// Each search below collects one object kind independently, and links are made later in
        /// ConnectAnimations. Layers, curve nodes and deformers are created empty; only curves and
        /// sub-deformers carry data from the file.
        /// </summary>
        private void ReadAnimationData(String objectArrayString)
        {
            var stackMatches = Regex.Matches(objectArrayString, @"AnimationStack: (\d*), ""AnimStack::(.*?)""[\s\S]*?}");
            for (int i = 0; i < stackMatches.Count; i++)
            {
                Log("Adding animation stack " + long.Parse(stackMatches[i].Groups[1].Value));
                // orderInFile is the match index, so the first stack in the text gets 0.
                // CacheAnimations exposes this by name.
                animationStackById[long.Parse(stackMatches[i].Groups[1].Value)] = new AnimationStack(stackMatches[i].Groups[2].Value, i);
            }
            var layerMatches = Regex.Matches(objectArrayString, @"AnimationLayer: (\d*)[\s\S]*?}");
            for (int i = 0; i < layerMatches.Count; i++)
            {
                Log("Adding animation layer " + long.Parse(layerMatches[i].Groups[1].Value));
                animationLayerById[long.Parse(layerMatches[i].Groups[1].Value)] = new AnimationLayer();
            }
            var nodeMatches = Regex.Matches(objectArrayString, @"AnimationCurveNode: (\d*)[\s\S]*?}");
            for (int i = 0; i < nodeMatches.Count; i++)
            {
                Log("Adding animation curve node " + long.Parse(nodeMatches[i].Groups[1].Value));
                animationCurveNodeById[long.Parse(nodeMatches[i].Groups[1].Value)] = new AnimationCurveNode();
            }
            // Group 2 holds the key times, read as 64-bit values. Group 3 holds the float key
            // values, in the same order.
            var curveMatches = Regex.Matches(objectArrayString, @"\tAnimationCurve: (\d*), ""[^""]*"", """" {\n[\s\S]*?KeyTime:[^{]*{[^a]*a:([^}]*)[\s\S]*?KeyValueFloat:[^{]*{[^a]*a:([^}]*)");
            for (int i = 0; i < curveMatches.Count; i++)
            {
                Log("Adding animation curve " + long.Parse(curveMatches[i].Groups[1].Value));
                animationCurveById[long.Parse(curveMatches[i].Groups[1].Value)] = new AnimationCurve(ConvertToLongs(curveMatches[i].Groups[2].Value), ConvertToFloats(curveMatches[i].Groups[3].Value));
            }
            // Requires "Deformer::" right after the id, so clusters, which carry "SubDeformer::",
            // are not counted here.
            var deformerMatches = Regex.Matches(objectArrayString, @"Deformer: (\d*), ""Deformer::[\s\S]*?}");
            for (int i = 0; i < deformerMatches.Count; i++)
            {
                Log("Adding deformer " + long.Parse(deformerMatches[i].Groups[1].Value));
                deformerById[long.Parse(deformerMatches[i].Groups[1].Value)] = new Deformer();
            }
            // Indexes and Weights are optional together, so a cluster without affected vertices
            // gets null arrays for both. Transform and TransformLink must be present or the
            // cluster is not read.
            var subDeformerMatches = Regex.Matches(objectArrayString, @"\tDeformer: (\d*), \""SubDeformer::[\s\S]*?(?:Indexes:[^{]*{[^a]*a:([^}]*)[\s\S]*?Weights:[^{]*{[^a]*a:([^}]*)[\s\S]*?)?Transform:.*{[^a]*a:([^}]*)[\s\S]*?TransformLink:.*{[^a]*a:([^}]*)");
            for (int i = 0; i < subDeformerMatches.Count; i++)
            {
                Log("Adding subdeformer " + long.Parse(subDeformerMatches[i].Groups[1].Value));
                subDeformerById[long.Parse(subDeformerMatches[i].Groups[1].Value)] = new SubDeformer(ConvertToInts(subDeformerMatches[i].Groups[2].Value), ConvertToFloats(subDeformerMatches[i].Groups[3].Value), ConvertToFloats(subDeformerMatches[i].Groups[4].Value), ConvertToFloats(subDeformerMatches[i].Groups[5].Value));
            }
        }

        /// <summary>
        /// Each connection line follows a comment naming a Geometry. Group 1 is the child geometry
        /// id and group 2 the parent model id. The indexers throw KeyNotFoundException if either id
        /// was not read, for example when the parent is not a Mesh model.
        /// </summary>
        private void ConnectGeometryToModel(string connectionsString)
        {
            var matches = Regex.Matches(connectionsString, @";Geometry::.*\n.*C: ""OO"",(\d*),(\d*)");

            if (matches.Count == 0)
            {
                Log("No model to mesh connections in this model.");
                return;
            }

            for (int i = 0; i < matches.Count; i++)
            {
                Log("Assigning geometry " + long.Parse(matches[i].Groups[1].Value) + " to model " + long.Parse(matches[i].Groups[2].Value));
                modelDataById[long.Parse(matches[i].Groups[2].Value)].AssignGeometry(geometryById[long.Parse(matches[i].Groups[1].Value)]);
            }
        }

        /// <summary>
        /// Three passes run in turn: texture into layered texture, layered texture into a named
        /// material property, and texture directly into a named material property. Group 3 of the
        /// "OP" connections is the property name passed to the material. None of the passes returns
        /// early, so a missing link kind does not skip the later ones.
        /// </summary>
        private void ConnectTextureToMaterial(string connectionsString)
        {
            var textureToLayerMatches = Regex.Matches(connectionsString, @";Texture::.*\n.*C: ""OO"",(\d*),(\d*)");
            if (textureToLayerMatches.Count == 0)
            {
                Log("No texture to layered texture connections in this model.");
            }
            for (int i = 0; i < textureToLayerMatches.Count; i++)
            {
                layeredTextureById[long.Parse(textureToLayerMatches[i].Groups[2].Value)].SetTexture(textureById[long.Parse(textureToLayerMatches[i].Groups[1].Value)]);
            }

            var layerToMaterialMatches = Regex.Matches(connectionsString, @";LayeredTexture::.*\n.*C: ""OP"",(\d*),(\d*), ""(.*)""");
            if (layerToMaterialMatches.Count == 0)
            {
                Log("No layered texture to material connections in this model.");
            }
            for (int i = 0; i < layerToMaterialMatches.Count; i++)
            {
                materialDataById[long.Parse(layerToMaterialMatches[i].Groups[2].Value)].SetLayeredTexture(layeredTextureById[long.Parse(layerToMaterialMatches[i].Groups[1].Value)], layerToMaterialMatches[i].Groups[3].Value);

                Log("Assigning layeredTexture to material");
            }

            var textureToMaterialMatches = Regex.Matches(connectionsString, @";Texture::.*\n.*C: ""OP"",(\d*),(\d*), ""(.*)""");
            if (textureToMaterialMatches.Count == 0)
            {
                Log("No texture to material connections in this model.");
            }

            for (int i = 0; i < textureToMaterialMatches.Count; i++)
            {
                materialDataById[long.Parse(textureToMaterialMatches[i].Groups[2].Value)].SetTexture(textureById[long.Parse(textureToMaterialMatches[i].Groups[1].Value)], textureToMaterialMatches[i].Groups[3].Value);

                Log("Assigning texture {0} to material {1}".Insert(long.Parse(textureToMaterialMatches[i].Groups[1].Value), long.Parse(textureToMaterialMatches[i].Groups[2].Value)));
            }
        }

        /// <summary>
        /// Group 1 is the material id and group 2 the model id. The material number is the
        /// material's index in materialList, found by a linear search for each connection.
        /// </summary>
        private void ConnectMaterialsToModels(String connectionsString)
        {
            var matches = Regex.Matches(connectionsString, @";Material::.*\n.*C: ""OO"",(\d*),(\d*)");

            if (matches.Count == 0)
            {
                Log("No material connections in this model.");
                return;
            }

            for (int i = 0; i < matches.Count; i++)
            {
                var materialData = materialDataById[long.Parse(matches[i].Groups[1].Value)];
                modelDataById[long.Parse(matches[i].Groups[2].Value)].AddMaterial(materialData, materialList.IndexOf(materialData));
                Log("Connecting material " + long.Parse(matches[i].Groups[1].Value) + " to model " + long.Parse(matches[i].Groups[2].Value));
            }
        }

        /// <summary>
        /// Links the chain curve to curve node to layer to stack, then curve node to joint, joint
        /// to cluster, cluster to skin, skin to geometry, and joint to parent joint. Each stage
        /// returns as soon as it finds no connections, which skips every later stage too. For
        /// example, a skinned mesh without animation curves never gets its deformers linked here.
        /// Any exception is rethrown with this model's id, keeping the original as the inner
        /// exception.
        /// </summary>
        public void ConnectAnimations(String connectionsString, bool flipZ)
        {
            try
            {
                var animationCurveMatches = Regex.Matches(connectionsString, @";AnimCurve::.*\n.*C: ""OP"",(\d*),(\d*), ""(.*)""");
                Log("Animation curve connection count = " + animationCurveMatches.Count);
                if (animationCurveMatches.Count == 0)
                {
                    Log("No animation curve connections in this model.");
                    return;
                }

                for (int i = 0; i < animationCurveMatches.Count; i++)
                {
                    Log("Connecting animation curve " + long.Parse(animationCurveMatches[i].Groups[1].Value) + " to animation curve node " + long.Parse(animationCurveMatches[i].Groups[2].Value) + ".");
                    // The axis is derived by AnimationCurveNode.ConvertToAxis from the
                    // connection's property name in group 3.
                    animationCurveNodeById[long.Parse(animationCurveMatches[i].Groups[2].Value)].AddAnimationCurve(animationCurveById[long.Parse(animationCurveMatches[i].Groups[1].Value)], AnimationCurveNode.ConvertToAxis(animationCurveMatches[i].Groups[3].Value));
                }

                var animationCurveNodeMatchesLayer = Regex.Matches(connectionsString, @";AnimCurveNode::.*AnimLayer::.*\n.*C: ""OO"",(\d*),(\d*)");
                if (animationCurveNodeMatchesLayer.Count == 0)
                {
                    Log("No animation curve to animation layer connections in this model.");
                    return;
                }

                for (int i = 0; i < animationCurveNodeMatchesLayer.Count; i++)
                {
                    Log("Connecting animation curve node " + long.Parse(animationCurveNodeMatchesLayer[i].Groups[1].Value) + " to animation layer " + long.Parse(animationCurveNodeMatchesLayer[i].Groups[2].Value) + ".");
                    animationCurveNodeById[long.Parse(animationCurveNodeMatchesLayer[i].Groups[1].Value)].AssignAnimationLayer(animationLayerById[long.Parse(animationCurveNodeMatchesLayer[i].Groups[2].Value)]);
                }

                var animationLayerMatchesStack = Regex.Matches(connectionsString, @";AnimLayer::.*AnimStack::.*\n.*C: ""OO"",(\d*),(\d*)");
                if (animationLayerMatchesStack.Count == 0)
                {
                    Log("No animation layer to animation stack connections in this model.");
                    return;
                }

                for (int i = 0; i < animationLayerMatchesStack.Count; i++)
                {
                    Log("Connecting animation layer " + long.Parse(animationLayerMatchesStack[i].Groups[1].Value) + " to animation stack " + long.Parse(animationLayerMatchesStack[i].Groups[2].Value) + ".");
                    animationLayerById[long.Parse(animationLayerMatchesStack[i].Groups[1].Value)].AssignAnimationStack(animationStackById[long.Parse(animationLayerMatchesStack[i].Groups[2].Value)]);
                }

                var animationCurveNodeMatchesJointData = Regex.Matches(connectionsString, @";AnimCurveNode::.*\n.*C: ""OP"",(\d*),(\d*), ""(.*)""");
                if (animationCurveNodeMatchesJointData.Count == 0)
                {
                    Log("No animation curve node connection in this model.");
                    return;
                }

                for (int i = 0; i < animationCurveNodeMatchesJointData.Count; i++)
                {
                    // Curve nodes may also target mesh models. Those connections are logged as
                    // warnings and skipped, while an id that is neither a joint nor a mesh model
                    // aborts the load.
                    JointData jd;
                    long destId = long.Parse(animationCurveNodeMatchesJointData[i].Groups[2].Value);
                    try
                    {
                        jd = jointDataById[destId];
                    }
                    catch (KeyNotFoundException)
                    {
                        if (modelDataById.ContainsKey(destId))
                        {
                            Debug.LogWarning("Error: Animation curve node is trying to attach to \"Model Mesh\" with id: {0}. Ignoring.".Insert(destId));
                            continue;
                        }
                        else
                        {
                            throw new Exception("Error: Could not attach animation curve node to joint data because no joint data exists with id: {0}".Insert(destId));
                        }
                    }

                    AnimationCurveNode acn = animationCurveNodeById[long.Parse(animationCurveNodeMatchesJointData[i].Groups[1].Value)];

                    // The property name in group 3 picks the channel type. Connections of type
                    // Ignore are only logged and never attached.
                    AnimationCurveNode.Type type = AnimationCurveNode.ConvertToType(animationCurveNodeMatchesJointData[i].Groups[3].Value);

                    if (type != AnimationCurveNode.Type.Ignore)
                    {
                        jd.AddAnimationCurveNode(acn, type, flipZ);
                        Log("Connecting animation curve node {2} {0} to joint {3} {1}.".Insert(long.Parse(animationCurveNodeMatchesJointData[i].Groups[1].Value), long.Parse(animationCurveNodeMatchesJointData[i].Groups[2].Value), acn.GetAnimationName(), jd.name));
                    }
                    else
                    {
                        Log("AnimationCurveNode {4} {1} connection to Joint {3} {2} type is Ignore ({0})".Insert(animationCurveNodeMatchesJointData[i].Groups[3].Value,
                          long.Parse(animationCurveNodeMatchesJointData[i].Groups[1].Value), animationCurveNodeMatchesJointData[i].Groups[2].Value, jd.name, acn.GetAnimationName()));
                    }
                }

                var jointDataMatchesSubdeformer = Regex.Matches(connectionsString, @";Model::.*SubDeformer::.*\n.*C: ""OO"",(\d*),(\d*)");
                if (jointDataMatchesSubdeformer.Count == 0)
                {
                    Log("No joint to sub deformer connections in this model.");
                    return;
                }

                for (int i = 0; i < jointDataMatchesSubdeformer.Count; i++)
                {
                    Log("Connecting joint " + long.Parse(jointDataMatchesSubdeformer[i].Groups[1].Value) + " to sub deformer " + long.Parse(jointDataMatchesSubdeformer[i].Groups[2].Value) + ".");
                    // Group 1 is the joint id and group 2 the cluster id. Both must exist or the
                    // lookup throws.
                    subDeformerById[long.Parse(jointDataMatchesSubdeformer[i].Groups[2].Value)].AssignJoint(jointDataById[long.Parse(jointDataMatchesSubdeformer[i].Groups[1].Value)], flipZ);
                }

                var subDeformerMatchesDeformer = Regex.Matches(connectionsString, @";SubDeformer::.*Deformer::.*\n.*C: ""OO"",(\d*),(\d*)");
                if (subDeformerMatchesDeformer.Count == 0)
                {
                    Log("No sub deformer to deformer connections in this model.");
                    return;
                }

                for (int i = 0; i < subDeformerMatchesDeformer.Count; i++)
                {
                    Log("Connecting sub deformer " + long.Parse(subDeformerMatchesDeformer[i].Groups[1].Value) + " to deformer " + long.Parse(subDeformerMatchesDeformer[i].Groups[2].Value) + ".");
                    deformerById[long.Parse(subDeformerMatchesDeformer[i].Groups[2].Value)].AddSubDeformer(subDeformerById[long.Parse(subDeformerMatchesDeformer[i].Groups[1].Value)]);
                }

                var deformerMatchesGeometry = Regex.Matches(connectionsString, @";Deformer::.*Geometry::.*\n.*C: ""OO"",(\d*),(\d*)");
                if (deformerMatchesGeometry.Count == 0)
                {
                    Log("No deformer to geometry connections in this model.");
                    return;
                }
                for (int i = 0; i < deformerMatchesGeometry.Count; i++)
                {
                    Log("Connecting deformer " + long.Parse(deformerMatchesGeometry[i].Groups[1].Value) + " to geometry " + long.Parse(deformerMatchesGeometry[i].Groups[2].Value) + ".");
                    // Group 1 is the skin id and group 2 the geometry id, so each geometry gains
                    // the skin and, through it, its clusters.
                    geometryById[long.Parse(deformerMatchesGeometry[i].Groups[2].Value)].AddDeformer(deformerById[long.Parse(deformerMatchesGeometry[i].Groups[1].Value)]);
                }

                // This pattern also matches mesh-to-mesh and mesh-to-joint links. Only pairs where
                // both ids are joints are connected; the rest are skipped silently.
                var jointMatchesJoint = Regex.Matches(connectionsString, @";Model::.*Model::.*\n.*C: ""OO"",(\d*),(\d*)");
                if (jointMatchesJoint.Count == 0)
                {
                    Log("No sub deformer to deformer connections in this model.");
                    return;
                }
                for (int i = 0; i < jointMatchesJoint.Count; i++)
                {
                    JointData jd1, jd2;
                    if (jointDataById.TryGetValue(long.Parse(jointMatchesJoint[i].Groups[2].Value), out jd1) && jointDataById.TryGetValue(long.Parse(jointMatchesJoint[i].Groups[1].Value), out jd2))
                    {
                        Log("Connecting joint " + long.Parse(jointMatchesJoint[i].Groups[1].Value) + " to joint " + long.Parse(jointMatchesJoint[i].Groups[2].Value) + ".");
                        // jd1 is the parent from group 2 and jd2 the child from group 1, so the
                        // parent receives its child.
                        jd1.AssignJoint(jd2);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error loading {0}".Insert(id), e);
            }
        }

        /// <summary>
        /// Returns null for null or empty input, so optional arrays come through as null rather
        /// than empty. Splitting on commas with invariant culture reads " 1.5,2,-3\n" as [1.5, 2,
        /// -3], whatever the machine's locale. The surrounding whitespace is allowed because
        /// float.Parse accepts leading and trailing blanks.
        /// </summary>
        float[] ConvertToFloats(String value)
        {
            if (value == null || value == string.Empty)
            {
                return null;
            }
            return Array.ConvertAll(value.Split(','), ParseFloat);
        }

        float ParseFloat(string input)
        {
            return float.Parse(input, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An empty value gives white. Otherwise exactly three numbers are required and become red,
        /// green and blue; the Color constructor sets alpha to 1.
        /// </summary>
        Color ConvertToColor(String value)
        {
            if (value == null || value == string.Empty)
            {
                return Color.white;
            }
            float[] p = Array.ConvertAll(value.Split(','), ParseFloat);
            if (p.Length != 3)
            {
                throw new Exception("Tried to convert to a Color but wrong number of floats in string.");
            }
            return new Color(p[0], p[1], p[2]);
        }

        /// <summary>
        /// An empty value gives Vector3.zero, which is how a missing translation or rotation
        /// reaches ModelData and JointData. Any count other than three throws.
        /// </summary>
        Vector3 ConvertToVector3(String value)
        {
            if (value == null || value == string.Empty)
            {
                return Vector3.zero;
            }
            float[] p = Array.ConvertAll(value.Split(','), ParseFloat);
            if (p.Length != 3)
            {
                throw new Exception("Tried to convert to a Vector3 but wrong number of floats in string.");
            }
            return new Vector3(p[0], p[1], p[2]);
        }

        /// <summary>
        /// Negative entries, such as the -3 that closes a polygon in an index array, parse as
        /// ordinary negative ints and are passed on unchanged. Null or empty input gives null.
        /// </summary>
        int[] ConvertToInts(String value)
        {
            if (value == null || value == string.Empty)
            {
                return null;
            }
            return Array.ConvertAll(value.Split(','), ParseInt);
        }

        int ParseInt(string input)
        {
            return int.Parse(input, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses each value as a 64-bit integer, so key times above int.MaxValue are read without
        /// overflow. Null or empty input gives null.
        /// </summary>
        long[] ConvertToLongs(String value)
        {
            if (value == null || value == string.Empty)
            {
                return null;
            }
            return Array.ConvertAll(value.Split(','), ParseLong);
        }

        long ParseLong(string input)
        {
            return long.Parse(input, CultureInfo.InvariantCulture);
        }
    }
}
