/*
 * A three-segment priority toggle: each click cycles the priority 0, 1, 2, 3 and back to 0,
 * recolours the segments at once, and queues the change onto the model thread for the bound
 * object's staff. Segment colour comes from the current priority, and segments below the priority
 * are drawn opaque.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SkillToggle : Panel, IPointerClickHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler {

    ImageWrapper[] priorityBars = new ImageWrapper[3];

    /// <summary>
    /// Indexed by priority 0 to 3, so priority must stay in that range or the lookup in UpdateBars
    /// throws.
    /// </summary>
    static Dictionary<int, Color> ColorByPriority = new Dictionary<int, Color>() {
        { 0, Utility.ColorFromHex(0x989898FF) },
        { 1, Utility.ColorFromHex(0x6DD84CFF) },
        { 2, Utility.ColorFromHex(0x2DE3E5FF) },
        { 3, Utility.ColorFromHex(0xDD44DFFF) }
    };

    private int priority;

    private ObjectData o;
    private string skillName;

    public override void CreateUI() {
        base.CreateUI();

        Pivot(UIAnchor.MiddleCenter);

        Add(out priorityBars[0]).Pivot(UIAnchor.MiddleCenter).Anchor(UIAnchor.MiddleCenter).Height(20f).Width(9f).Finish();
        // Each later segment sits one scaled 9-unit width plus 1 further right of centre than the
        // one before it.
        Add(out priorityBars[1]).Pivot(UIAnchor.MiddleCenter).Anchor(UIAnchor.MiddleCenter).Height(20f).Width(9f).FixedX(UIKit.ScaleXDimension(9f) + 1).Finish();
        Add(out priorityBars[2]).Pivot(UIAnchor.MiddleCenter).Anchor(UIAnchor.MiddleCenter).Height(20f).Width(9f).FixedX(UIKit.ScaleXDimension(9f) + 1 + UIKit.ScaleXDimension(9f) + 1).Finish();
    }

    public override void Style() {
        OpenStyle(StyleSheet.NoBackground);
        base.Style();
        CloseStyle();
    }


    public void SetupToggle(ObjectData cachedObject, int priority, string skillName) {
        o = cachedObject;
        this.skillName = skillName;
        this.priority = priority;
        UpdateBars();
    }

    public void OnPointerClick(PointerEventData eventData) {
        // Modulo 4, three bars plus the empty state: priority 3 wraps back to 0.
        priority = (priority + 1) % (priorityBars.Length + 1);
        UpdateBars();

        // Copies are taken now so the queued model-thread work uses this click's object and
        // priority, even if the toggle is set up again before it runs.
        ObjectData cachedObject = o;
        int cachedPriority = priority;
        ModelThread.Do(() => {
            if (cachedObject != null)
                if (cachedObject.isAlive)
                    if (skillName != null)
                        cachedObject.staff.ChangePriority(skillName, cachedPriority);
        });
    }

    private void UpdateBars() {
        for (int i = 0; i < priorityBars.Length; i++) {
            // Example: priority 2 makes bars 0 and 1 fully opaque and bar 2 alpha 0.14, all in the
            // colour for priority 2.
            priorityBars[i].Color(ColorByPriority[priority].SetAlpha(priority > i ? 1f : 0.14f));
        }
    }

    public void OnPointerDown(PointerEventData eventData) {
    }

    public void OnPointerEnter(PointerEventData eventData) {
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(SS.Get("priorityTooltip"), this, true);
    }

    public void OnPointerExit(PointerEventData eventData) {
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
    }

}
