/*
 * Places children in a row. An x cursor starts at 0 and moves right by each child's scaled width
 * plus spacing, and the running total becomes this rect's width. There is no padding.
 */
using UnityEngine;


public class OnceLayoutHorizontal : UIObject {
  float x;
  int spacing;
  float myWidth;


  public override void CreateUI () {
    Pivot (UIAnchor.Center);
  }


  public override void Style () {
  }

  
  /// <summary>
  /// A scaled width of 0 means the child keeps its own current width.
  /// </summary>
  public OnceLayoutHorizontal AddUIObject (UIObject uiObject, float width, bool dontFillY = false) {
    width = UIKit.ScaleXDimension (width);
    uiObject.rectTransform.SetParent (this.rectTransform);
    uiObject.rectTransform.localScale = Vector3.one;
    uiObject.rectTransform.localPosition = Vector3.one;

    if (width != 0) {
      uiObject.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, rectTransform.rect.width);
    } else {
      width = uiObject.rectTransform.rect.width;
    }

    // Unless dontFillY is set, the child is anchored upper-left so it spans the row's height.
    if (!dontFillY) {
      uiObject.Anchor (UIAnchor.UpperLeft, normalizeOffsets: false);
      uiObject.Offset (0, 0, 0, 0);
    }

    uiObject.FixedWidth (width);
    uiObject.FixedX (x);
    uiObject.FixedY (0);

    // Example: spacing 5 and widths 30 then 20 put x at 35 then 60, and that 60 is also the width.
    x += width + spacing;
    myWidth += width + spacing;
    rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, myWidth);
    return this;
  }


  public OnceLayoutHorizontal ResetLayout () {
    x = 0;
    myWidth = 0;
    return this;
  }


  public OnceLayoutHorizontal FixedSpacing (int s) {
    this.spacing = s;
    return this;
  }


  public OnceLayoutHorizontal Spacing (int s) {
    this.spacing = Mathf.RoundToInt (UIKit.ScaleXDimension (s));
    return this;
  }


  internal void AddSpace (int pixels) {
    float adjust = UIKit.ScaleXDimension (pixels);
    x += adjust;
    myWidth += adjust;
    rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, myWidth);
  }


  /// <summary>
  /// Undoes one AddUIObject of the same unscaled width, including its spacing.
  /// </summary>
  internal void ReduceHeight (float width) {
    width = UIKit.ScaleXDimension (width);
    myWidth -= width + spacing;
    x -= width + spacing;
    rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, myWidth);
  }
}
