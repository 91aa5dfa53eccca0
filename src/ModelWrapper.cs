/*
 * Shows a 3D model inside a UI rect. CreateUI builds a chain of this rect, an "offset"
 * RectTransform and a child holding the VisualObject. The Model overloads reload through
 * ModelInternal only when the cached spec id or drawn object differs, and otherwise just
 * reactivate the model. ModelInternal reads GUI scale, rotation and offset from the spec and marks
 * the layout dirty, so the layout callbacks then size and shift the offset transform to fit the
 * rect. Wriggle and stop calls register the model with, or remove it from, the mesh controller
 * manager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ModelWrapper : UIObject, ILayoutSelfController, ILayoutController {
  /// <summary>
  /// Divisor for basicOffset in layout: an offset of 180 moves the model by one full scaleFactor,
  /// i.e. the smaller side of the rect.
  /// </summary>
  const float OffsetFactor = 180f;
  /// <summary>
  /// Pushes the whole wrapper back 10 units along z when CreateUI runs.
  /// </summary>
  static Vector3 OffsetConstant = new Vector3 (0, 0, -10);

  public VisualObject vo;
  public float modelGuiScale;
  public Vector2 basicOffset;
  /// <summary>
  /// Picks the layer name passed to AssignFBXModel, "UIMaskable" when true and "UI" when false.
  /// </summary>
  bool maskable;

  RectTransform offsetTransform;
  /// <summary>
  /// Id of the spec last loaded by ModelInternal; null forces the next Model call to reload.
  /// </summary>
  string specId;
  /// <summary>
  /// Object last drawn through Model(ObjectData); null forces that overload to reload.
  /// </summary>
  ObjectData currentlyDrawnObject;


  public override void CreateUI () {
    Pivot (UIAnchor.Center);

    rectTransform.anchoredPosition3D = OffsetConstant;

    GameObject offset = new GameObject ();
    offset.name = "offset";
    offsetTransform = offset.AddComponent <RectTransform> ();
    offsetTransform.SetParent (rectTransform);
    offsetTransform.anchoredPosition3D = Vector3.zero;

    var go = new GameObject ();
    go.transform.parent = offsetTransform;
    vo = go.AddComponent <VisualObject> ();
    vo.transform.localPosition = new Vector3 (0, 0, 0);

    // Flattens the model's depth to 5% so it stays thin in front of the UI.
    rectTransform.localScale = new Vector3 (1, 1, .05f);
  }


  public override void Style () {
  }


  /// <summary>
  /// A changed value clears both caches, so the next Model call rebuilds the model with the new
  /// layer; the same value changes nothing.
  /// </summary>
  public ModelWrapper SetMaskable (bool maskable = true) {
    if (this.maskable != maskable) {
      specId = null;
      currentlyDrawnObject = null;
      this.maskable = maskable;
    }
    return this;
  }


  public bool IsMaskable () {
    return maskable;
  }

  
  public ModelWrapper Model (string spec) {
    return Model (Backbone.instance.store.allObjectSpecs [spec]);
  }

  
  /// <summary>
  /// Reloads only when the spec id differs. Afterwards the drawn object is cleared, so a later
  /// Model(ObjectData) call always reloads and applies its own edits.
  /// </summary>
  public ModelWrapper Model (ObjectSpec objectSpec) {
    if (specId != objectSpec.id) {
      ModelInternal (objectSpec);
      objectSpec.Do <VisualObject> (EventsSpec.EditVisualObject, vo);
      currentlyDrawnObject = null;
    } else {
      vo.gameObject.SetActive (true);
    }

    return this;
  }


  public ModelWrapper Model (ObjectData o) {
    // Reloads when no object is cached, when the object differs, or when its spec sets
    // AlwaysReloadModel; EditVisualObject runs before PostEditVisualObject.
    if (currentlyDrawnObject == null || currentlyDrawnObject != o || o.GetSpec ().Get <bool> (EventsSpec.AlwaysReloadModel)) {
      ModelInternal (o.GetSpec ());
      o.Do <VisualObject> (Events.EditVisualObject, vo);
      o.Do <VisualObject> (Events.PostEditVisualObject, vo);
      currentlyDrawnObject = o;
      return this;
    } else {
      vo.gameObject.SetActive (true);
    }

    return this;
  }


  /// <summary>
  /// A multisize spec is swapped for its originalMultiSpec before loading, so its GUI scale,
  /// rotation and offset come from that original. Always returns true.
  /// </summary>
  bool ModelInternal (ObjectSpec objectSpec) {
    if (objectSpec.multisize != null && objectSpec.multisize.originalMultiSpec != null) {
      objectSpec = objectSpec.multisize.originalMultiSpec;
    }

    vo.gameObject.SetActive (true);

    if (objectSpec.fbx != null) {
      vo.AssignFBXModel (objectSpec, maskable ? "UIMaskable" : "UI", true);
      GoToFrameOne (objectSpec);
    } else {
      vo.AssignPrefabModel (objectSpec);
    }

    specId = vo.name = objectSpec.id;
    vo.gameObject.layer = gameObject.layer;
    // Copies the wrapper's layer onto the whole model hierarchy so every part renders on the same
    // layer as the UI.
    vo.gameObject.SetLayerRecursively (gameObject.layer);

    modelGuiScale = objectSpec.Get <float> (EventsSpec.GetGUIScale);
    vo.transform.localEulerAngles = objectSpec.Get <Vector3> (EventsSpec.GetGUIRotation);
    Vector3 offset = objectSpec.Get <Vector3> (EventsSpec.GetGUIOffset);
    basicOffset = new Vector2 (offset.x, offset.y);

    LayoutRebuilder.MarkLayoutForRebuild (this.rectTransform);

    return true;
  }


  public ModelWrapper SetEulerAngles (Vector3 v) {
    vo.transform.localEulerAngles = v;
    return this;
  }


  /// <summary>
  /// Example: a 360x200 rect gives scaleFactor 200. With modelGuiScale 0.5 the offset scale is 100,
  /// and a basicOffset of (18, -9) moves it to (20, -10).
  /// </summary>
  public void SetLayoutHorizontal () {
    float scaleFactor = Mathf.Min (rectTransform.rect.width, rectTransform.rect.height);

    offsetTransform.localScale = modelGuiScale * scaleFactor * Vector3.one;
    vo.transform.localScale = Vector3.one;
    this.offsetTransform.transform.localPosition = basicOffset * scaleFactor / ModelWrapper.OffsetFactor;
  }


  /// <summary>
  /// Repeats SetLayoutHorizontal exactly, so the result is the same whichever layout pass runs
  /// last.
  /// </summary>
  public void SetLayoutVertical () {
    float scaleFactor = Mathf.Min (rectTransform.rect.width, rectTransform.rect.height);

    offsetTransform.localScale = modelGuiScale * scaleFactor * Vector3.one;
    vo.transform.localScale = Vector3.one;
    this.offsetTransform.transform.localPosition = basicOffset * scaleFactor / ModelWrapper.OffsetFactor;
  }


  internal void FadeIn (float d) {
    Backbone.instance.gameScene.fadeManager.FadeIn (vo, d, null);
  }


  internal void FadeOut (float d) {
    Backbone.instance.gameScene.fadeManager.FadeOut (vo, d, null);
  }

  protected override void OnEnable () {
    base.OnEnable ();
    LayoutRebuilder.MarkLayoutForRebuild (this.rectTransform);
  }


  protected override void OnDisable () {
    base.OnDisable ();

    // Unregisters the model that WriggleIfAppropriate may have added.
    if (Backbone.instance != null & vo != null)
      Backbone.instance.meshControllerManager.RemoveVisualObjectUI (vo);
  }


  internal ModelWrapper Desaturate () {
    vo.SwitchToDesaturatedMaterials ();
    return this;
  }


  internal ModelWrapper Resaturate () {
    vo.SwitchToDefaultMaterials (true);
    return this;
  }


  /// <summary>
  /// Plays the default animation only when the spec has an fbx with a default animation and the
  /// loaded model's voId contains that fbx name. Speed defaults to 1, and the animation runs while
  /// the game is paused.
  /// </summary>
  internal void WriggleIfAppropriate () {
    if (vo != null && specId != null) {
      ObjectSpec spec = Backbone.instance.store.allObjectSpecs [specId];
      if (spec.fbx != null) {
        string animationName = spec.fbx.defaultAnimation;
        if (animationName != null && vo.voId.Contains (spec.fbx.name)) {
          float wrigSpeed = spec.GetWithDefault<float> (EventsSpec.GetUIAnimationSpeed, 1f);
          vo.DoAnimation (AnimationData.Create (spec.fbx.GetAnimation (animationName)).Speed (wrigSpeed).IgnorePause ());
          Backbone.instance.meshControllerManager.AddVisualObjectUI (vo);
        }
      }
    }
  }


  internal void StopWrigglingIfAppropriate () {
    if (vo != null) {
      vo.DoAnimation (null);
      Backbone.instance.meshControllerManager.RemoveVisualObjectUI (vo);
    }
  }

    
  /// <summary>
  /// Poses a freshly loaded fbx model on the first frame of its default animation.
  /// </summary>
  void GoToFrameOne (ObjectSpec spec) {
    string animationName = spec.fbx.defaultAnimation;
    if (animationName != null) {
      vo.DoAnimation (AnimationData.Create (spec.fbx.GetAnimation (animationName)).FirstFrame ());
    }
  }

    
  /// <summary>
  /// Hides the model but keeps specId, so a later Model call with the same spec only reactivates
  /// it.
  /// </summary>
  public void Clear () {
    vo.gameObject.SetActive (false);
    Backbone.instance.meshControllerManager.RemoveVisualObjectUI (vo);
  }
}
