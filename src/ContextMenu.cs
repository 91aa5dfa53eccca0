/*
 * Shows a pop-up menu of text buttons at the mouse position, using pooled buttons that are reused
 * between openings. OpenMenu activates the object, returns old buttons, fills one button per Data
 * item and places the menu just below and right of the cursor. Any left release, or right or
 * middle press, then hides it in Update. Items are made with NewItem and chained into a list with
 * And.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
#pragma warning disable

public class ContextMenu : UIObject {

    public static bool isDevModeEnabled {
        get {
            return false;
        }
    }

    private static ContextMenu _devContextMenu;
    public static ContextMenu devContextMenu {
        get {
            return null;
        }
    }

    private ObjectPoolContainer menuButtonPool;
    private Layout buttonContainer;

    public override void CreateUI() {
        Anchor(UIAnchor.TopLeft);
        // The pool creates each button through CreateMenuButton at 200 by 50 inside the vertical
        // container.
        Add(out menuButtonPool).SetCreateMethod(CreateMenuButton).Finish();
        OpenStyle(StyleSheet.ContextMenu);
        Add(out buttonContainer).Vertical().Spacing(1).Pivot(UIAnchor.TopLeft).Finish();
        CloseStyle();
    }

    public override void Style() {
    }

    FlatTextButton CreateMenuButton() {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.ContextMenu);
        FlatTextButton button;
        buttonContainer.Add(out button).Width(200).Height(50).Finish();
        CloseStyle();
        CloseStyle();
        return button;
    }

    /// <summary>
    /// A left release anywhere hides the menu, including a release over its own buttons.
    /// </summary>
    void Update() {
        if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)) {
            Dismiss();
        }
    }

    public void OpenMenu(Data menuItem) {
        List<Data> item = new List<Data>();
        item.Add(menuItem);
        OpenMenu(item);
    }

    static Vector2 OffsetVector = new Vector2(5f, -5f);

    public void OpenMenu(List<Data> menuItems) {
        gameObject.SetActive(true);

        // Earlier buttons go back to the pool first, so reopening shows only the new items.
        menuButtonPool.ReturnAllToPool();

        foreach (var item in menuItems) {
            var button = menuButtonPool.GetInstance<FlatTextButton>();
            button.Margin(5);
            button.Text(item.label);
            // Pooled buttons keep their old click handlers, so clearing first stops a reused
            // button from also firing a previous item's callback.
            button.ClearCallbacks();
            button.OnClick(item.callback);
            button.GetRectTransform().SetParent(buttonContainer.rectTransform, false);
        }

        Vector2 position = Input.mousePosition;
        // Input.mousePosition counts up from the bottom of the screen, while the menu is anchored
        // top-left, so y becomes a downward offset. A click at (100, 700) on a 1080-pixel screen
        // gives (100, -380), and OffsetVector then makes it (105, -385).
        position.y -= Screen.height;

        position += OffsetVector;

        rectTransform.anchoredPosition = position;
    }

    public override void Dismiss() {
        menuButtonPool.ReturnAllToPool();
        gameObject.SetActive(false);
    }

    public class Data {
        public string label;
        public Action callback;

        public Data(string label, Action callback) {
            this.label = label;
            this.callback = callback;
        }

        /// <summary>
        /// Starts a new two-item list from this item; further items are appended to that list by
        /// the extension And.
        /// </summary>
        public List<Data> And(string label, Action callback) {
            List<Data> result = new List<Data>();
            result.Add(this);
            result.Add(new Data(label, callback));
            return result;
        }
    }

    public static Data NewItem(string label, Action callback) {
        return new Data(label, callback);
    }
}

public static class ContextMenuExtensions {
    /// <summary>
    /// Appends to the same list and returns it, so calls chain: NewItem(a).And(b).And(c) yields
    /// three items.
    /// </summary>
    public static List<ContextMenu.Data> And(this List<ContextMenu.Data> list, string label, Action callback) {
        list.Add(new ContextMenu.Data(label, callback));
        return list;
    }

}


#pragma warning restore
