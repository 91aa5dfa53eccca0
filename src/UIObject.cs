using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Base of every code-built widget. UIKit.CreateUI adds it to a new GameObject and calls CreateUI,
/// which builds the children with OpenStyle/Add/Finish. Finish runs Style while the styles that
/// were open at Add are still open, then hands back the parent so the chain goes on there.
/// The chainable setters live in UIObjectExtensions so that they return the caller's own type; the
/// protected copies here serve calls made inside a widget, where an extension method has no
/// receiver.
/// </summary>
public class UIObject : UIBehaviour {
	public string id;
	public string soundId;

	UIObject parent;
	float widthToHeight;
	// A width and a height set while that axis stretches (0: none), kept as the parent resizes.
	float[] stretchedSize = new float[2];

	public RectTransform rectTransform {
		get { return this.GetRectTransform(); }
	}

	/// <summary>
	/// The innermost open style. Reading it resets UIKit's fallback counter, so each property read
	/// through it starts its fallback at the next style out.
	/// </summary>
	public Style style {
		get { return UIKit.GetFirstStyle(); }
	}

	protected Backbone backbone {
		get { return Backbone.instance; }
	}

	/// <summary>
	/// The components below are added on first use.
	/// </summary>
	public CanvasGroup canvasGroup {
		get { return GetOrAddComponent<CanvasGroup>(); }
	}

	public ContentSizeFitter contentSizeFitter {
		get { return GetOrAddComponent<ContentSizeFitter>(); }
	}

	public LayoutElement layoutElement {
		get { return GetOrAddComponent<LayoutElement>(); }
	}

	T GetOrAddComponent<T>() where T : Component {
		T component = GetComponent<T>();
		if (component == null) {
			component = gameObject.AddComponent<T>();
		}
		return component;
	}

	public bool DoesCanvasGroupAlreadyExist() {
		return GetComponent<CanvasGroup>() != null;
	}

	/// <summary>
	/// A widget takes a share of a layout group's spare room both ways until Width, Height,
	/// Flexible... or DontExpand say otherwise.
	/// </summary>
	protected override void Awake() {
		layoutElement.flexibleWidth = 1f;
		layoutElement.flexibleHeight = 1f;
	}

	/// <summary>
	/// A layout group that set up no ContentSizeFitter of its own, and is not laid out by a parent
	/// group, fits its content on each axis its anchors pin to one place; on a stretched axis it
	/// follows its parent.
	/// </summary>
	protected override void Start() {
		if (GetComponent<LayoutGroup>() == null || GetComponent<ContentSizeFitter>() != null || transform.parent.GetComponent<LayoutGroup>() != null) {
			return;
		}
		RectTransform rt = rectTransform;
		if (rt.anchorMin.x == rt.anchorMax.x) {
			contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		}
		if (rt.anchorMin.y == rt.anchorMax.y) {
			contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		}
	}

	public virtual void CreateUI() {
	}

	public virtual void Style() {
	}

	public virtual void Dismiss() {
	}

	public T Add<T>(string id = null) where T : UIObject {
		T child = UIKit.CreateUI<T>(rectTransform, id);
		child.parent = this;
		return child;
	}

	public T Add<T>(out T child, string id = null) where T : UIObject {
		child = Add<T>(id);
		return child;
	}

	/// <summary>
	/// A plain background child, coloured by the open style.
	/// </summary>
	public BackgroundImage Add() {
		return Add<BackgroundImage>();
	}

	/// <summary>
	/// Takes the sound id from the style unless SoundId set one, styles this object and returns
	/// the object it was added to (null for one made by UIKit.CreateUI directly).
	/// </summary>
	public UIObject Finish() {
		if (soundId == null) {
			soundId = style.soundId;
		}
		Style();
		return parent;
	}

	public UIObject OpenStyle(string styleName) {
		UIKit.OpenStyle(styleName);
		return this;
	}

	public UIObject CloseStyle() {
		UIKit.CloseStyle();
		return this;
	}

	public UIObject AddComponent<T>() where T : Component {
		gameObject.AddComponent<T>();
		return this;
	}

	public UIObject AddComponent<T>(out T component) where T : Component {
		component = gameObject.AddComponent<T>();
		return this;
	}

	internal void SetWidthToHeight(float ratio) {
		widthToHeight = ratio;
		OnRectTransformDimensionsChange();
	}

	internal void SetStretchedSize(int axis, float size) {
		stretchedSize[axis] = Stretches(axis) ? size : 0f;
	}

	bool Stretches(int axis) {
		RectTransform rt = rectTransform;
		return axis == 0 ? rt.anchorMin.x != rt.anchorMax.x : rt.anchorMin.y != rt.anchorMax.y;
	}

	protected override void OnRectTransformDimensionsChange() {
		for (int axis = 0; axis < 2; axis++) {
			float size = axis == 0 ? rectTransform.rect.width : rectTransform.rect.height;
			if (stretchedSize[axis] > 0 && Stretches(axis) && size != stretchedSize[axis]) {
				rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, stretchedSize[axis]);
			}
		}
		if (widthToHeight > 0) {
			float width = rectTransform.rect.height * widthToHeight;
			if (rectTransform.rect.width != width) {
				rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
			}
		}
	}

	protected UIObject Anchor(UIAnchor anchor = UIAnchor.Stretch, bool preserveOffset = true, bool normalizeOffsets = true) {
		return UIObjectExtensions.Anchor(this, anchor, preserveOffset, normalizeOffsets);
	}

	protected UIObject Pivot(UIAnchor pivot = UIAnchor.Centre) {
		return UIObjectExtensions.Pivot(this, pivot);
	}

	protected UIObject Pivot(float x, float y) {
		return UIObjectExtensions.Pivot(this, x, y);
	}

	protected UIObject Width(float width, bool scale = true) {
		return UIObjectExtensions.Width(this, width, scale);
	}

	protected UIObject Height(float height, bool scale = true) {
		return UIObjectExtensions.Height(this, height, scale);
	}

	protected UIObject FixedWidth(float width) {
		return UIObjectExtensions.FixedWidth(this, width);
	}

	protected UIObject FixedHeight(float height) {
		return UIObjectExtensions.FixedHeight(this, height);
	}

	protected UIObject FlexibleWidth(float flexible = 1f) {
		return UIObjectExtensions.FlexibleWidth(this, flexible);
	}

	protected UIObject FlexibleHeight(float flexible = 1f) {
		return UIObjectExtensions.FlexibleHeight(this, flexible);
	}

	protected UIObject PreferredWidth(float width) {
		return UIObjectExtensions.PreferredWidth(this, width);
	}

	protected UIObject PreferredHeight(float height) {
		return UIObjectExtensions.PreferredHeight(this, height);
	}

	protected UIObject Offset(float left, float right, float top, float bottom) {
		return UIObjectExtensions.Offset(this, left, right, top, bottom);
	}

	protected UIObject X(float x) {
		return UIObjectExtensions.X(this, x);
	}

	protected UIObject ScaleBy(UIKit.ScaleType scaleType) {
		return UIObjectExtensions.ScaleBy(this, scaleType);
	}

	protected UIObject SoundId(string soundId) {
		return UIObjectExtensions.SoundId(this, soundId);
	}
}
