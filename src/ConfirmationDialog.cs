/*
 * Provides a modal dialog built by chaining. CreateUI lays out a 400x300 panel with a title bar
 * and an empty button row, and callers then add Title, Text and FlatTextButton calls. Each button
 * runs its callback and then Dismiss. Enter runs the button flagged as the enter callback, while
 * Escape or a right-click dismiss without any callback. Dismiss fades the object out and destroys
 * it, and the dismissing flag blocks further keys and clicks during the fade.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

#pragma warning disable
public class ConfirmationDialog : BackgroundImage {

    /// <summary>
    /// This value is read when Text is called, so Alignment must come before Text to affect it.
    /// </summary>
    private TextAlignmentOptions alignment = TextAlignmentOptions.Midline;

    /// <summary>
    /// These sizes apply to buttons added after ButtonSizeFromHere; earlier buttons keep the size
    /// they were built with.
    /// </summary>
    private float buttonWidth = 125;
    private float buttonHeight = 50;

    /// <summary>
    /// Set by the last FlatTextButton call with isEnterCallback true. It may stay null, in which
    /// case Enter only dismisses.
    /// </summary>
    private Action enterCallback = null;

    private bool dismissing = false;

    TitleBar titleBar;

    protected Layout buttonLayout;
    protected LayoutPanel mainPanelLayout;

    public override void CreateUI() {
        base.CreateUI();
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        Anchor(UIAnchor.MiddleCenter).Pivot(UIAnchor.MiddleCenter);

        OpenStyle(StyleSheet.ConfirmationDialogMainBackground)
            .Add(out mainPanelLayout).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.MiddleCenter)
            .Anchor(UIAnchor.MiddleCenter).Pivot(UIAnchor.MiddleCenter)
            .Width(400).Height(300)
            .Z(-850f)
            .OpenStyle(StyleSheet.WindowTopLine).Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.TopStretch).Finish().CloseStyle()
            .OpenStyle(StyleSheet.TitleBar)
                .Add(out titleBar)
                    .ShowDismiss(false)
                    .Height(73)
                .Finish()
            .CloseStyle()

            .Add(out buttonLayout).Horizontal().ChildAlignment(TextAnchor.MiddleCenter).DisableChildForceExpandWidth().DisableChildForceExpandHeight().ScaledSpacing(33).Padding(0, 0, 0, 22).FlexibleHeight(0)
                .Finish()
            .Finish()
        .CloseStyle();
    }

    public override void Style() {
        base.Style();
    }

    /// <summary>
    /// Only one key or click is acted on per frame, and Escape is checked first.
    /// </summary>
    void Update() {
        if (dismissing) return;
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Dismiss();
        } else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
            DoEnter();
        } else if (Input.GetMouseButtonUp(1)) {
            Dismiss();
        }
    }

    public ConfirmationDialog Title(string title) {
        titleBar.Text(title);
        return this;
    }

    public ConfirmationDialog Text(string text) {
        OpenStyle(StyleSheet.ConfirmationDialog);

        // The text is added after the button row in the panel's child order.
        mainPanelLayout.Add<TextWrapper>().Text(text).Alignment(alignment).Margin(24f, 24f, 0f, 0f).Finish();
        CloseStyle();
        // Moves the button row back under the new text, so buttons stay at the bottom whatever
        // order the calls come in.
        buttonLayout.rectTransform.SetAsLastSibling();
        return this;
    }

    /// <summary>
    /// A zero argument keeps the current value for that dimension, so (0, 60) changes only the
    /// height.
    /// </summary>
    public ConfirmationDialog ButtonSizeFromHere(float w, float h) {
        if (w != 0)
            buttonWidth = w;
        if (h != 0)
            buttonHeight = h;

        return this;
    }

    public ConfirmationDialog FlatTextButton(string text, Action callback = null, bool isEnterCallback = false) {
        if (isEnterCallback) {
            enterCallback = callback;
        }
        OpenStyle(StyleSheet.ConfirmationDialog);
        OpenStyle(StyleSheet.ConfirmationDialogButtons);
        buttonLayout.Add<FlatTextButton>().Text(text).Margin(10).OnClick(() => {
            // Clicks during the fade-out are ignored, so a callback cannot run twice.
            if (dismissing) return;
            if (callback != null) { callback(); }
            Dismiss();
        }).Width(buttonWidth).Height(buttonHeight).Anchor(UIAnchor.MiddleCenter).Pivot(UIAnchor.MiddleCenter).Finish();
        CloseStyle();
        CloseStyle();
        return this;
    }

    //default is 400 x 300
    //parameters must be > 0
    public ConfirmationDialog WidthAndHeight(int width, int height) {
        mainPanelLayout.Width(width);
        mainPanelLayout.Height(height);
        return this;
    }

    public ConfirmationDialog Alignment(TMPro.TextAlignmentOptions alignment) {
        this.alignment = alignment;
        return this;
    }

    private void DoEnter() {
        if (enterCallback != null) { enterCallback(); }
        Dismiss();
    }

    /// <summary>
    /// Repeated calls return early, so only one fade and destroy is ever started.
    /// </summary>
    public override void Dismiss() {
        if (dismissing) return;
        dismissing = true;
        UITransitions.FadeOut(gameObject, () => Destroy(gameObject));
    }
}
#pragma warning restore
