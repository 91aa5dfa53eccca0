/*
 * Builds and fills one horizontal row for a staff member: portrait button, current-activity text,
 * zone button, two columns of skill bars and, when accessories are present, an accessory panel.
 * CreateUI lays out the children once. A staff object is then assigned through one of the two
 * setters, and both hand the refresh to the model thread. There, UpdateValuesModelThread copies
 * the needed staff data into local dictionaries and posts a closure to the render thread that
 * applies them to the widgets. currentStaff is read on both threads and rechecked before applying,
 * so a row reassigned in the meantime ignores the older result.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StaffRow : OnceLayoutHorizontal
{
    public const float SkillBarWidth = 143;        // Needs to fit 7 letters.
    public const float SpaceAfterZoneButton = 6;

    private Image background;

    private ObjectButton objectButton;
    private OnceLayout skillBarContainer1;
    private OnceLayout skillBarContainer2;
    /// <summary>
    /// One bar per entry in StaffDesign.OrderOfSkills, indexed in that order; the first three live
    /// in skillBarContainer1 and the rest in skillBarContainer2.
    /// </summary>
    private List<ToggleSkillBarLevelUp> skillBars = new List<ToggleSkillBarLevelUp>();
    private TextWrapper current;
    private ZoneButton zoneButton;
    private FlatTextToggleButton editZoneButton;
    private AccessoryPanel accessoryPanel;

    /// <summary>
    /// Staff shown by this row; read on the model thread and compared again on the render thread,
    /// and null hides the row.
    /// </summary>
    private ObjectData currentStaff;

    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(UIAnchor.LeftCenter);
        Height(75);
        background = gameObject.AddComponent<Image>();
        // Children are registered with this row's horizontal layout in order with fixed widths:
        // portrait 75, status text GetCurrentStatusTextWidth(), zone button 90, a gap of 6, then
        // two skill columns of 143 each.
        OpenStyle(StyleSheet.ContentsGridButtons)
            .Add(out objectButton)
            .Tooltip("staffRowPortraitTooltip")
            .OnClick(OpenObjectWindow).OnRightClick(OpenStaffWindowAdvanced)
            .Width(75).Height(75)
            .AddToOnceLayoutHorizontal(this, 75)
        .Finish()
        .CloseStyle()
        .OpenStyle(StyleSheet.BestFit)
            .Add(out current)
            .Margin(6, 6, 6, 6)
            .FlexibleWidth(100000000f)
            .Height(75)
            .AddToOnceLayoutHorizontal(this, GetCurrentStatusTextWidth())
        .Finish()
        .CloseStyle()
        .OpenStyle(StyleSheet.ZoneButton)
            .Add(out zoneButton)
            .Margin(8)
            .Width(90)
            .AddToOnceLayoutHorizontal(this, 90f)
        .Finish()
        .CloseStyle()
        .AddSpaceToLayout(this, SpaceAfterZoneButton)
        .Add(out skillBarContainer1)
            .FixedSpacing(2)
            .Width(SkillBarWidth)
            .Height(75)
            .AddToOnceLayoutHorizontal(this, 143)
        .Finish()
        .Add(out skillBarContainer2)
            .FixedSpacing(2)
            .Width(SkillBarWidth)
            .Height(75)
            .AddToOnceLayoutHorizontal(this, 143)
        .Finish();
        // The accessory panel takes 75 units and is followed by an 18-wide background; with no
        // accessories an 18-wide spacer stands in, so the row ends with the same gap either way.
        if (ModelThread.model.IsAccessoriesPresent())
        {
            OpenStyle(StyleSheet.ContentsGridButtons)
            .Add(out accessoryPanel).SetMaskable(true)
            .Width(75).Height(75)
            .AddToOnceLayoutHorizontal(this, 75)
            .Finish();
            Add<BackgroundImage>().Width(18).AddToOnceLayoutHorizontal(this, 18).Finish();
            CloseStyle();
        }
        else
        {
            Add<Spacer>().Width(18).AddToOnceLayoutHorizontal(this, 18).Finish();
        }

        skillBarContainer1.AddSpace(6);
        skillBarContainer2.AddSpace(6);
        // The Count check only creates bars that do not exist yet, so skillBars indices stay
        // aligned with skill order and no bar is added twice.
        for (int i = 0; i < StaffDesign.OrderOfSkills.Count; i++)
        {
            if (skillBars.Count <= i)
            {
                // Three styles are opened for each bar, and the three CloseStyle calls below must
                // match them.
                OpenStyle(StyleSheet.Global);
                OpenStyle(StyleSheet.GameUI);
                OpenStyle(StyleSheet.SkillBar);
                ToggleSkillBarLevelUp barLevelUp;
                // Example: with six skills, indices 0 to 2 go to the first column and 3 to 5 to
                // the second.
                if (i < 3)
                {
                    skillBarContainer1.Add(out barLevelUp)
                        .Max(10)
                        .RemoveBar()
                        .Anchor(UIAnchor.LeftCenter)
                        .AddToOnceLayout(skillBarContainer1, 20f)
                        .Finish();
                }
                else
                {
                    skillBarContainer2.Add(out barLevelUp)
                        .Max(10)
                        .RemoveBar()
                        .Anchor(UIAnchor.LeftCenter)
                        .AddToOnceLayout(skillBarContainer2, 20f)
                        .Finish();
                }
                skillBars.Add(barLevelUp);

                CloseStyle();
                CloseStyle();
                CloseStyle();
            }
        }
    }

    /// <summary>
    /// Gives 225 without accessories and 150 with them, giving up the 75 units the accessory panel
    /// uses.
    /// </summary>
    internal static float GetCurrentStatusTextWidth()
    {
        return (275 - 50) - (ModelThread.model.IsAccessoriesPresent() ? 75 : 0);
    }

    public override void Style()
    {
        base.Style();
        background.color = style.backgroundColor;
    }

    /// <summary>
    /// Acts only on a changed staff object; the row is hidden until the model-thread update
    /// switches it back on, so the old staff's values never show for the new one.
    /// </summary>
    public void SetStaffObjectRenderThread(ObjectData o)
    {
        if (currentStaff != o)
        {
            currentStaff = o;
            gameObject.SetActive(false);
            UpdateValuesRenderThread();
        }
    }

    /// <summary>
    /// Unlike SetStaffObjectRenderThread, this always refreshes and does not hide the row first.
    /// </summary>
    public void SetStaffObjectAndUpdateRenderThread(ObjectData o)
    {
        currentStaff = o;
        UpdateValuesRenderThread();
    }

    internal void UpdateValuesRenderThread()
    {
        ModelThread.Do(() => UpdateValuesModelThread());
    }

    /// <summary>
    /// Runs on the model thread: everything read from staffObject is copied into locals, so the
    /// render-thread closure below uses only those snapshots.
    /// </summary>
    private void UpdateValuesModelThread()
    {
        // Captured once so the null check and every read use the same object even if currentStaff
        // is reassigned meanwhile.
        var staffObject = currentStaff;
        if (staffObject == null)
        {
            RenderThread.Do(() => gameObject.SetActive(false));
            return;
        }

        var objectData = new ObjectButton.Data(staffObject);
        var talents = new Dictionary<string, int>();
        var talentBonuses = new Dictionary<string, int>();
        foreach (var talent in staffObject.staff.talents.Keys)
        {
            talents[talent] = staffObject.staff.talents[talent];
            talentBonuses[talent] = staffObject.staff.GetTalentBonus(talent);
        }
        var skillValues = new Dictionary<string, int>();
        var skillPriorities = new Dictionary<string, int>();
        var skillTooltips = new Dictionary<string, string>();
        var xp = staffObject.staff.experience;
        // Skills are taken from the priorities keys, and the skills dictionary is indexed with
        // those same keys.
        foreach (var skill in staffObject.staff.priorities.Keys)
        {
            skillValues[skill] = staffObject.staff.skills[skill];
            skillPriorities[skill] = staffObject.staff.priorities[skill];
            skillTooltips[skill] = StaffDesign.GetSkillTooltip(skill, skillValues, talents, talentBonuses, staffObject);
        }
        // These widgets receive the staff object here on the model thread, before the
        // render-thread closure runs.
        zoneButton.SetStaffObject(staffObject);

        string itemString = staffObject.staff.GetCurrentlyString();

        if (ModelThread.model.IsAccessoriesPresent())
        {
            accessoryPanel.SetStaff(staffObject);
        }

        RenderThread.Do(() =>
        {
            // Skips the update if the row was destroyed or was given another staff member after
            // this snapshot was taken.
            if (IsDestroyed() || currentStaff != staffObject) return;   // catch a concurrancy bug
            gameObject.SetActive(true);
            objectButton.SetData(objectData, true);
            for (int i = 0; i < StaffDesign.OrderOfSkills.Count; i++)
            {
                var skillName = StaffDesign.SkillsInOrder[i];
                // There are three cases for each bar. A skill the staff has shows its value,
                // priority toggle and tooltip. A missing skill, when xp is 1 or more, offers
                // learning it with an empty tooltip. Otherwise the bar is hidden.
                if (skillValues.ContainsKey(skillName))
                {
                    skillBars[i].canvasGroup.SetActive(true);
                    skillBars[i]
                        .Value(skillValues[skillName])
                        .Label(SS.Get(skillName))
                        .SetupToggle(staffObject, skillPriorities[skillName], skillName)
                        .Tooltip(skillTooltips[skillName]);
                }
                else if (xp >= 1)
                {
                    skillBars[i].canvasGroup.SetActive(true);
                    skillBars[i]
                        .Label(SS.Get(skillName))
                        .SetLearnNewSkill(staffObject, skillName)
                        .Tooltip("");
                }
                else
                {
                    skillBars[i].canvasGroup.SetActive(false);
                }
            }

            current.Text(itemString);
        });
    }

    private void OpenObjectWindow()
    {
        if (currentStaff != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(currentStaff);
        }
    }

    /// <summary>
    /// Right-click opens the same window as a left click, then sends OpenOnAdvanced to it when
    /// OpenWindow returned a window.
    /// </summary>
    private void OpenStaffWindowAdvanced()
    {
        if (currentStaff != null)
        {
            var window = SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(currentStaff);
            if (window != null) window.Do(Events.OpenOnAdvanced);
        }
    }
}
