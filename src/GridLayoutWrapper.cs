/*
 * Builder-style wrapper around a GridLayoutGroup. CreateUI pins the pivot top-left and adds the
 * group, and each setter writes one group property and returns this so calls can chain. CreateUI
 * has to run first, because every setter dereferences gridLayout. Most setters come in raw and
 * scaled pairs, where the scaled version passes values through UIKit.ScaleXDimension or
 * ScaleYDimension.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Grid panel wrapper with declare/stylesheet init.
/// </summary>
public class GridLayoutWrapper : UIObject
{
    private GridLayoutGroup gridLayout;


    public override void CreateUI()
    {
        Pivot(UIAnchor.TopLeft);

        gridLayout = gameObject.AddComponent<GridLayoutGroup>();
    }

    public override void Style()
    {
        
    }

    public GridLayoutWrapper CellSizeAlreadyScaled(float width, float height)
    {
        gridLayout.cellSize = new Vector2(width, height);
        return this;
    }

    public GridLayoutWrapper CellSize(float width, float height)
    {
        gridLayout.cellSize = new Vector2(UIKit.ScaleXDimension(width), UIKit.ScaleYDimension(height));
        return this;
    }

    public GridLayoutWrapper Contraint(GridLayoutGroup.Constraint constraint, int count)
    {
        gridLayout.constraint = constraint;
        gridLayout.constraintCount = count;
        return this;
    }

    public GridLayoutWrapper Spacing(float x, float y)
    {
        gridLayout.spacing = new Vector2(x, y);
        return this;
    }

    public GridLayoutWrapper ScaledSpacing(float x, float y)
    {
        gridLayout.spacing = new Vector2(UIKit.ScaleXDimension(x), UIKit.ScaleYDimension(y));
        return this;
    }

    public GridLayoutWrapper ChildAlignment(TextAnchor alignment)
    {
        gridLayout.childAlignment = alignment;
        return this;
    }

    public GridLayoutWrapper ColumnsAndWidth(int nColumns, float gridWidth)
    {
        // Subtracts one per column before dividing and truncates to int, giving square cells. For
        // example, a scaled width of 400 with 4 columns gives (400 - 4) / 4 = 99, so each cell is
        // 99 by 99.
        int width = (int)((UIKit.ScaleXDimension (gridWidth) - nColumns) / nColumns);

        CellSizeAlreadyScaled(width, width).Contraint(GridLayoutGroup.Constraint.FixedColumnCount, nColumns);

        return this;
    }

    public GridLayoutWrapper StartCorner(GridLayoutGroup.Corner startCorner)
    {
        gridLayout.startCorner = startCorner;

        return this;
    }

    public GridLayoutWrapper Padding(float left, float right, float top, float bottom)
    {
        // Left and right use X scaling and top and bottom use Y scaling, then each is rounded to
        // the nearest int for RectOffset.
        gridLayout.padding = new RectOffset(Mathf.RoundToInt(UIKit.ScaleXDimension(left)), Mathf.RoundToInt(UIKit.ScaleXDimension(right)), Mathf.RoundToInt(UIKit.ScaleYDimension(top)), Mathf.RoundToInt(UIKit.ScaleYDimension(bottom)));

        return this;
    }
}
