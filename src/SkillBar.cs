/*
 * A single horizontal row showing a skill name, a progress bar with a bonus segment and the
 * number, plus a hover tooltip. The bar fills as value divided by the maximum, which defaults to
 * 10, and the fluent setters return the same instance so calls chain.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillBar : Layout, IPointerEnterHandler, IPointerExitHandler {

    TextWrapper skillName;

    ModifiedProgressBar bar;
    TextWrapper skillValue;

    /// <summary>
    /// Kept as a float so Value divides without integer truncation; Max must be set before Value
    /// for the new scale to show.
    /// </summary>
    float max = 10f;
    string tooltip;

    public override void CreateUI() {
        base.CreateUI();

        Height(26f);
        Horizontal().ChildAlignment(TextAnchor.MiddleLeft).DisableChildForceExpandHeight().DisableChildForceExpandWidth();

        OpenStyle(StyleSheet.TraitBar)
           .Add(out skillName).Margin(2, 0, 0, 0).Alignment(TextAlignmentOptions.MidlineLeft).RaycastTarget(true).PreferredWidth(140).Height(26f).Finish()
           .Add(out bar).PreferredWidth(80).Height(14).Finish()
           .Add(out skillValue).Alignment(TextAlignmentOptions.Center).RaycastTarget(true).PreferredWidth(38).Height(26f).Finish()
           .CloseStyle();
    }

    UnityEngine.Color normal, disabled;

    /// <summary>
    /// Reads the normal and disabled text colours from the trait bar style; SetDisabledColor uses
    /// these, so it needs Style to have run first.
    /// </summary>
    public override void Style() {
        OpenStyle(StyleSheet.TraitBar);
        normal = style.fontColor;
        disabled = style.fontColorBlock.disabledColor;
        CloseStyle();

        base.Style();
    }

    public SkillBar Label(string label) {
        skillName.Text(label);
        return this;
    }

    public SkillBar Max(int max) {
        this.max = max;
        return this;
    }

    internal SkillBar SetDisabledColor(bool v) {
        skillName.Color(v ? disabled : normal);
        skillValue.Color(v ? disabled : normal);
        return this;
    }

    /// <summary>
    /// Example: value 7 and bonus 2 with max 10 give progress 0.7 and modifier 0.2, while the label
    /// shows only 7, not the bonus.
    /// </summary>
    public SkillBar Value(int value, int bonus = 0) {
        if (bar != null)
            bar.SetProgressAndModifier(value / max, bonus / max);

        skillValue.Text(value.ToString());
        return this;
    }

    public SkillBar Tooltip(string tooltip) {
        this.tooltip = tooltip;
        return this;
    }


    #region Pointer stuff

    /// <summary>
    /// After this the bar field is null, and Value and ShowBar skip the bar but still update the
    /// number.
    /// </summary>
    internal SkillBar RemoveBar() {
        UnityEngine.Object.Destroy(bar.gameObject);
        bar = null;

        return this;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(tooltip, this, true);
    }
    public void OnPointerExit(PointerEventData eventData) {
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
    }
    #endregion

    internal SkillBar ShowBar(bool v) {
        if (bar != null)
            bar.gameObject.SetActive(v);
        skillValue.gameObject.SetActive(v);
        return this;
    }
}
