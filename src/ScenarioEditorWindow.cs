/*
 * A top-centred editor window, scaled by screen height and 1300 units wide, that stacks a thin top
 * line, a title bar and an 800-unit panel holding an expandable tree with 33-unit rows. Open
 * either slides an already visible window back to its rest position or, when hidden, deselects
 * build tools, slides and fades it in and calls Reload; Dismiss only fades it out.
 */
using UnityEngine;

public class ScenarioEditorWindow : OnceLayout {

    ExpandableTree tree;

    public override void CreateUI() {
        base.CreateUI();

        Anchor(UIAnchor.TopCenter);
        Pivot(UIAnchor.TopCenter);
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        Width(1300f);

        OpenStyle(StyleSheet.WindowTopLine)
            .Add<BackgroundImage>()
                .Anchor(UIAnchor.TopStretch)
                .AddToOnceLayout(this, 2f, false, true)
            .Finish()
            .CloseStyle();

        OpenStyle(StyleSheet.TitleBar)
            .Add<TitleBar>()
                .Text("Scenario Editor")
                .OnDismiss(Dismiss)
                .AddToOnceLayout(this, 73f)
            .Finish()
            .CloseStyle();

        OpenStyle(StyleSheet.ResearchWindowBackground)
            .Add<BackgroundImage>()
                .OpenStyle(StyleSheet.EditorTree)
                    .Add(out tree)
                        .RowHeight(33)
                        .Anchor(UIAnchor.Fill)
                    .Finish()
                .CloseStyle()
                .AddToOnceLayout(this, 800f)
            .Finish()
            .CloseStyle();
    }

    public override void Style() {
        base.Style();
    }

    public void Open() {
        // When the window is already shown, only its position is tweened back to (0, 0) over 0.4
        // s, so no reload or tool deselection happens.
        if (gameObject.activeSelf)
            Go.to(rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, 0)).setEaseType(GoEaseType.QuadOut));
        else {
            SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();

            // The position is reset first so the relative from-tween starts 300 scaled units below
            // the rest position and ends there.
            rectTransform.anchoredPosition = Vector2.zero;
            Go.from(rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300f)), true).setEaseType(GoEaseType.QuadOut));
            UITransitions.FadeIn(gameObject, 0.4f);
            Reload();
        }
        
    }

    public override void Dismiss() {
        UITransitions.FadeOut(gameObject);
    }

    internal void Reload() {
    }
}
