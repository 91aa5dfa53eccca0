/*
 * A vertical scroll view built from a "Viewport" prefab with a "Content" child. It drives a
 * ScrollRect whose drag handlers do nothing, so content moves by wheel or scrollbar only. An
 * optional vertical scrollbar comes from a prefab and is colored from an optional named style.
 * SetScrollableArea swaps the content for a caller's RectTransform.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class ScrollViewWrapper : UIObject {
  ScrollRectNoDrag scrollRect;
  RectTransform viewport;
  RectTransform content;
  Scrollbar verticalScrollbar;
  string scrollbarStyle;

  /// <summary>
  /// Normalized vertical position: 1 is the top and 0 is the bottom.
  /// </summary>
  public float pos { get { return scrollRect.verticalNormalizedPosition; } }
  public bool scrollBarVisible { get { return verticalScrollbar.gameObject.activeSelf; } }

  public override void CreateUI () {
    scrollRect = gameObject.AddComponent <ScrollRectNoDrag> ();

    var v = Backbone.instance.resourceManager.CreatePrefabGameObject ("Viewport");
    viewport = v.GetRectTransform ();
    viewport.SetParent (transform);
    viewport.anchoredPosition3D =  Vector3.zero;
    viewport.localScale = Vector3.one;

    // Find returns a Transform, so it is cast to get the RectTransform.
    content = viewport.Find ("Content") as RectTransform;

    scrollRect.viewport = viewport;
    scrollRect.content = content;
    scrollRect.horizontal = false;
    // Elasticity matters only for the Elastic movement type; the default set below is Clamped.
    scrollRect.elasticity = .07f;
    scrollRect.scrollSensitivity = 20f;
    SetMovementType (ScrollRect.MovementType.Clamped);
  }


  public override void Style () {
    // Does nothing until a scrollbar exists. The named style is opened only around the scrollbar
    // coloring.
    if (verticalScrollbar != null) {
      if (scrollbarStyle != null) {
        OpenStyle (scrollbarStyle);
      }

      verticalScrollbar.GetComponent <Image> ().color = style.foregroundColor;
      verticalScrollbar.colors = style.buttonColorBlock;

      if (scrollbarStyle != null) {
        CloseStyle ();
      }
    }
  }


  public ScrollViewWrapper AddScrollBar (float width) {
    var gameObject = Backbone.instance.resourceManager.CreatePrefabGameObject ("Scrollbar Vertical");
    var scrollbarRectTransform = gameObject.GetRectTransform ();
    scrollbarRectTransform.SetParent (rectTransform);
    scrollbarRectTransform.anchoredPosition3D = Vector3.zero;
    scrollbarRectTransform.localScale = Vector3.one;
    scrollbarRectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, UIKit.ScaleXDimension (width));
    verticalScrollbar = gameObject.GetComponent <Scrollbar> ();
    scrollRect.verticalScrollbar = verticalScrollbar;
    // AutoHide hides the scrollbar when the content fits the viewport.
    scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
    verticalScrollbar.direction = Scrollbar.Direction.BottomToTop;
    return this;
  }


  internal ScrollViewWrapper SetScrollSpeed (int v) {
    scrollRect.scrollSensitivity = v;
    return this;
  }


  /// <summary>
  /// Destroys the prefab's content and puts t first among the viewport's children as the new scroll
  /// content.
  /// </summary>
  internal void SetScrollableArea (RectTransform t) {
    GameObject.Destroy (content.gameObject);
    t.SetParent (viewport);
    t.anchoredPosition3D =  Vector3.zero;
    t.SetAsFirstSibling();
    scrollRect.content = t;
  }

  
  /// <summary>
  /// offsetMax is measured from the upper-right corner, so the right and top insets are negated to
  /// pull the edges inward.
  /// </summary>
  public ScrollViewWrapper Padding (int left, int right, int top, int bottom) {
    viewport.offsetMin = new Vector2 (UIKit.ScaleXDimension (left), UIKit.ScaleYDimension (bottom));
    viewport.offsetMax = new Vector2 (-UIKit.ScaleXDimension (right), -UIKit.ScaleYDimension (top));
    return this;
  }


  /// <summary>
  /// Colors the scrollbar now if it exists; otherwise Style applies the saved style later.
  /// </summary>
  internal ScrollViewWrapper SetScrollbarStyle (string styleName) {
    scrollbarStyle = styleName;

    if (verticalScrollbar != null) {
      OpenStyle (scrollbarStyle);
      verticalScrollbar.GetComponent <Image> ().color = style.foregroundColor;
      verticalScrollbar.colors = style.buttonColorBlock;
      CloseStyle ();
    }
    
    return this;
  }


  public ScrollViewWrapper SetMovementType (ScrollRect.MovementType type) {
    scrollRect.movementType = type;
    return this;
  }


  public void ScrollToTop () {
    scrollRect.verticalNormalizedPosition = 1;
  }


  public ScrollViewWrapper OnValueChanged (Action<Vector2> onValueChanged) {
    // Each call adds another listener; earlier ones stay.
    scrollRect.onValueChanged.AddListener (v2 => {
      onValueChanged (v2);
    });
    return this;
  }
}
