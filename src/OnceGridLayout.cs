/*
 * Places children in a grid of equal cells, left to right and then top to bottom, using an x/y
 * cursor. The layout's height grows each time a new row starts. Columns, CellSize and Spacing must
 * be set before children are added, and ResetLayout restarts the cursor and the height.
 */
using UnityEngine;
using UnityEngine.UI;


public class OnceGridLayout : UIObject {
  /// <summary>
  /// Stored as an int, so Spacing truncates the scaled value.
  /// </summary>
  int spacing;
  float myHeight;
  int columns;
  float cellWidth;
  float cellHeight;
  int columnNumber;
  float x;
  float y;
  int rows;

  public override void CreateUI () {
    Pivot (UIAnchor.Center);
    AddComponent<Canvas> ();
    AddComponent<GraphicRaycaster> ();
  }


  public override void Style () {
  }

  
  public OnceGridLayout AddUIObject (UIObject uiObject) {
    uiObject.rectTransform.SetParent (this.transform);

    // Anchor and pivot at the top-left, so FixedX and FixedY measure from the layout's top-left
    // corner and y runs downward as negative values.
    uiObject.Anchor (UIAnchor.TopLeft, normalizeOffsets: false);
    uiObject.Pivot (UIAnchor.TopLeft);

    uiObject.FixedWidth (cellWidth).FixedHeight (cellHeight).FixedX (x).FixedY (y);

    // The height grows only when a row opens. Example: with cellHeight 50 and spacing 10, the
    // first row gives 50, the second 110 and the third 170.
    if (columnNumber == 0) {
      if (myHeight == 0) {
        myHeight += cellHeight;
        rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, myHeight);
      } else {
        myHeight += cellHeight + spacing;
        rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, myHeight);
      }
    }
   
    x += cellWidth + spacing;
    columnNumber++;

    // After the last column the cursor returns to x 0 and moves down one cell plus spacing.
    if (columnNumber == columns) {
      x = 0;
      columnNumber = 0;
      y -= cellHeight + spacing;
    }

    return this;
  }


  public OnceGridLayout ResetLayout () {
    columnNumber = 0;
    x = 0;
    y = 0;
    myHeight = 0;
    return this;
  }


  public OnceGridLayout FixedSpacing (int s) {
    this.spacing = s;
    return this;
  }


  public OnceGridLayout Spacing (float s) {
    this.spacing = (int)UIKit.ScaleYDimension (s);
    return this;
  }


  public OnceGridLayout Columns (int c) {
    this.columns = c;
    return this;
  }


  public OnceGridLayout CellSize (float cellWidth, float cellHeight) {
    this.cellWidth = UIKit.ScaleXDimension (cellWidth);
    this.cellHeight = UIKit.ScaleYDimension (cellHeight);
    return this;
  }


  public float GetHeight () {
    return myHeight;
  }


  /// <summary>
  /// Pixels are used unscaled here, unlike Spacing and CellSize.
  /// </summary>
  public OnceGridLayout AddFixedYSpace (int pixels) {
    var i = pixels;
    y -= i;
    myHeight += i;
    rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, myHeight);
    return this;
  }
}
