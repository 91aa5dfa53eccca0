/*
 * Shows a dismissable, movable window 800 units wide that puts a title bar over a CashflowContent
 * table and passes refresh and dismiss calls on to that table. The title bar's close button calls
 * Dismiss.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable

public class CashflowWindow : Layout, IWindow {

    CashflowContent cashflow;

    public override void CreateUI() {
        base.CreateUI();
        Anchor(UIAnchor.MidlineCenter).Pivot(UIAnchor.BottomCenter);
        ScaleBy(UIKit.ScaleType.ScreenHeight);

        Vertical().Width(800);

        OpenStyle(StyleSheet.WindowTopLine).Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.TopStretch).Finish().CloseStyle();

        OpenStyle(StyleSheet.TitleBar).Add<TitleBar>()
            .Text(SS.Get("cashflow"))
            .OnDismiss(Dismiss)
            .Height(73)
            .Finish()
        .CloseStyle();

        Add(out cashflow).Finish();

        Finish();
    }

    public override void Style() {
        base.Style();
    }

    /// <summary>
    /// Hands closing to the window manager's DismissSingleWindow instead of deactivating the object
    /// here.
    /// </summary>
    public override void Dismiss() {
        SingletonPrefab<Backbone>.instance.gameUI.windowManager.DismissSingleWindow(this);
    }

    public bool dismissable { get { return true; } }

    public bool immobile { get { return false; } }

    GameObject IWindow.gameObject { get { return base.gameObject; } }

    public void PostDismiss() {
        cashflow.PostDismiss();
    }

    /// <summary>
    /// Forwards refresh requests; the table itself skips the work when the money history is
    /// unchanged.
    /// </summary>
    public void UpdateValues() {
        cashflow.UpdateValues();
    }

    public void OnOpen() {
        SingletonPrefab<Backbone>.instance.PlaySound("click_messages");
    }
}
#pragma warning restore
