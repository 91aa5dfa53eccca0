/*
 * Extension helpers for Unity UI code: finding a RectTransform, testing anchor flags, and adding
 * UIObject children to a canvas through UIKit.CreateUI. They also cover copy-with-change helpers
 * for Vector3, corner positions of a RectTransform, and showing or hiding a CanvasGroup.
 */
using UnityEngine;
using UnityEngine.UI;

public static class UIExtensions
{
    public static RectTransform GetRectTransform(this Component component)
    {
        return component.GetComponent<RectTransform>();
    }

    public static RectTransform GetRectTransform(this GameObject gameObject)
    {
        return gameObject.GetComponent<RectTransform>();
    }

    /// <summary>
    /// True when every bit set in anchor2 is also set in anchor1, so an anchor2 with no bits set
    /// matches any anchor.
    /// </summary>
    public static bool Matches(this UIAnchor anchor1, UIAnchor anchor2)
    {
        return (anchor1 & anchor2) == anchor2;
    }

    public static T Add<T>(this Canvas canvas, string id = null) where T : UIObject
    {
        return UIKit.CreateUI<T>(canvas.GetRectTransform(), id);
    }

    /// <summary>
    /// Assigns and returns the same child, so a caller can keep a reference and still chain on the
    /// result.
    /// </summary>
    public static T Add<T>(this Canvas canvas, out T child, string id = null) where T : UIObject
    {
        child = UIKit.CreateUI<T>(canvas.GetRectTransform(), id);
        return child;
    }

    public static Vector3 AddX(this Vector3 v, float x)
    {
        return new Vector3(v.x + x, v.y, v.z);
    }

    public static Vector3 AddY(this Vector3 v, float y)
    {
        return new Vector3(v.x, v.y + y, v.z);
    }

    public static Vector3 AddZ(this Vector3 v, float z)
    {
        return new Vector3(v.x, v.y, v.z + z);
    }

    public static Vector3 WithX(this Vector3 v, float x)
    {
        return new Vector3(x, v.y, v.z);
    }

    public static Vector3 WithY(this Vector3 v, float y)
    {
        return new Vector3(v.x, y, v.z);
    }

    public static Vector3 WithZ(this Vector3 v, float z)
    {
        return new Vector3(v.x, v.y, z);
    }

    public static void DisableNavigation(this Selectable selectable)
    {
        // Navigation is a struct, so it is edited as a copy and assigned back whole. Setting a
        // field on selectable.navigation directly would change only a temporary copy.
        Navigation nav = Navigation.defaultNavigation;
        nav.mode = Navigation.Mode.None;
        selectable.navigation = nav;
    }

    public static Vector3 GetPositionOfTopRightCorner(this RectTransform rectTransform, float offsetX = 0, float offsetY = 0)
    {
        return GetPositionOfCornerByNumber(rectTransform, 2, offsetX, offsetY);
    }
    
    public static Vector3 GetPositionOfTopLeftCorner(this RectTransform rectTransform)
    {
        return GetPositionOfCornerByNumber(rectTransform, 1);
    }
    
    public static Vector3 GetPositionOfBottomRightCorner(this RectTransform rectTransform)
    {
        return GetPositionOfCornerByNumber(rectTransform, 3);
    }
    
    public static Vector3 GetPositionOfBottomLeftCorner(this RectTransform rectTransform)
    {
        return GetPositionOfCornerByNumber(rectTransform, 0);
    }

    private static Vector2 GetPositionOfCornerByNumber(RectTransform rectTransform, int cornerNumber, float offsetX = 0, float offsetY = 0)
    {
        var corners = new Vector3[4];
        rectTransform.GetLocalCorners(corners);
        // GetLocalCorners fills bottom-left 0, top-left 1, top-right 2, bottom-right 3, relative
        // to the pivot, and adding anchoredPosition moves the corner into that frame. E.g. a
        // 200x100 rect with a centered pivot at anchoredPosition (50, 0) has its top-right corner
        // at (150, 50). The public callers widen this to Vector3 with z = 0.
        return rectTransform.anchoredPosition + new Vector2(corners[cornerNumber].x + offsetX, corners[cornerNumber].y + offsetY);
    }
    
    /// <summary>
    /// Shows or hides using alpha and raycast blocking only and leaves the GameObject active.
    /// IsActive needs alpha exactly 1, so a group in the middle of a fade reports false.
    /// </summary>
    public static void SetActive(this CanvasGroup cg, bool value)
    {
        cg.alpha = value ? 1 : 0;
        cg.blocksRaycasts = value;
    }
    
    public static bool IsActive(this CanvasGroup cg)
    {
        return cg.alpha == 1 && cg.blocksRaycasts;
    }
}
