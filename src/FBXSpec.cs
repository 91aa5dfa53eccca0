/*
 * Describes how an object's model is shown: which loaded FBX model, or grid of tile models,
 * supplies its geometry, plus its scale, offset, centre, animations, shadows and sub-mesh choice.
 * Load registers getters on the owning ObjectSpec and fills in defaults such as the scale vector
 * and the visual-object collection key. It then computes a bounding box from the geometry and
 * checks the materials of each mesh; it stores the spec last, so methods that read spec need Load
 * to have run. Geometry comes through GetGeometryContainer, either this spec's own model or
 * TileFBX, which may merge its tiles by material in AfterAllLoad. SelectMesh switches mesh
 * controllers on a visual object from parameter, random and texture numbers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaRix;
using ZalsaRix.Fbx;
using UnityEngine;

public class FBXSpec : AbstractObjectSpec, IGeometryContainer
{
    /// <summary>
    /// Owning spec, assigned at the very end of Load; GetVOID, GetVO, AfterAllLoad,
    /// DoesAnimationIdExist and HasAnimationsOrMovesConstantly read it.
    /// </summary>
    private ObjectSpec spec;

    /// <summary>
    /// Starting values for the GUI getters registered in Load; deserialized data can replace them.
    /// </summary>
    public float guiScale = 1f;
    public SerializableVector3 guiRotation = new SerializableVector3(30, 125, 325);

    /// <summary>
    /// Shared animation ids; GetAnimation turns an id like these into a clip name through
    /// animationsById, falling back to defaultAnimation.
    /// </summary>
    public static string FeedAnimation = "feedScatter";
    public static string FeedStickAnimation = "feedStick";
    public static string CollectItemAnimation = "collectItem";
    public static string FixAnimation = "fix";
    public static string SweepAnimation = "sweep";
    public static string CleanAnimation = "clean";
    public static string TalkAnimation = "talk";
    public static string RefillShelfAnimation = "refillShelf";
    public static string ObserveAnimation = "observe";

    /// <summary>
    /// Key into the mesh store's fbxModelById; GetFbxModel falls back to the grey_fish entry when
    /// no model has this key.
    /// </summary>
    public string name;
    /// <summary>
    /// Load may derive this key, then combines it with the shadow level and possibly _normals, and
    /// resets it to null when a mesh has a null or multi-material Standard set; SelectMesh hands
    /// selection to the collection only while it is non-null.
    /// </summary>
    public string voCollection;
    public bool doNotAssignVOCollection;
    public float manualRoughSize;
    public SerializableVector3 center;
    public SerializableVector3 modelOffset;
    public SelectMesh selectMesh;
    /// <summary>
    /// Uniform scale, used only when scaleVector is left at zero; see Load.
    /// </summary>
    public float scale;
    public SerializableVector3 scaleVector;
    public SerializableVector3 guiOffset;
    public float animationMovementSpeed;
    public string defaultAnimation;
    public bool dontPlayDefaultAnimationAutomatically;
    public Dictionary<string, NameFrames> animationsById;
    public bool alwaysReload;
    public float hueShift;
    public string patternTexture;
    /// <summary>
    /// When set, geometry is a grid of tile models instead of the model named by name, and
    /// GetFbxModel throws.
    /// </summary>
    public TileFBX tileFbx;
    /// <summary>
    /// Substituted for {alt} in tile model names; coords with an even m+n use altA, odd ones altB.
    /// </summary>
    public string altA;
    public string altB;
    /// <summary>
    /// Added to the global shadow detail level in GetVO and built into the collection key in Load.
    /// </summary>
    public int shadowDetailLevel;
    public string[] disableShadowMeshes;
    public string[] scaleTheseMeshes;
    public ScaleTransform scaleTransform;
    public bool countFirstForDuplicates;
    public bool alwaysVisible;
    public bool canBeHidden;
    public bool canBeHidden1stPerson;
    public bool adjustColliderForPaintingUnder;
    public bool dontAppearInGameWorld;
    public SerializableVector3 adjustColliderByVector;
    public SerializableVector3 adjustColliderCenterByVector;

    /// <summary>
    /// Box around all geometry after rotation, offset and scale; GenerateAngleZeroBounds fills it
    /// during Load only when voCollection is non-null, and it is not serialized.
    /// </summary>
    [JsonIgnore]
    public Bounds angleZeroBounds;

    /// <summary>
    /// Wraps each geometry of the named model with this spec's model offset and scale vector; no
    /// rotation or angle is set on the groups.
    /// </summary>
    public IEnumerable<GeometryGroup> GetGeometries()
    {
        foreach (var g in GetFbxModel().geometries)
        {
            yield return new GeometryGroup()
            {
                g = g,
                offset = GetModelOffset(),
                scale = GetScaleVector()
            };
        }
    }

    public override void Load(ObjectSpec spec)
    {
        // Each query below is answered by this instance through the spec's event table;
        // AfterAllLoad is deferred until all specs have loaded, when TileFBX can find its tile
        // models.
        spec.RegisterGet(this, EventsSpec.GetVOID, GetVOID);
        spec.RegisterGet(this, EventsSpec.CreateVO, GetVO);
        spec.RegisterGet(this, EventsSpec.GetCenter, GetCenter);
        spec.RegisterGet(this, EventsSpec.GetModelOffset, GetModelOffset);
        spec.RegisterGet(this, EventsSpec.GetScaleVector, GetScaleVector);
        spec.RegisterGet(this, EventsSpec.AlwaysReloadModel, AlwaysReloadModel);
        spec.RegisterGet(this, EventsSpec.GetGUIScale, GetGUIScale);
        spec.RegisterGet(this, EventsSpec.GetGUIRotation, GetGUIRotation);
        spec.RegisterGet(this, EventsSpec.GetGUIOffset, GetGUIOffset);
        spec.RegisterDo(this, EventsSpec.AfterAllLoad, AfterAllLoad);
        // SelectMesh and TileFBX keep a back-reference to this spec; TileFBX also takes the spec's
        // map, whose coords lay out the tiles.
        if (selectMesh != null)
        {
            selectMesh.Load();
            selectMesh.fbx = this;
        }
        if (tileFbx != null)
        {
            tileFbx.map = spec.map;
            tileFbx.fbx = this;
        }
        // A zero vector means unset: a non-zero scale gives a uniform vector, e.g. scale 2 gives
        // (2,2,2), otherwise (1,1,1). This runs before GenerateAngleZeroBounds, which reads the
        // scale vector.
        if (scaleVector == Vector3.zero)
        {
            if (scale != 0)
            {
                scaleVector = Vector3.one * scale;
            }
            else
            {
                scaleVector = Vector3.one;
            }
        }
        // A key is derived only when none is set, assignment is not turned off and the object
        // lists no shadow-disabled meshes. The object must also be none of platform,
        // platform_extension, paint or needs-cleaning: tanks, scenery and non-animal chemistry
        // objects get shared names, anything else its own id.
        if (!doNotAssignVOCollection && voCollection == null && spec.platform == null &&
            spec.id != "platform_extension" && spec.paint == null && disableShadowMeshes == null
            && spec.needsCleaning == null)
        {
            if (spec.tank != null)
            {
                voCollection = "tanks";
            }
            else if (spec.aquascaping != null)
            {
                voCollection = "scenery";
            }
            else if(spec.chemistry != null && spec.animal == null)
            {
                voCollection = "equipment";
            }
            else
            {
                voCollection = spec.id;
            }
        }
        if (voCollection != null)
        {
            // The name is combined with shadowDetailLevel through the {0}_{1} template, then
            // _normals is appended at most once if any geometry needs normals, so the key also
            // reflects both properties.
            voCollection = "{0}_{1}".Insert(voCollection, shadowDetailLevel);
            // Computed here, after the scale-vector default above, because the bounds use the
            // scale.
            GenerateAngleZeroBounds();
            foreach (var geometryGroup in GetGeometryContainer().GetGeometries())
            {
                if (geometryGroup.g.GetNeedsNormals())
                {
                    voCollection += "_normals";
                    break;
                }
            }
        }
        // Only a plain model is checked. A mesh whose Standard set is null logs an error and
        // scanning goes on, while the first multi-material mesh logs, warns non-official mods,
        // marks them unoptimised and ends the scan; both clear voCollection.
        if (tileFbx == null)
        {
            foreach (var g in GetFbxModel().geometries)
            {
                Material[] materials;
                if (g.materialSetById != null && g.materialSetById.TryGetValue("Standard", out materials))
                {
                    if (materials == null)
                    {
                        voCollection = null;
                        Debug.LogError("Error. Mod: {2}, Object: {0}, FbxModel: {1}, Mesh: {3}.\n0 materials assigned to a mesh. This geometry should have been removed during the load process."
                            .Insert(spec, name, spec.GetModInfo() != null ? spec.GetModInfo().folderName : "Vanilla", g.name));
                    }
                    else if (materials.Length > 1)
                    {
                        voCollection = null;
                        if (spec.GetModInfo() != null && !spec.GetModInfo().officialContent)
                        {
                            spec.GetModInfo().AddLoadWarning("Object: {0}, FbxModel: {1}, Mesh: {2}.\nMore than 1 material assigned per mesh. For better performance, divide your meshes so there is a maximum of one material per mesh."
                                .Insert(spec, name, g.name));
                            spec.GetModInfo().unoptimised = true;
                        }
                        Debug.LogWarning("Mod: {2}, Object: {0}, FbxModel: {1}, Mesh: {3}. More than 1 material assigned per mesh. For better performance, divide your meshes so there is a maximum of one material per mesh."
                                .Insert(spec, name, spec.GetModInfo() != null ? spec.GetModInfo().folderName : "Vanilla", g.name));
                        break;
                    }
                }
                
            }
        }
        // Animated objects that are immobile and not animals are forced always visible, a flag
        // GetVO passes to SetCanBeHidden.
        if (defaultAnimation != null || animationsById != null)
        {
            if (spec.immobile != null && spec.animal == null)
            {
                alwaysVisible = true;
            }
        }
        this.spec = spec;
    }

    /// <summary>
    /// Runs once every spec has loaded, so the tile models and multisize setup can be looked up.
    /// </summary>
    private void AfterAllLoad()
    {
        if (tileFbx != null)
        {
            tileFbx.AfterAllLoad(spec);
        }
    }

    /// <summary>
    /// Attaches an FBXData only when the object has none, so repeated calls keep the first.
    /// </summary>
    public override void CreateData(ObjectData o)
    {
        if (o.fbx == null)
        {
            o.fbx = new FBXData();
        }
    }

    private string GetVOID()
    {
        return spec.id;
    }

    /// <summary>
    /// Looks the model up by name on each call; a missing name logs a warning and returns the
    /// grey_fish entry, which must exist in the store.
    /// </summary>
    internal FBXModel GetFbxModel()
    {
        if (tileFbx != null)
        {
            throw new System.Exception("Error: fbxspec.GetFbxModel() should not be called for tileFbx");
        }
        FBXModel model;
        if (Backbone.instance.meshStore.fbxModelById.TryGetValue(name, out model)) {
            return model;
        } else {
            Debug.LogWarning("Missing model " + name + ", using grey fish!");
            return Backbone.instance.meshStore.fbxModelById["grey_fish"];
        }
    }

    public VisualObject GetVO()
    {
        VisualObject vo = Backbone.instance.gameScene.GetInstance(spec);
        // Shadows are switched on first and listed meshes then lose theirs. If the global level
        // plus this spec's level is below 2, all are switched off: 1 + 0 = 1 disables them, while
        // 1 + 1 = 2 keeps them.
        vo.SetShadowsActive(true);
        if (disableShadowMeshes != null) {
            for (int i = 0; i < disableShadowMeshes.Length; i++) {
                vo.DisableShadow(disableShadowMeshes[i]);
            }
        }
        if (GlobalSave.instance.shadowDetailLevel + shadowDetailLevel < 2)
        {
            vo.DisableAllShadows();
        }
        vo.SetCanBeHidden(alwaysVisible, canBeHidden, canBeHidden1stPerson);
        return vo;
    }

    public Vector3 GetCenter()
    {
        return center;
    }

    Vector3 GetModelOffset()
    {
        return modelOffset;
    }

    Vector3 GetScaleVector()
    {
        return scaleVector;
    }

    /// <summary>
    /// Returns the clip mapped to id, or defaultAnimation, possibly null, when the map is null or
    /// lacks id.
    /// </summary>
    internal string GetAnimation(string id)
    {
        NameFrames nameFrame;
        if (animationsById != null && animationsById.TryGetValue(id, out nameFrame))
        {
            return nameFrame.name;
        } else
        {
            return defaultAnimation;
        }
    }

    /// <summary>
    /// Reads the owning spec's fbx component rather than this instance's fields, so it needs spec
    /// set by Load.
    /// </summary>
    internal bool DoesAnimationIdExist(string animationId)
    {
        return spec.fbx.animationsById != null && spec.fbx.animationsById.ContainsKey(animationId);
    }

    private bool AlwaysReloadModel()
    {
        return alwaysReload;
    }

    private Vector3 GetGUIOffset()
    {
        return guiOffset;
    }

    private Vector3 GetGUIRotation()
    {
        return guiRotation;
    }

    private float GetGUIScale()
    {
        return guiScale;
    }

    /// <summary>
    /// Load and GenerateAngleZeroBounds go through this so tiled specs supply their TileFBX
    /// geometry instead of a single model.
    /// </summary>
    internal IGeometryContainer GetGeometryContainer()
    {
        return tileFbx != null ? tileFbx : this;
    }

    /// <summary>
    /// Every branch computes Scale(rotation * vertex + offset, scaleVector), skipping the rotation
    /// when identity, the scale when (1,1,1) and the offset when zero. The first vertex becomes the
    /// centre of a zero-size box and later ones are encapsulated, so the origin is included only if
    /// a vertex lies there.
    /// </summary>
    private void GenerateAngleZeroBounds()
    {
        angleZeroBounds = new Bounds();
        // Shared across all groups, so only the first vertex overall sets the centre; with no
        // vertices at all the box stays the default empty box.
        bool firstVertex = true;
        Quaternion q = Quaternion.identity;
        Vector3 v = Vector3.zero;
        // The scale is this spec's vector for every group; rotation and offset come from each
        // group.
        Vector3 s = GetScaleVector();
        foreach (var geometryGroup in GetGeometryContainer().GetGeometries())
        {
            q = geometryGroup.rotation;
            v = geometryGroup.offset;
            if (q != Quaternion.identity)
            {
                if (s != Utility.vector3One)
                {
                    if (v != default(Vector3))
                    {
                        foreach (Vector3 vertex in geometryGroup.g.vertices)
                        {
                            if (firstVertex)
                            {
                                angleZeroBounds.center = Vector3.Scale(q * vertex + v, s);
                                firstVertex = false;
                            }
                            else
                            {
                                angleZeroBounds.Encapsulate(Vector3.Scale(q * vertex + v, s));
                            }
                        }
                    }
                    else
                    {
                        foreach (Vector3 vertex in geometryGroup.g.vertices)
                        {
                            if (firstVertex)
                            {
                                angleZeroBounds.center = Vector3.Scale(q * vertex, s);
                                firstVertex = false;
                            }
                            else
                            {
                                angleZeroBounds.Encapsulate(Vector3.Scale(q * vertex, s));
                            }
                        }
                    }
                }
                else if(v != default(Vector3))
                {
                    foreach (Vector3 vertex in geometryGroup.g.vertices)
                    {
                        if (firstVertex)
                        {
                            angleZeroBounds.center = (q * vertex) + v;
                            firstVertex = false;
                        }
                        else
                        {
                            angleZeroBounds.Encapsulate((q * vertex) + v);
                        }
                    }
                }
                else
                {
                    foreach (Vector3 vertex in geometryGroup.g.vertices)
                    {
                        if (firstVertex)
                        {
                            angleZeroBounds.center = q * vertex;
                            firstVertex = false;
                        }
                        else
                        {
                            angleZeroBounds.Encapsulate(q * vertex);
                        }
                    }
                }
            }
            else if (s != Utility.vector3One)
            {
                if (v != default(Vector3))
                {
                    foreach (Vector3 vertex in geometryGroup.g.vertices)
                    {
                        if (firstVertex)
                        {
                            // Example: offset (0,1,0), scale (2,2,2), vertices (1,0,0) and
                            // (-1,2,0) map to (2,2,0) and (-2,6,0), giving centre (0,4,0) and size
                            // (4,4,0).
                            angleZeroBounds.center = Vector3.Scale(vertex + v, s);
                            firstVertex = false;
                        }
                        else
                        {
                            angleZeroBounds.Encapsulate(Vector3.Scale(vertex + v, s));
                        }
                    }
                }
                else
                {
                    foreach (Vector3 vertex in geometryGroup.g.vertices)
                    {
                        if (firstVertex)
                        {
                            angleZeroBounds.center = Vector3.Scale(vertex, s);
                            firstVertex = false;
                        }
                        else
                        {
                            angleZeroBounds.Encapsulate(Vector3.Scale(vertex, s));
                        }
                    }
                }
            }
            else if (v != default(Vector3))
            {
                foreach (Vector3 vertex in geometryGroup.g.vertices)
                {
                    if (firstVertex)
                    {
                        angleZeroBounds.center = v + vertex;
                        firstVertex = false;
                    }
                    else
                    {
                        angleZeroBounds.Encapsulate(v + vertex);
                    }
                }
            }
            else
            {
                foreach (Vector3 vertex in geometryGroup.g.vertices)
                {
                    if (firstVertex)
                    {
                        angleZeroBounds.center = vertex;
                        firstVertex = false;
                    }
                    else
                    {
                        angleZeroBounds.Encapsulate(vertex);
                    }
                }
            }
        }
    }

    internal bool HasAnimationsOrMovesConstantly()
    {
        // Also true for contained or free objects, even without any animation.
        return HasAnimations() || spec.contained != null || spec.free != null;
    }

    internal bool HasAnimations()
    {
        // Either a per-id map or a default clip counts, even if the map is empty.
        return animationsById != null || defaultAnimation != null;
    }

    public class SelectionParameters
    {
        public Coord coord;

        public SelectionParameters(Coord c)
        {
            coord = c;
        }
    }

    /// <summary>
    /// Maps each char key to a tile model and angle; the key is passed to the map's CycleCoords and
    /// Count, and the model is repeated at every coord the map yields for it.
    /// </summary>
    public class TileFBX : Dictionary<char, FBXSpec.TileFBX.Tile>, IGeometryContainer
    {
        public class Tile
        {
            public string fbx;
            public int angle;
            public int lightAngle;
        }

        public MapSpec map;
        public FBXSpec fbx;
        /// <summary>
        /// Geometry merged by material in AfterAllLoad; null when not built or when building
        /// failed, and GetGeometries and GetControllerCount then fall back to per-tile models.
        /// </summary>
        List<GeometryGroup> combinedMesh;

        public void AfterAllLoad(ObjectSpec spec)
        {
            // Merging happens only for the original spec of a multisize object without animations.
            if (spec.multisize != null && !spec.fbx.HasAnimations() && spec.multisize.originalMultiSpec == spec)
            {
                try
                {
                    FBXModel lastFBX = null;
                    FBXModel fbxA = null;
                    FBXModel fbxB = null;
                    Dictionary<string, GeometryInfo> materialGeometries = new Dictionary<string, GeometryInfo>();
                    foreach (var height in Keys)
                    {
                        Tile tileData = this[height];
                        if (tileData.fbx != null)
                        {
                            try
                            {
                                // An {alt} name resolves to two models through altA and altB,
                                // while a plain name sets lastFBX and clears fbxA so a stale alt
                                // pair is not reused. A missing model is rethrown with its tile
                                // name; the outer catch logs it and leaves combinedMesh null.
                                if (tileData.fbx.Contains("{alt}"))
                                {
                                    fbxA = Backbone.instance.meshStore.fbxModelById[tileData.fbx.Replace("{alt}", spec.fbx.altA)];
                                    fbxB = Backbone.instance.meshStore.fbxModelById[tileData.fbx.Replace("{alt}", spec.fbx.altB)];
                                }
                                else
                                {
                                    fbxA = null;
                                    lastFBX = Backbone.instance.meshStore.fbxModelById[tileData.fbx];
                                }
                            }
                            catch (KeyNotFoundException)
                            {
                                throw new Exception("fbx/tc3d not found for " + tileData.fbx);
                            }
                            foreach (Coord offset in map.CycleCoords(0, height, null))
                            {
                                if (fbxA != null)
                                {
                                    // Checkerboard choice: coord (3,4) sums to 7, odd, so fbxB;
                                    // (2,4) sums to 6, so fbxA.
                                    lastFBX = Utility.Mod(offset.m + offset.n, 2) == 0 ? fbxA : fbxB;
                                }
                                foreach (var g in lastFBX.geometries)
                                {
                                    // Geometries whose first Standard material has the same name
                                    // go into one GeometryInfo, each placed at its tile coord plus
                                    // the spec's model offset and turned by the tile angle about
                                    // the y axis.
                                    string matKey = GetMatKey(g);
                                    Vector3 modelOffset = offset.ToVector() + fbx.modelOffset;
                                    if (!materialGeometries.ContainsKey(matKey))
                                    {
                                        materialGeometries[matKey] = new GeometryInfo(g, modelOffset, Quaternion.Euler(0, tileData.angle, 0));
                                    }
                                    else
                                    {
                                        materialGeometries[matKey].AddGeometry(g, modelOffset, Quaternion.Euler(0, tileData.angle, 0));
                                    }
                                }
                            }
                        }
                    }
                    combinedMesh = new List<GeometryGroup>();
                    foreach (var materialInfo in materialGeometries.Values)
                    {
                        combinedMesh.Add(new GeometryGroup() { g = materialInfo.CreateGeometry() });
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    combinedMesh = null;
                }
            }
        }

        /// <summary>
        /// Name of the first material in the Standard set; a geometry lacking that set or with an
        /// empty one throws, ending the merge.
        /// </summary>
        private string GetMatKey(Geometry g)
        {
            return g.materialSetById["Standard"][0].name;
        }

        /// <summary>
        /// Accumulates the vertices, uvs, normals and triangles of several geometries into one
        /// mesh; name and material set come from the first geometry added.
        /// </summary>
        private class GeometryInfo
        {
            public string name;
            public Dictionary<string, Material[]> materialSetById;
            public List<Vector3> vertices = new List<Vector3>();
            public List<int> triangles = new List<int>();
            public List<Vector2> uv = new List<Vector2>();
            public List<Vector3> normals = new List<Vector3>();

            public GeometryInfo(Geometry g, Vector3 offset, Quaternion rotation)
            {
                name = g.name;
                // Holds the material set CloneDictionary returns for the first geometry; later
                // geometries add no materials.
                materialSetById = g.materialSetById.CloneDictionary();
                AddGeometry(g, offset, rotation);
            }

            public void AddGeometry(Geometry g, Vector3 offset, Quaternion rotation)
            {
                // Triangle indices are shifted by the vertex count already present, e.g. after 4
                // vertices, index 0 becomes 4. Vertices get rotation then offset, while normals
                // get only the rotation.
                int stride = vertices.Count;
                foreach (var v in g.vertices)
                {
                    vertices.Add(rotation * v + offset);
                }
                uv.AddRange(g.uv);
                if (normals != null)
                {
                    foreach (var normal in g.normals)
                    {
                        normals.Add(rotation * normal);
                    }
                }
                foreach (var t in g.triangles)
                {
                    triangles.Add(t + stride);
                }
            }

            /// <summary>
            /// Builds a new Geometry from arrays of the accumulated lists and the kept material
            /// set.
            /// </summary>
            internal Geometry CreateGeometry()
            {
                return new Geometry()
                {
                    name = name,
                    vertices = vertices.ToArray(),
                    uv = uv.ToArray(),
                    triangles = triangles.ToArray(),
                    normals = normals.ToArray(),
                    materialSetById = materialSetById
                };
            }
        }

        /// <summary>
        /// Builds a new GeometryGroup from each combined group, or else one per geometry per tile
        /// coord with the tile offset and the tile's angle; nothing is cached, so each enumeration
        /// looks the models up again.
        /// </summary>
        public IEnumerable<GeometryGroup> GetGeometries()
        {
            if (combinedMesh != null)
            {
                foreach (var geometryGroup in combinedMesh)
                {
                    yield return new GeometryGroup(geometryGroup);
                }
            }
            else
            {
                FBXModel fbxModel = null;
                FBXModel fbxA = null;
                FBXModel fbxB = null;
                foreach (var height in Keys)
                {
                    Tile tileData = this[height];
                    if (tileData.fbx != null)
                    {
                        try
                        {
                            if (tileData.fbx.Contains("{alt}"))
                            {
                                fbxA = Backbone.instance.meshStore.fbxModelById[tileData.fbx.Replace("{alt}", fbx.altA)];
                                fbxB = Backbone.instance.meshStore.fbxModelById[tileData.fbx.Replace("{alt}", fbx.altB)];
                            }
                            else
                            {
                                fbxA = null;
                                fbxModel = Backbone.instance.meshStore.fbxModelById[tileData.fbx];
                            }
                        }
                        catch (KeyNotFoundException)
                        {
                            throw new Exception("fbx/tc3d not found for " + tileData.fbx);
                        }
                        foreach (Coord offset in this.map.CycleCoords(0, height, null))
                        {
                            if (fbxA != null)
                            {
                                fbxModel = Utility.Mod(offset.m + offset.n, 2) == 0 ? fbxA : fbxB;
                            }
                            foreach (var g in fbxModel.geometries)
                            {
                                yield return new GeometryGroup()
                                {
                                    g = g,
                                    offset = offset.ToVector() + fbx.modelOffset,
                                    angle = tileData.angle
                                };
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches the number of groups GetGeometries yields. A merged mesh counts its groups, and
        /// a plain tile counts geometries times the map's count for its key. Alt tiles sum per
        /// coord, as the two models may differ in geometry count.
        /// </summary>
        internal int GetControllerCount()
        {
            if (combinedMesh != null)
            {
                return combinedMesh.Count;
            }
            FBXModel fbx;
            int count = 0;
            foreach (var height in Keys)
            {
                var tileData = this[height];
                if (tileData.fbx != null)
                {
                    try
                    {
                        if (tileData.fbx.Contains("{alt}"))
                        {
                            FBXModel fbxA = Backbone.instance.meshStore.fbxModelById[tileData.fbx.Replace("{alt}", this.fbx.altA)];
                            FBXModel fbxB = Backbone.instance.meshStore.fbxModelById[tileData.fbx.Replace("{alt}", this.fbx.altB)];
                            foreach (Coord offset in map.CycleCoords(0, height, null))
                            {
                                count += (Utility.Mod(offset.m + offset.n, 2) == 0 ? fbxA : fbxB).geometries.Count;
                            }
                            continue;
                        }
                        fbx = Backbone.instance.meshStore.fbxModelById[tileData.fbx];
                    }
                    catch (KeyNotFoundException)
                    {
                        throw new Exception("Could not find tileFbx model named {0}".Insert(tileData.fbx));
                    }
                    count += fbx.geometries.Count * map.Count(height);
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Chooses the active mesh controllers of a visual object: each mesh entry is a name template
    /// filled from parameters into a regex, with optional chances, incompatibilities and texture
    /// filters.
    /// </summary>
    public class SelectMesh
    {
        public enum ParameterSelection {   CoordMPlusN,  Random}
        public List<string[]> parameters;
        public string[] meshes;
        public Dictionary<string, string> textureFilters;
        public string[] textures;
        public Dictionary<string, int> meshChance;
        public Dictionary<string, string[]> inCompatibleMeshes;
        public HashSet<string> onlyFilterTheseMeshes;

        [JsonIgnore]
        public FBXSpec fbx;

        public void Load()
        {

        }

        /// <summary>
        /// Takes over the pooled lists passed in and returns them to their pools on both paths, so
        /// callers must not use them afterwards. Missing random numbers are padded with zeros up to
        /// the number of mesh entries.
        /// </summary>
        internal void SelectMeshes(VisualObject vo, List<int> parameterNumbers, List<int> randomNumbers = null,
            List<int> randomTextureNumbers = null, ObjectData o = null)
        {
            if (randomNumbers == null)
            {
                randomNumbers = ListPool<int>.GetList();
            }
            while (randomNumbers.Count < meshes.Length)
            {
                randomNumbers.Add(0);
            }
            // With a collection key and a visual object not on a canvas renderer, the collection
            // does the selection instead.
            if (fbx.voCollection != null && !vo.usingCanvasRenderer)
            {
                vo.voCollection.SelectMeshes(vo, this, parameterNumbers, randomNumbers, randomTextureNumbers, o);
                parameterNumbers.ReturnToListPool();
                randomNumbers.ReturnToListPool();
                if (randomTextureNumbers != null)
                {
                    randomTextureNumbers.ReturnToListPool();
                }
                return;
            }

            // Each parameter becomes (?:all|value), with value picked by the caller's number
            // modulo the option count, or the first option when none is given; e.g. options {a,b}
            // and number 3 give (?:all|b).
            string[] search = new string[parameters.Count];
            for (int i = 0; i < parameters.Count; i++)
            {
                if (i >= parameterNumbers.Count)
                {
                    search[i] = "(?:all|" + parameters[i][0] + ")";
                }
                else
                {
                    search[i] = "(?:all|" + parameters[i][Utility.Mod(parameterNumbers[i], parameters[i].Length)] + ")";
                }

            }

            // Every live controller is collected by name and switched off, so only those chosen
            // below end up active; of two controllers with the same name, the later one is kept.
            var meshControllers = new Dictionary<string, MeshController>();
            foreach (var mc in vo.GetComponentsInChildren<MeshController>(true))
            {
                if (!mc.destroyed)
                {
                    meshControllers[mc.name] = mc;
                    mc.gameObject.SetActive(false);
                }
            }

            AutoDictionary<int, List<string>> validMeshControllers = new AutoDictionary<int, List<string>>();
            HashSet<string> compatibilityMeshes = null;
            if (inCompatibleMeshes != null)
            {
                compatibilityMeshes = HashSetPool<string>.GetHashSet();
            }
            for (int i = 0; i < meshes.Length; i++)
            {
                int meshChanceInt;
                // An entry with chance c passes only when its random number is at least 100 - c,
                // e.g. c = 30 needs 70 or more, so a zero-padded number passes only with c of 100
                // or more. Entries without a chance always pass; meshes the object reports hidden
                // are then skipped.
                if (meshChance == null || !meshChance.TryGetValue(meshes[i], out meshChanceInt) || randomNumbers[i] >= 100 - meshChanceInt)
                {
                    if (o == null || vo.usingCanvasRenderer || !o.Get<string, bool>(Events.IsMeshHidden, meshes[i]))
                    { 
                        string[] incompatibilities;
                        // An entry is skipped when one of its incompatible names was chosen
                        // earlier, so entry order decides which of two conflicting meshes wins.
                        if (inCompatibleMeshes == null || !inCompatibleMeshes.TryGetValue(meshes[i], out incompatibilities) || !compatibilityMeshes.ContainsOneOf(incompatibilities))
                        {
                            // The filled template is matched against every controller name; one
                            // match is taken by the random number modulo the match count.
                            var regex = string.Format(meshes[i], search);
                            foreach (var potentialMesh in meshControllers.Keys)
                            {
                                if (System.Text.RegularExpressions.Regex.Match(potentialMesh, regex).Success)
                                {
                                    validMeshControllers[i].Add(potentialMesh);
                                }
                            }
                            var path = validMeshControllers[i][randomNumbers[i] % validMeshControllers[i].Count];
                            MeshController mc = meshControllers[path];
                            mc.gameObject.SetActive(true);
                            if (inCompatibleMeshes != null)
                            {
                                compatibilityMeshes.Add(path);
                            }
                            // Textures are chosen only when both filters and texture numbers are
                            // given, and the chosen mesh must have a filter, or a wrapped
                            // exception names it. A matching texture is picked by the texture
                            // number modulo the match count and applied with the object's pattern
                            // for the mesh.
                            if (textureFilters != null && randomTextureNumbers != null)
                            {
                                string textureFilter;
                                try
                                {
                                    textureFilter = textureFilters[path];
                                }
                                catch (Exception e)
                                {
                                    throw new Exception("Mesh name {0} is not in {1}.fbx.textureFilters".Insert(path, fbx.name), e);
                                }
                                var textureRegex = string.Format(textureFilter, search);
                                var validTextures = new List<string>();
                                foreach (var texture in textures)
                                {
                                    if (System.Text.RegularExpressions.Regex.Match(texture, textureRegex).Success)
                                    {
                                        validTextures.Add(texture);
                                    }
                                }
                                string pattern = null;
                                if (o != null)
                                {
                                    pattern = o.Get<string, string>(Events.GetPatternForMesh, path);
                                }
                                mc.SetDynamicProperties(0, validTextures[randomTextureNumbers[i] % validTextures.Count], pattern, 0);
                            }
                        }
                    }
                }
            }
            // Only names in this set take part in the filtering; every other controller ends up
            // active whatever was matched above.
            if (onlyFilterTheseMeshes != null)
            {
                //Enable meshControllers that are not in onlyFilterTheseMeshes
                foreach (var kvp in meshControllers)
                {
                    if (!onlyFilterTheseMeshes.Contains(kvp.Key))
                    {
                        kvp.Value.gameObject.SetActive(true);
                    }
                }
            }
            if (inCompatibleMeshes != null)
            {
                compatibilityMeshes.ReturnToHashSetPool();
            }
            // Refreshed once, after all activation changes and before the lists go back to their
            // pools.
            vo.RefreshMeshControllers();
            parameterNumbers.ReturnToListPool();
            randomNumbers.ReturnToListPool();
            if (randomTextureNumbers != null)
            {
                randomTextureNumbers.ReturnToListPool();
            }
        }
    }

    public class NameFrames
    {
        /// <summary>
        /// Clip name returned by GetAnimation for an id.
        /// </summary>
        public string name;
        public int frames;
    }

    public class ScaleTransform
    {
        public Vector3 linearTransform;
        public Vector3 constantTransform;
        public Vector3 constantEuler;
    }
}
