/*
 * Represents one placed object's visuals. It either builds child MeshController objects from an
 * FBX spec, a tile FBX or a prefab, or hands the work to a shared VOCollection when one is
 * returned for non-canvas rendering. Most operations, such as animation, material swaps,
 * highlighting, visibility, scaling and shadows, branch on this. When voCollection is set, the
 * call is forwarded with this object as the argument; otherwise the meshControllers array is
 * looped over. An Assign method must run before those calls, because it sets spec and either
 * voCollection or meshControllers. Transform setters store position, rotation and scale in fields
 * and then call PositionUpdated so the collection redraws.
 */
using System.Collections.Generic;
using System.Linq;
using ZalsaRix.Fbx;
using UnityEngine;

public class VisualObject : MonoBehaviour {
  /// <summary>
  /// Child controllers used only when there is no collection. DestroyExistingMeshes nulls the
  /// array, and RefreshMeshControllers rebuilds it from active children.
  /// </summary>
  private MeshController[] meshControllers;
  internal MeshController[] GetMeshControllers() {
    return meshControllers;
  }

  public ObjectSpec spec;
  public HighlightableVOCollection voCollection;
  public VOCollection.Info[] myInfos;
  public Vector3 position;
  public Quaternion rotation;
  public string debugString;
  public bool usingCanvasRenderer;

  private SubCollider _boxCollider;
  /// <summary>
  /// Reading this property adds a SubCollider to this GameObject on first access, so even
  /// GetMaxStickOutXZY creates one.
  /// </summary>
  public SubCollider boxCollider {
    get {
      if (_boxCollider == null) {
        _boxCollider = gameObject.AddComponent<SubCollider>();
      }
      return _boxCollider;
    }
  }

  private AudioSource _audioSource;

  /// <summary>
  /// Built lazily as a child GameObject placed at the spec's center and configured from store
  /// parameters, so spec must already be assigned. playOnAwake is off, so the source only sounds
  /// when PlaySound routes data to it. HasAudioSource checks the backing field to avoid this
  /// creation.
  /// </summary>
  public AudioSource audioSource {
    get {
      if (_audioSource == null) {
        GameObject goAudioSource = new GameObject();
        goAudioSource.name = "AudioSource";
        goAudioSource.transform.SetParent(transform);
        goAudioSource.transform.localPosition = spec.Get<Vector3>(EventsSpec.GetCenter);
        _audioSource = goAudioSource.AddComponent<AudioSource>();
        _audioSource.spatialBlend = Backbone.instance.store.parameters.worldSoundSpatialBlend;
        _audioSource.dopplerLevel = Backbone.instance.store.parameters.worldSoundDopplerLevel;
        _audioSource.minDistance = Backbone.instance.store.parameters.defaultMinDistance;
        _audioSource.maxDistance = Backbone.instance.store.parameters.defaultMaxDistance;
        _audioSource.spread = Backbone.instance.store.parameters.spread;
        _audioSource.playOnAwake = false;
      }
      return _audioSource;
    }
  }

  internal bool HasAudioSource() {
    return _audioSource != null;
  }

  public string voId {
    get {
      return spec.id;
    }
  }
  
  /// <summary>
  /// The collection path always forwards and does not check IsAnimationDisabled, while the direct
  /// path skips every controller when animation is disabled. Exceptions are wrapped with the
  /// object's name and logged, so they do not reach the caller.
  /// </summary>
  public void ManualUpdateAnimated(float timeFactor=1f) {
    try {
      if (voCollection != null) {
        voCollection.UpdateVO(this, timeFactor);
      } else if (meshControllers != null) {
        if (!IsAnimationDisabled()) {
          foreach (MeshController mc in meshControllers) {
            mc.UpdateAnimation(timeFactor);
          }
        }
      } else {
        Debug.LogWarning("Warning: ManualUpdateAnimated() called on {0} but it has no MeshControllers or a VOCollection".Insert(name));
      }
    } catch (System.Exception e) {
      Debug.LogException(new System.Exception("{0} : Error trying to update animation.".Insert(name), e));
    }
  }

  /// <summary>
  /// Approximate extent, compared with minZoomOutHideSize. UpdateColliderBounds sets it, SetSize
  /// rescales it and SetIsGhost forces it to 1000.
  /// </summary>
  public float roughSize;
  public float GetRoughSize() {
    return roughSize;
  }


  /// <summary>
  /// Only the direct path records "fade" in currentShader, which lets a later
  /// SwitchToDefaultMaterials act, since that method returns early while currentShader is null.
  /// </summary>
  internal void SwitchToFadeMaterials(HashSet<FadeManager.MaterialValue> fadeMats) {
    if (voCollection != null) {
      voCollection.SwitchToFadeMaterials(this, fadeMats);
      return;
    } else {
      if (meshControllers == null) {
        return;
      }
      foreach (MeshController mc in meshControllers) {
        mc.SwitchToFadeMaterials(fadeMats);
      }
    }
    currentShader = "fade";
  }

  private ObjectData o;
  /// <summary>
  /// The data object receives animation-finished and size-updated events and drives the custom
  /// collider settings; debugString mirrors its name or is emptied.
  /// </summary>
  public void AssignObjectData(ObjectData o) {
    this.o = o;
    if (o != null) {
      debugString = o.name;
    } else {
      debugString = string.Empty;
    }
  }

  internal ObjectData GetAssignedObjectData() {
    return o;
  }

  private string currentShader;
  /// <summary>
  /// Already desaturated means nothing to do. On the direct path any other active set, such as
  /// fade, is reverted first so the desaturated copies start from default materials. The new
  /// materials are collected in tempMaterials so CleanUpMaterials can destroy them later.
  /// Controllers marked destroyed are skipped.
  /// </summary>
  public void SwitchToDesaturatedMaterials() {
    if (currentShader == "desaturate") {
      return;
    }
    if (voCollection != null) {
      voCollection.SetDesaturated(this, true);
      currentShader = "desaturate";
      return;
    }
    if (meshControllers == null) {
      return;
    }
    if (currentShader != null) {
      SwitchToDefaultMaterials();
    }
    tempMaterials = new HashSet<Material>();
    foreach (MeshController mc in meshControllers) {
      if (!mc.destroyed) {
        mc.SwitchToDesaturatedMaterial(tempMaterials, usingCanvasRenderer);
      }
    }
    currentShader = "desaturate";
  }

  /// <summary>
  /// Collider size times the x scale only, for example size (2,1,4) at scale.x 1.5 gives (3,1.5,6).
  /// </summary>
  internal Vector3 GetMaxStickOutXZY() {
    return boxCollider.size * scale.x;
  }

  /// <summary>
  /// With desaturateOnly, a fade or default state is left untouched. The collection path clears
  /// currentShader unconditionally. The direct path does nothing if no set was switched; otherwise
  /// it restores defaults and then destroys the temporary materials.
  /// </summary>
  public void SwitchToDefaultMaterials(bool desaturateOnly = false) {
    if (desaturateOnly && currentShader != "desaturate") {
      return;
    }
    if (voCollection != null) {
      voCollection.SwitchToDefaultMaterials(this);
      currentShader = null;
      return;
    }
    if (meshControllers == null) {
      return;
    }
    if (currentShader == null) {
      return;
    }
    foreach (MeshController mc in meshControllers) {
      if (!mc.destroyed) {
        mc.SwitchToDefaultMaterials(usingCanvasRenderer);
      }
    }
    CleanUpMaterials();
  }

  /// <summary>
  /// The desaturated materials were created by this object, so they are destroyed here;
  /// currentShader is reset either way.
  /// </summary>
  private void CleanUpMaterials() {
    if (tempMaterials != null) {
      foreach (Material mat in tempMaterials) {
        Destroy(mat);
      }
      tempMaterials = null;
    }
    currentShader = null;
  }

  private HashSet<Material> tempMaterials;
  private string materialSetId;

  /// <summary>
  /// Meshes added through AddExtraMesh, removed and destroyed together by ClearExtraMeshes.
  /// </summary>
  private HashSet<MeshController> extraMeshes;
  /// <summary>
  /// Decides whether the object registers with meshControllerManager;
  /// managedByMeshControllerManager then records that membership, which PositionUpdated reads.
  /// </summary>
  private bool hasAnimationOrMovesConstantly;
  private bool managedByMeshControllerManager;
  private bool animationDisabled;

  /// <summary>
  /// A tile FBX hands off entirely to AssignTileFBXModel. Otherwise old children and temporary
  /// materials are removed first. Non-canvas rendering asks the manager for a collection; if one
  /// comes back, InitVO takes over and no child meshes are made. Otherwise each geometry gets one
  /// controller, with canvas rendering using unit scale instead of the spec's scale vector.
  /// </summary>
  internal void AssignFBXModel(ObjectSpec spec, string materialSetId, bool useCanvasRenderer) {
    this.spec = spec;
    if (spec.fbx.tileFbx != null) {
      AssignTileFBXModel(spec, materialSetId, useCanvasRenderer);
      hasAnimationOrMovesConstantly = spec.fbx.HasAnimationsOrMovesConstantly();
      return;
    }
    this.usingCanvasRenderer = useCanvasRenderer;
    this.materialSetId = materialSetId;
    DestroyExistingMeshes();
    CleanUpMaterials();

    hasAnimationOrMovesConstantly = spec.fbx.HasAnimationsOrMovesConstantly();

    if (!usingCanvasRenderer) {
      voCollection = Backbone.instance.gameScene.voCollectionManager.GetCollection(spec);
      myInfos = new VOCollection.Info[3];
    }

    if (voCollection != null) {
      voCollection.InitVO(this, materialSetId);
      return;
    }

    FBXModel fbxModel = spec.fbx.GetFbxModel();

    meshControllers = new MeshController[fbxModel.geometries.Count];
    for (int i = 0; i < fbxModel.geometries.Count; i++) {
      meshControllers[i] = CreateSubMesh(fbxModel.geometries[i], spec.Get<Vector3>(EventsSpec.GetModelOffset), usingCanvasRenderer ? Vector3.one : spec.Get<Vector3>(EventsSpec.GetScaleVector), usingCanvasRenderer, materialSetId);
      meshControllers[i].OnAnimationFinished += OnAnimationFinished;
    }
  }

  /// <summary>
  /// Only non-canvas objects that animate or move constantly are registered; the flag set here
  /// makes PositionUpdated leave redraws to the manager.
  /// </summary>
  public void AddToVisualObjectManagerIfAppropriate() {
    if (!usingCanvasRenderer && hasAnimationOrMovesConstantly) {
      Backbone.instance.meshControllerManager.AddVisualObject(this);
      managedByMeshControllerManager = true;
    }
  }

  public void RemoveFromVisualObjectManagerIfAppropriate() {
    if (!usingCanvasRenderer && hasAnimationOrMovesConstantly) {
      Backbone.instance.meshControllerManager.RemoveVisualObject(this);
      managedByMeshControllerManager = false;
    }
  }

  /// <summary>
  /// Each tile entry becomes a controller with its own offset and unit scale. The entry's rotation
  /// is applied on top of the controller's existing local rotation. The array is sized by
  /// GetControllerCount and filled by index k in enumeration order.
  /// </summary>
  internal void AssignTileFBXModel(ObjectSpec spec, string materialSetId, bool useCanvasRenderer) {
    if (!useCanvasRenderer) {
      voCollection = Backbone.instance.gameScene.voCollectionManager.GetCollection(spec);
      myInfos = new VOCollection.Info[3];
    }

    if (voCollection != null) {
      voCollection.InitVO(this, materialSetId);
      return;
    }
    var tileFbx = spec.fbx.tileFbx;

    usingCanvasRenderer = useCanvasRenderer;
    DestroyExistingMeshes();
    CleanUpMaterials();

    meshControllers = new MeshController[tileFbx.GetControllerCount()];
    int k = 0;
    foreach (var pair in tileFbx.GetGeometries()) {
      meshControllers[k] = CreateSubMesh(
        pair.g,
        pair.offset,
        Vector3.one,
        useCanvasRenderer,
        materialSetId
      );
      meshControllers[k].transform.localRotation = pair.rotation * meshControllers[k].transform.localRotation;
      meshControllers[k].OnAnimationFinished += OnAnimationFinished;
      k++;
    }
  }

  /// <summary>
  /// Copies made by DuplicateMeshes, so ClearDuplicates can destroy them without touching original
  /// meshes.
  /// </summary>
  private HashSet<MeshController> duplicateMeshes = new HashSet<MeshController>();
  /// <summary>
  /// Places copies of the named meshes, or of every geometry when meshNames is null, at positions
  /// given as [x, y, z, yaw]. Copies are named meshName plus index. With countFirst, upTo 3 renames
  /// the original to X0 at positions[0] and creates X1 and X2. Without it, upTo becomes 2, the
  /// original stays as is, and X0 and X1 are created, so three show in both cases. Indexed meshes
  /// at or past upTo are destroyed, so a smaller upTo shrinks the set.
  /// </summary>
  internal void DuplicateMeshes(string[] meshNames, float[][] positions, int upTo, bool countFirst) {
    if (spec.fbx == null) {
      Debug.LogWarning("Warning, " + voId + ": DuplicateMeshes doesn't work with non-fbx models.");
      return;
    }
    if (voCollection != null) {
      voCollection.DuplicateMeshes(this, meshNames, positions, upTo, countFirst);
      PositionUpdated();
      return;
    }
    if (!countFirst) {
      upTo--;
    }
    FBXModel fbxModel = spec.fbx.GetFbxModel();
    if (meshNames == null) {
      meshNames = new string[fbxModel.geometries.Count];
      for (int i = 0; i < meshNames.Length; i++) {
        meshNames[i] = fbxModel.geometries[i].name;
      }
    }
    int n;
    for (n = 0; n < positions.Length; n++) {
      bool found = false;
      foreach (MeshController mc in meshControllers) {
        foreach (string meshName in meshNames) {
          if (mc.name == meshName + n) {
            found = true;
            if (n < upTo) {
              if (n >= positions.Length) {
                break;
              }
              // Only yaw is taken from the fourth value; x and z rotation are zero.
              mc.transform.localPosition = new Vector3(positions[n][0], positions[n][1], positions[n][2]);
              mc.transform.localEulerAngles = new Vector3(0, positions[n][3]);
            } else {
              duplicateMeshes.Remove(mc);
              DestroyImmediate(mc.gameObject);
              RefreshMeshControllers();
            }
            break;
          }
        }
        // Renaming the original to index 0 lets later calls find it by name like any copy.
        if (countFirst && n == 0 && meshNames.Contains(mc.name)) {
          mc.gameObject.name = mc.gameObject.name + n;
          mc.transform.localPosition = new Vector3(positions[0][0], positions[0][1], positions[0][2]);
          mc.transform.localEulerAngles = new Vector3(0, positions[0][3]);
          found = true;
        }
      }
      if (!found) {
        if (n >= upTo || n >= positions.Length) {
          break;
        }
        foreach (Geometry geom in fbxModel.geometries) {
          if (meshNames.Contains(geom.name)) {
            var mc = CreateSubMesh(
              geom,
              spec.Get<Vector3>(EventsSpec.GetModelOffset),
              spec.Get<Vector3>(EventsSpec.GetScaleVector),
              usingCanvasRenderer,
              materialSetId
            );
            // Copies are created without shadows.
            mc.SetShadowsActive(false);
            mc.gameObject.name = mc.gameObject.name + n;
            mc.transform.localPosition = new Vector3(positions[n][0], positions[n][1], positions[n][2]);
            mc.transform.localEulerAngles = new Vector3(0, positions[n][3]);
            mc.OnAnimationFinished += OnAnimationFinished;
            duplicateMeshes.Add(mc);
          }
        }
      }
    }
    RefreshMeshControllers();
    // The controller list is rebuilt now and again one frame later.
    Backbone.instance.StartCoroutine(Utility.DoInOneFrame(()=>RefreshMeshControllers()));
  }

  public bool alwaysVisible;
  public bool canBeHiddenIfZoomedOut;
  public bool canBeHidden1stPerson;

  internal void SetCanBeHidden(bool alwaysVisible, bool canBeHiddenIfZoomedOut, bool canBeHidden1stPerson) {
    this.alwaysVisible = alwaysVisible;
    this.canBeHiddenIfZoomedOut = canBeHiddenIfZoomedOut;
    this.canBeHidden1stPerson = canBeHidden1stPerson;
  }

  /// <summary>
  /// Only tracked copies are removed; an original renamed by countFirst keeps its indexed name.
  /// </summary>
  internal void ClearDuplicates() {
    foreach (var dup in duplicateMeshes) {
      DestroyImmediate(dup.gameObject);
    }
    duplicateMeshes.Clear();
    RefreshMeshControllers();
  }

  /// <summary>
  /// Ignored when no data object is assigned.
  /// </summary>
  private void OnAnimationFinished() {
    if (o != null) {
      o.Do(Events.OnAnimationFinished);
    }
  }

  /// <summary>
  /// A prefab is always treated as canvas rendering, so it never gets a collection and
  /// UpdateColliderBounds stops before measuring it. The prefab's local scale is captured before
  /// SetParent and restored afterwards. Each MeshRenderer gets a controller, and the array then
  /// includes inactive children.
  /// </summary>
  internal void AssignPrefabModel(ObjectSpec spec) {
    usingCanvasRenderer = true;
    DestroyExistingMeshes();
    CleanUpMaterials();

    this.spec = spec;
    name = spec.id;
    GameObject prefabGameObject = Backbone.instance.resourceManager.CreatePrefabGameObject(spec.prefab.name);
    Vector3 localScale = prefabGameObject.transform.localScale;
    prefabGameObject.transform.SetParent(this.transform);
    prefabGameObject.transform.localPosition = Vector3.zero;
    prefabGameObject.transform.localEulerAngles = Vector3.zero;
    prefabGameObject.transform.localScale = localScale;
    foreach (MeshRenderer mr in prefabGameObject.GetComponentsInChildren<MeshRenderer>()) {
      MeshController mc = mr.gameObject.AddComponent<MeshController>();
      mc.SetupPrefab();
      mc.SetVisualObject(this);
    }
    meshControllers = GetComponentsInChildren<MeshController>(true);
  }

  internal void SetupPrefab() {
    meshControllers = GetComponentsInChildren<MeshController>(true);
  }

  /// <summary>
  /// Three sources in priority order. First, custom colliders from the data object: the first
  /// bounds go to the root collider and the rest to new child SubCollider objects. Second, for a
  /// collection, the spec's angle-zero bounds. Third, on the direct path, the combined bounds of
  /// the child meshes.
  /// </summary>
  public void UpdateColliderBounds() {
    if (o != null && o.Get<bool>(Events.HasCustomColliders)) {
      // GetComponentsInChildren also returns the root's own collider, which is kept and reused.
      foreach (var sc in transform.GetComponentsInChildren<SubCollider>()) {
        if (sc.gameObject != this.gameObject) {
          Destroy(sc.gameObject);
        }
      }
      bool first = true;
      foreach (var bounds in o.Get<IEnumerable<Bounds>>(Events.CycleCustomColliders)) {
        if (first) {
          boxCollider.enabled = true;
          boxCollider.SetBounds(bounds);
          first = false;
        } else {
          GameObject goCollider = new GameObject();
          var myBoxCollider = goCollider.AddComponent<SubCollider>();
          goCollider.name = "SubCollider";
          goCollider.transform.parent = transform;
          goCollider.transform.localPosition = Vector3.zero;
          goCollider.transform.localEulerAngles = Vector3.zero;
          myBoxCollider.SetBounds(bounds);
        }
      }
      return;
    } else if (voCollection != null) {
      if (spec.fbx != null) {
        Bounds b = spec.fbx.angleZeroBounds;
        this.boxCollider.enabled = true;
        this.boxCollider.center = b.center;
        this.boxCollider.size = b.size;
        // The scale vector multiplies center and size componentwise, then the center vector is
        // added. For example, center (0,1,0) and size (2,2,2) with (1,0.5,1) and (0,0.2,0) become
        // center (0,0.7,0) and size (2,1,2).
        if (o != null && o.GetSpec().fbx != null && (o.GetSpec().fbx.adjustColliderByVector != default(Vector3) || o.GetSpec().fbx.adjustColliderCenterByVector != default(Vector3))) {
          Vector3 center = this.boxCollider.center;
          Vector3 size = this.boxCollider.size;
          if (o.GetSpec().fbx.adjustColliderByVector != default(Vector3)) {
            center.Scale(o.GetSpec().fbx.adjustColliderByVector);
            size.Scale(o.GetSpec().fbx.adjustColliderByVector);
          }
          if (o.GetSpec().fbx.adjustColliderCenterByVector != default(Vector3)) {
            center += o.GetSpec().fbx.adjustColliderCenterByVector;
          }
          boxCollider.center = center;
          boxCollider.size = size;
        }
        // A nonzero manualRoughSize wins; otherwise the size's diagonal is used, raised to at
        // least minZoomOutHideSize.
        if (spec.fbx.manualRoughSize != 0) {
          roughSize = spec.fbx.manualRoughSize;
        } else {
          roughSize = Mathf.Max(boxCollider.size.magnitude, Parameters.values.minZoomOutHideSize);
        }
      }
      return;
    }
    if (meshControllers == null || meshControllers.Length == 0) {
      return;
    }
    if (usingCanvasRenderer) {
      return;
    }
    // Scale and rotation are cleared while measuring, so the world-space mesh bounds come out
    // unrotated and unscaled; both are restored after.
    Vector3 originalScale = transform.localScale;
    Vector3 originalEulerAngles = transform.eulerAngles;

    transform.localScale = Vector3.one;
    transform.eulerAngles = Vector3.zero;

    // Starts from the first controller's bounds whatever its state, then grows to cover each
    // active, non-destroyed controller.
    Bounds bounds2 = meshControllers[0].GetBounds();
    foreach (MeshController mc in meshControllers) {
      if (!mc.destroyed && mc.gameObject.activeInHierarchy) {
        Bounds b2 = mc.GetBounds();
        bounds2.Encapsulate(b2);
      }
    }

    boxCollider.enabled = true;
    boxCollider.center = Quaternion.Inverse(transform.localRotation) * (bounds2.center - transform.position);
    // Rotating a size vector can make components negative, so each one is made absolute.
    Vector3 quatBoundsSize = Quaternion.Inverse(transform.localRotation) * bounds2.size;
    quatBoundsSize.x = Mathf.Abs(quatBoundsSize.x);
    quatBoundsSize.y = Mathf.Abs(quatBoundsSize.y);
    quatBoundsSize.z = Mathf.Abs(quatBoundsSize.z);
    boxCollider.size = quatBoundsSize;

    transform.localScale = originalScale;
    transform.eulerAngles = originalEulerAngles;

    // Uses the size before the painting and vector adjustments below.
    roughSize = Mathf.Max(quatBoundsSize.magnitude, Parameters.values.minZoomOutHideSize);
    if (o != null && o.GetSpec().fbx != null && o.GetSpec().fbx.adjustColliderForPaintingUnder) {
      // Lifts the collider bottom to local y 0.25 while keeping the top. Center y 1 with size y 2
      // gives bottom 0, so size y becomes 1.75 and center y 1.125, and the top stays at 2. X and Z
      // then shrink by 0.45 each.
      float bottom = boxCollider.center.y - boxCollider.size.y / 2;
      float distanceToBottomOfPainting = 0.25f - bottom;
      boxCollider.size = boxCollider.size.SetY(boxCollider.size.y - distanceToBottomOfPainting);
      boxCollider.center = boxCollider.center.SetY(boxCollider.center.y + distanceToBottomOfPainting / 2);
      boxCollider.size = boxCollider.size.SetX(boxCollider.size.x - 0.45f).SetZ(boxCollider.size.z - 0.45f);
    }
    // Here only the scale vector is applied; the center offset vector is used only in the
    // collection branch above.
    if (o != null && o.GetSpec().fbx != null && (o.GetSpec().fbx.adjustColliderByVector != default(Vector3))) {
      Vector3 center = this.boxCollider.center;
      Vector3 size = this.boxCollider.size;
      center.Scale(o.GetSpec().fbx.adjustColliderByVector);
      size.Scale(o.GetSpec().fbx.adjustColliderByVector);
      boxCollider.center = center;
      boxCollider.size = size;
    }
  }

  /// <summary>
  /// A missing material set is logged before the lookup. The new GameObject is parented to this
  /// transform through the object initializer.
  /// </summary>
  private MeshController CreateSubMesh(Geometry g, Vector3 modelOffset, Vector3 scaleVector, bool useCanvasRenderer, string materialSetId) {
    if (!g.materialSetById.ContainsKey(materialSetId)) {
      Debug.LogError("Error: materialSetId {0} not in geometry {1} material sets.".Insert(materialSetId, g.name));
    }
    GameObject go = new GameObject {
      transform = {parent = transform}
    };
    MeshController mc = go.AddComponent<MeshController>();
    mc.SetVisualObject(this);
    mc.AssignMeshData(g, modelOffset, scaleVector, useCanvasRenderer, g.materialSetById[materialSetId]);
    return mc;
  }

  /// <summary>
  /// After dispatch the data has been returned to its pool.
  /// </summary>
  internal void DoAnimation(AnimationData animationData) {
    if (voCollection != null) {
      voCollection.DoAnimation(this, animationData);
    } else {
      for (int i = 0; i < meshControllers.Length; i++) {
        meshControllers[i].DoAnimation(animationData);
      }
    }
    if (animationData != null) {
      animationData.ReturnToPool();
    }
  }

  internal void SetIsGhost() {
    roughSize = 1000;
  }

  public Vector3 scale = new Vector3(1, 1, 1);

  /// <summary>
  /// The uniform path divides out the old scale and multiplies by the new one. roughSize 4 at
  /// scale.x 2 resized to 3 gives 4 / 2 * 3 = 6. Named meshes are scaled per controller, followed
  /// by a collider recompute, or passed to the collection with a forced redraw. The event is queued
  /// on the model thread with o captured first, so a later AssignObjectData does not change the
  /// target.
  /// </summary>
  internal void SetSize(float size, string[] scaleTheseMeshes, FBXSpec.ScaleTransform scaleTransform) {
    if (scaleTheseMeshes == null) {
      roughSize /= scale.x;
      scale = Vector3.one * size;
      transform.localScale = scale;
      roughSize *= size;
      PositionUpdated();
    } else {
      if (voCollection != null) {
        voCollection.SetSpecialScaling(this, size, scaleTheseMeshes, scaleTransform);
        PositionUpdated(false, true);
      } else {
        foreach (string meshName in scaleTheseMeshes) {
          for (int i = 0; i < meshControllers.Length; i++) {
            if (meshControllers[i].name == meshName) {
              meshControllers[i].SetSize(size);
              if (scaleTransform != null) {
                meshControllers[i].SetScaleTransform(scaleTransform, size);
              }
            }
          }
        }
        UpdateColliderBounds();
      }
    }
    
    var cachedO = o;
    if (cachedO != null && cachedO.isAlive) {
      ModelThread.Do(() => {
        cachedO.Do(Events.SizeUpdated);
      });
    }
  }

  public bool dirtynessNotZero;
  /// <summary>
  /// Collection objects ignore dirtyness; otherwise the flag records whether the value is nonzero.
  /// </summary>
  internal void SetDirtyness(float dirtyness) {
    if (voCollection != null) {
      return;
    }
    if (dirtyness != 0) {
      dirtynessNotZero = true;
    } else {
      dirtynessNotZero = false;
    }
    for (int i = 0; i < meshControllers.Length; i++) {
      meshControllers[i].SetDirtyness(dirtyness);
    }
  }

  /// <summary>
  /// Destroy is deferred, so controllers are marked destroyed first, and loops that check
  /// mc.destroyed skip them meanwhile. Every child is removed, including colliders and the audio
  /// source.
  /// </summary>
  private void DestroyExistingMeshes() {
    foreach (Transform t in transform) {
      var mc = t.GetComponent<MeshController>();
      if (mc != null) {
        mc.destroyed = true;
      }
      Destroy(t.gameObject);
    }
    meshControllers = null;
  }

  internal void SetDynamicProperties(float hueShift, string mainTexture, string patternTexture, float desaturation = 0f) {
    if (voCollection != null) {
      // A null predicate is passed so the collection applies the properties to every geometry.
      voCollection.SetDynamicPropertiesIfGeometryNameSatisfies(this, null, hueShift, mainTexture, patternTexture, desaturation);
    } else {
      foreach (MeshController mc in meshControllers) {
        if (!mc.destroyed) {
          mc.SetDynamicProperties(hueShift, mainTexture, patternTexture, desaturation);
        }
      }
    }
  }

  internal void SetDynamicPropertiesIfGeometryNameSatisfies(System.Func<string, bool> satisfies, int hueShift = 0, string texture = null, string patternTexture = null, float desaturation = 0) {
    if (voCollection != null) {
      voCollection.SetDynamicPropertiesIfGeometryNameSatisfies(this, satisfies, hueShift, texture, patternTexture, desaturation);
    } else {
      foreach (MeshController mc in GetMeshControllers()) {
        // The predicate is tested against each controller's GameObject name.
        if (satisfies (mc.name)) {
          mc.SetDynamicProperties(0, texture, patternTexture, desaturation);
        }
      }
    }
  }

  /// <summary>
  /// Matches controllers by exact name; collection objects are left unchanged.
  /// </summary>
  internal void DisableShadow(string v) {
    if (voCollection != null) {
      return;
    }
    for (int i = 0; i < meshControllers.Length; i++) {
      if (meshControllers[i].name == v) {
        meshControllers[i].meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
      }
    }
  }

  internal void DisableAllShadows() {
    if (voCollection != null) {
      return;
    }
    for (int i = 0; i < meshControllers.Length; i++) {
      meshControllers[i].meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    }
  }

  internal void PlaySound(SoundData data) {
    // Looping sounds always play; others only when the listener is within maxDistance, compared
    // squared so no square root is needed. Reading audioSource creates it if needed.
    if (data.loop || (transform.position - Backbone.instance.worldCamera.cameraListener.transform.position).sqrMagnitude <= audioSource.maxDistance * audioSource.maxDistance) {
      data.Type("atmosphereVolume");
      Backbone.instance.soundManager.PlaySoundAtSource(data, audioSource);
    }
  }

  /// <summary>
  /// A null coord places the object at the origin. Height is multiplied by 0.35 for Y, so height 2
  /// gives y 0.7, and angle is yaw in degrees.
  /// </summary>
  public static VisualObject CreateVOAt(ObjectSpec spec, Coord c = null, int angle = 0, float height = 0) {
    var vo = spec.Get<VisualObject>(EventsSpec.CreateVO);
    vo.gameObject.SetActive(true);
    vo.SetPositionAndAngles(c == null ? Vector3.zero : c.ToVector().SetY(height*0.35f), new Vector3(0, angle, 0));
    spec.Do(EventsSpec.EditVisualObject, vo);
    return vo;
  }

  public static VisualObject CreateVO(ObjectSpec spec) {
    var vo = spec.Get<VisualObject>(EventsSpec.CreateVO);
    spec.Do(EventsSpec.EditVisualObject, vo);
    return vo;
  }

  public bool Matches(ObjectSpec spec) {
    return spec.Get<string>(EventsSpec.GetVOID) == voId;
  }

  internal void SetShadowsActive(bool value) {
    if (voCollection != null) {
      return;
    }
    foreach (MeshController msh in meshControllers) {
      msh.SetShadowsActive(value);
    }
  }

  /// <summary>
  /// Returns the first controller, or null when the array is empty.
  /// </summary>
  internal MeshController GetMesh() {
    foreach (MeshController msh in meshControllers) {
      return msh;
    }
    return null;
  }

  /// <summary>
  /// Defers Show to the render thread; HideModelThread does the same for Hide.
  /// </summary>
  internal void ShowModelThread() {
    RenderThread.Do(() => {
      Show();
    });
  }

  internal void HideModelThread() {
    RenderThread.Do(() => {
      Hide();
    });
  }

  internal void Show() {
    gameObject.SetActive(true);
    if (voCollection != null) {
      voCollection.UpdateVO(this);
    }
  }

  internal void Hide() {
    // The collection is told only while the object is active, so a repeated Hide does not hide it
    // twice.
    if (voCollection != null && gameObject.activeSelf) {
      voCollection.HideVO(this);
    }
    gameObject.SetActive(false);
  }

  public void RefreshMeshControllers() {
    // Inactive children are excluded, unlike AssignPrefabModel and SetupPrefab.
    meshControllers = GetComponentsInChildren<MeshController>(false);
  }

  public void Recycle() {
    Backbone.instance.gameScene.RecycleMono(this);
  }

  public void AddExtraMesh(MeshController mc) {
    if (extraMeshes == null) {
      extraMeshes = new HashSet<MeshController>();
    }
    extraMeshes.Add(mc);
  }

  public void ClearExtraMeshes() {
    if (extraMeshes != null) {
      // Extra meshes are removed from the array before being marked destroyed and destroyed.
      meshControllers = meshControllers.ToList().Where(mc => !extraMeshes.Contains(mc)).ToArray();
      foreach (var mc in extraMeshes) {
        mc.destroyed = true;
        Destroy(mc.gameObject);
      }
      extraMeshes = null;
    }
  }

  void OnDestroy() {
    if (Backbone.instance != null) {
      // The check covers the case where Backbone.instance is null when this object is destroyed.
      Backbone.instance.meshControllerManager.RemoveVisualObject(this);
    }
  }

  public override string ToString() {
    return name;
  }

  private bool onScreen = true;
  /// <summary>
  /// Acts only on a change. The direct path toggles renderers, not GameObjects, so the objects stay
  /// active.
  /// </summary>
  public void SetOnScreen(bool v) {
    if (onScreen != v) {
      if (voCollection != null) {
        if (v) {
          voCollection.UpdateVO(this);
        } else {
          voCollection.HideVO(this);
        }
      } else if (meshControllers != null) {
        foreach (MeshController mc in meshControllers) {
          if (!mc.destroyed) {
            if (mc.meshRenderer != null) {
              mc.meshRenderer.enabled = v;
            }
          }
        }
      }
    }
    onScreen = v;
  }

  public bool IsOnScreen() {
    return onScreen;
  }
  
  public bool IsAnimationDisabled() {
    return animationDisabled;
  }

  public void SetAnimationDisabled(bool value) {
    animationDisabled = value;
  }

  /// <summary>
  /// Collection redraws are skipped while the manager drives this object, unless drawInstantly asks
  /// for one now.
  /// </summary>
  internal void PositionUpdated(bool drawInstantly = false, bool forceDraw = false) {
    if (voCollection != null && (!managedByMeshControllerManager || drawInstantly)) {
      voCollection.UpdateVO(this, 1, forceDraw, true);
    }
  }

  internal void PulledFromMonoPoolForReuse() {
    if (voCollection != null) {
      voCollection.AddVO(this);
    }
  }

  internal void Highlight(int n) {
    if (voCollection != null) {
      voCollection.HighlightVO(this, n);
      return;
    }
    // The whole hierarchy moves to a numbered outline layer, for example n 2 gives "Outline2";
    // Unhighlight puts it back on Default.
    gameObject.SetLayerRecursively(LayerMask.NameToLayer("Outline" + n));
  }

  internal void Unhighlight() {
    if (voCollection != null) {
      voCollection.UnhighlightVO(this);
      return;
    }
    gameObject.SetLayerRecursively(LayerMask.NameToLayer("Default"));
  }

  /// <summary>
  /// dontUpdatePosition lets a caller set several values and trigger one redraw afterwards.
  /// </summary>
  internal void SetPosition(Vector3 pos, bool dontUpdatePosition = false) {
    position = pos;
    transform.position = position;
    if (!dontUpdatePosition) {
      PositionUpdated();
    }
  }

  internal void SetEulerAngles(Vector3 eulerAngles, bool dontUpdatePosition = false) {
    rotation = Quaternion.Euler(eulerAngles);
    transform.rotation = rotation;
    if (!dontUpdatePosition) {
      PositionUpdated();
    }
  }

  /// <summary>
  /// Unlike the other setters, this one always triggers PositionUpdated.
  /// </summary>
  internal void SetRotation(Quaternion rotation) {
    this.rotation = rotation;
    transform.rotation = this.rotation;
    PositionUpdated();
  }

  internal void SetScale(Vector3 scale, bool drawInstantly = false, bool dontUpdatePosition = false) {
    this.scale = scale;
    transform.localScale = this.scale;
    if (!dontUpdatePosition) {
      PositionUpdated(drawInstantly);
    }
  }

  /// <summary>
  /// Also activates the GameObject, which CreateVOAt relies on for placement.
  /// </summary>
  internal void SetPositionAndAngles(Vector3 pos, Vector3 eulerAngles, bool dontUpdatePosition = false) {
    gameObject.SetActive(true);
    position = pos;
    transform.position = position;
    rotation = Quaternion.Euler(eulerAngles);
    transform.rotation = rotation;
    if (!dontUpdatePosition) {
      PositionUpdated();
    }
  }

  internal bool IsHasAnimationOrMovesConstantly() {
    return hasAnimationOrMovesConstantly;
  }
}
