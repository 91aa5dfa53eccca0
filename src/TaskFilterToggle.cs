/*
 * A toggle button that shows one staff member's task filter entry, either an item model or a
 * difficulty icon, and lets the player forbid or allow that task for them. Setup must run before
 * clicks do anything, since OnClick and ShowTooltip need data and staffObject. A click sends the
 * new disallowed state to the staff on the model thread and then shows a tooltip describing that
 * new state.
 */
using UnityEngine;
using UnityEngine.UI;

public class TaskFilterToggle : FlatModelToggleButton
{
    private ImageWrapper image;
    private TaskFilterGrid.Data data;
    private ObjectData staffObject;
    private bool flipped;

    public override void CreateUI()
    {
        base.CreateUI();
        Add(out image).Anchor(AnchorPresets.StretchAll).Offset(4, 4, 4, 4);
        SetOnClick(OnClick);
        SetOnPointerEnter(ShowTooltip);
        SetOnPointerExit(HideTooltip);
    }
    /// <summary>
    /// If both itemSpec and difficultyIcon are set, the icon branch runs second and wins, clearing
    /// the model. The toggle is on when the entry is not allowed.
    /// </summary>
    internal void Setup(TaskFilterGrid.Data d, ObjectData staffObject)
    {
        if(d.itemSpec != null)
        {
            Model(d.itemSpec);
            image.gameObject.SetActive(false);
        }
        if(d.difficultyIcon != null)
        {
            image.gameObject.SetActive(true);
            image.Image(d.difficultyIcon);
            ClearModel();
        }
        isOn = !d.allowed;

        this.data = d;       
        this.staffObject = staffObject;
        
    }
    public override void Style()
    {
        OpenStyle(StyleSheet.TaskFilterToggle);
        base.Style();
        CloseStyle();
    }
    void OnClick(bool v)
    {
        if (staffObject != null && data != null)
        {
            if (data.itemSpec != null)
            {
                // v is the toggle's new isOn value, and on means disallowed, so it is passed
                // straight through as the disallowed flag.
                ModelThread.Do(() => staffObject.staff.SetItemDisallowed(data.itemSpec.id, v));
            }
            else if(data.difficultyIcon != null)
            {
                ModelThread.Do(() => staffObject.staff.SetSkillDisallowed("{0}_{1}".Insert(data.role, data.difficultyIcon), v));
            }
            // data.allowed still holds the old value at this point. Raising flipped for the
            // duration of ShowTooltip makes the text describe the state just chosen.
            flipped = true;
            ShowTooltip();
            flipped = false;
        }
    }
    void ShowTooltip()
    {
        if (data != null)
        {
            if (data.itemSpec != null)
            {
                Backbone.instance.gameUI.tooltip.SetTooltipNow(SS.Get("currently" + GetAllowedInsert() + "Tooltip", SS.Get(data.itemSpec.id).ColoriseText(data.itemSpec.item.color)), this);
            }
            else if(data.difficultyIcon != null)
            {
                Backbone.instance.gameUI.tooltip.SetTooltipNow(SS.Get("currently" + GetAllowedInsert() + "SkillTooltip", SS.Get(data.difficultyIcon + "_Insert")), this);
            }
        }
    }

    /// <summary>
    /// XOR with flipped inverts the stored flag during a click. For example, allowed true and
    /// flipped true gives "NotAllowed", and allowed false and flipped false also gives
    /// "NotAllowed".
    /// </summary>
    private string GetAllowedInsert()
    {
        return data.allowed ^ flipped ? "Allowed" : "NotAllowed";
    }

    void HideTooltip()
    {
        Backbone.instance.gameUI.tooltip.HideTooltip(this);
    }
}
