/*
 * A horizontal row that pairs a skill toggle on the left with a skill bar that fills the rest. Its
 * fluent setters pass values on to the bar and return the row so calls can be chained. The
 * toggle's canvas group is shown by SetupToggle and hidden together with the bar by
 * ShowBar(false).
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleSkillBarButton : OnceLayoutHorizontal
{
    SkillToggle skillToggle;
    SkillBarButton skillBar;

    public override void CreateUI()
    {
        base.CreateUI();
        Pivot(UIAnchor.MiddleLeft).Height(20);
        Add(out skillToggle).Height(20).AddToOnceLayoutHorizontal(this, 30);
        // The bar stretches across the row but is offset 30 on the left, matching the 30 width
        // reserved for the toggle.
        Add(out skillBar).Height(20).AddToOnceLayoutHorizontal(this, 0).Anchor(AnchorPresets.StretchAll).Offset(30, 0, 0, 0);
    }
    public override void Style()
    {
        base.Style();
    }
    public ToggleSkillBarButton Label(string v)
    {
        skillBar.Label(v);
        return this;
    }

    public ToggleSkillBarButton Value(int value)
    {
        skillBar.Value(value);
        return this;
    }

    public ToggleSkillBarButton SetupToggle(ObjectData cachedObject, int priority, string skillName)
    {
        skillToggle.SetupToggle(cachedObject, priority, skillName);
        skillToggle.canvasGroup.SetActive(true);
        return this;
    }

    public ToggleSkillBarButton Max(int max)
    {
        skillBar.Max(max);
        return this;
    }

    public ToggleSkillBarButton Tooltip(string tooltip)
    {
        skillBar.Tooltip(tooltip);
        return this;
    }

    public ToggleSkillBarButton OnClick(System.Action onClick)
    {
        skillBar.OnClick(onClick);
        return this;
    }

    /// <summary>
    /// Both parts are hidden or shown together, so a hidden bar never leaves its toggle visible.
    /// </summary>
    internal ToggleSkillBarButton ShowBar(bool v)
    {
        skillBar.ShowBar(v);
        skillToggle.canvasGroup.SetActive(v);
        return this;
    }
}
