/*
 * Builds the staff window: a top line, a title bar with a dismiss action, a tab strip and two
 * pages for hiring and managing staff, stacked in one vertical layout scaled by screen height. The
 * window-manager callbacks PostDismiss and UpdateValues go only to the manage page. OnOpen resets
 * the hire page and plays a sound.
 */
using UnityEngine;

public class StaffWindow : OnceLayout, IWindow {

    public const float StaffWindowWidth = 700;
    public const float StaffWindowTabHeight = 651;

    Tabs tabs;
    Layout overview;
    public ManageStaffTab manage;
    public HireStaffTab hire;

    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(UIAnchor.Center).Pivot(UIAnchor.BottomCenter);
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        // The top line is placed before the layout start; title bar 73, tab strip 43, then the
        // hire and manage pages each get StaffWindowTabHeight and are registered as tabs below.
        Width(StaffWindowWidth)
            .OpenStyle(StyleSheet.WindowTopLine)
                .Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.LeftCenter)
                .AddToOnceLayout(this, 2, beforeStartNotAfter:true)
                .Finish()
            .CloseStyle()
            .OpenStyle(StyleSheet.TitleBar)
                .Add<TitleBar>().Text(SS.Get("staff")).OnDismiss(Dismiss).Height(73)
                .AddToOnceLayout(this, 73)
                .Finish()
            .CloseStyle()
            .Add(out tabs).UseCanvasGroup(true)
                .Horizontal().Spacing(1).Anchor(UIAnchor.LeftCenter).Pivot(UIAnchor.Center).Height(43f)
                .AddToOnceLayout(this, 43)
                .Finish()
            .Add(out hire).Anchor(UIAnchor.LeftCenter).Pivot(UIAnchor.Center)
                .AddToOnceLayout(this, StaffWindowTabHeight)
                .Finish()
            .Add(out manage)
                .AddToOnceLayout(ReduceHeight(StaffWindowTabHeight), StaffWindowTabHeight)
                .Finish()
            .Finish();
        // Tab order sets the indices: hire is 0 and manage is 1, so SelectTab(0) opens the window
        // on hiring.
        OpenStyle(StyleSheet.WindowTabs);
        tabs.AddTextTab(SS.Get("hire"), hire);
        tabs.AddTextTab(SS.Get("manage"), manage);
        CloseStyle();
        tabs.SelectTab(0);
    }

    public override void Style()
    {
        base.Style();
    }

    public override void Dismiss()
    {
        SingletonPrefab<Backbone>.instance.gameUI.windowManager.DismissSingleWindow(this);
    }

    public bool dismissable { get { return true; } }

    public bool immobile { get { return false; } }

    GameObject IWindow.gameObject { get { return base.gameObject; } }

    public void PostDismiss()
    {
        manage.PostDismiss();
    }

    public void UpdateValues()
    {
        manage.UpdateValues();
    }

    public void OnOpen()
    {
        hire.SetStaff(0);
        SingletonPrefab<Backbone>.instance.PlaySound("click_staff_button");
    }

    /// <summary>
    /// activeInHierarchy is false whenever the window itself is inactive, so this needs the window
    /// shown as well as the manage tab selected.
    /// </summary>
    internal bool IsManageTabOpen()
    {
        return manage.gameObject.activeInHierarchy;
    }
}
