/*
 * Draws a centred caption between two one-unit-high lines that share the remaining width. Text and
 * Margin forward to the caption and return this for chaining, so they can be called only after
 * CreateUI has created the caption.
 */
using UnityEngine;
using TMPro;

public class MiniTitle : Layout
{
    TextWrapper title;

    public override void CreateUI()
    {
        base.CreateUI();
        Horizontal()
            .DisableChildForceExpandWidth()
            .DisableChildForceExpandHeight()
            .ChildAlignment(TextAnchor.MiddleCenter)
            .Height(0, false);

        // Both lines have flexible width 1 and the caption 0.01, so nearly all spare width goes
        // equally to the lines on either side.
        OpenStyle(StyleSheet.MiniTitle)
            .Add<BackgroundImage>()
                .FixedHeight(1)
                .FlexibleWidth(1)
                .Finish()
            .Add<TextWrapper>(out title)
                .Alignment(TextAlignmentOptions.Midline)
                .FlexibleWidth(0.01f)
                .Height(0, false)
                .Finish()
            .Add<BackgroundImage>()
                .FixedHeight(1)
                .FlexibleWidth(1)
                .Finish()
            .CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    public MiniTitle Text(string t)
    {
        title.Text(t);
        return this;
    }

    public MiniTitle Margin(int left, int right, int top, int bottom)
    {
        title.Margin(left, right, top, bottom);
        return this;
    }
}
