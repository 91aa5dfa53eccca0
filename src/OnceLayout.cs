/*
 * Stacks children vertically. A y cursor starts at -paddingTop and moves down by each child's
 * height plus spacing. The running total becomes this rect's height, and children can span the
 * width between the left and right padding.
 */
using UnityEngine;


public class OnceLayout : UIObject {
  float y;
  int spacing;
  float myHeight;
  float paddingLeft;
  float paddingRight;
  float paddingTop;
  float paddingBottom;


  public override void CreateUI () {
    Pivot (UIAnchor.Center);
  }


  public override void Style () {
  }

  
  /// <summary>
  /// Height is UI-scaled unless dontScale is set. A scaled height of 0 means the child keeps its
  /// own current rect height.
  /// </summary>
  public OnceLayout AddUIObject (UIObject uiObject, float height, bool dontFillX = false, bool dontScale = false) {
    if (!dontScale) {
      height = UIKit.ScaleYDimension (height);
    }
    
    uiObject.rectTransform.SetParent (this.transform);

    if (height != 0) {
      uiObject.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, rectTransform.rect.height);
    } else {
      height = uiObject.rectTransform.rect.height;
    }

    // Filling children are anchored lower-left with the left and right padding as insets. The
    // others only get an x equal to the left padding.
    if (!dontFillX) {
      uiObject.Anchor (UIAnchor.LowerLeft, normalizeOffsets: false);
      uiObject.Offset (0, 0, 0, 0);
      uiObject.FixedOffset (paddingLeft, paddingRight, 0, 0);
    } else {
      uiObject.FixedX (paddingLeft);
    }

    uiObject.FixedHeight (height);
    uiObject.FixedY (y);

    // Example: spacing 8, paddingTop 0 and heights 40 then 60 put y at -48 then -116 and the
    // height at 116. The trailing spacing is included.
    y -= height + spacing;
    myHeight += height + spacing;
    rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, myHeight);
    return this;
  }


  public OnceLayout ResetLayout () {
    y = -paddingTop;
    myHeight = 0;
    return this;
  }


  public OnceLayout FixedSpacing (int s) {
    this.spacing = s;
    return this;
  }


  public OnceLayout Spacing (int s) {
    this.spacing = Mathf.RoundToInt (UIKit.ScaleYDimension (s));
    return this;
  }


  internal OnceLayout Padding (int left, int right, int top, int bottom) {
    paddingLeft = UIKit.ScaleXDimension (left);
    paddingRight = UIKit.ScaleXDimension (right);
    paddingTop = UIKit.ScaleYDimension (top);
    paddingBottom = UIKit.ScaleYDimension (bottom);
    y = -paddingTop;
    return this;
  }


  internal OnceLayout AddSpace (int pixels) {
    float adjust = UIKit.ScaleYDimension (pixels);
    y -= adjust;
    myHeight += adjust;
    rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, myHeight);
    return this;
  }


  /// <summary>
  /// Undoes one AddUIObject of the same unscaled height, including its spacing.
  /// </summary>
  internal OnceLayout ReduceHeight (float height) {
    height = UIKit.ScaleYDimension (height);
    myHeight -= height + spacing;
    y += height + spacing;
    rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, myHeight);
    return this;
  }

  /// <summary>
  /// Sets y to -myHeight without paddingTop and does not resize the rect.
  /// </summary>
  internal void OverrideHeight (float newHeight, bool addSpacing) {
    myHeight = newHeight;
    if (addSpacing) {
      myHeight += spacing;
    }
    y = -myHeight;
  }

  /// <summary>
  /// Hides the base method so style calls can chain and still return this layout type.
  /// </summary>
  new public OnceLayout OpenStyle (string styleName) {
    base.OpenStyle (styleName);
    return this;
  }

  new public OnceLayout CloseStyle () {
    base.CloseStyle ();
    return this;
  }
}
