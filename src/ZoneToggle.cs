/*
 * One row of the zone panel. It holds a renamable zone toggle, a grid of the staff assigned to
 * that zone, and delete and rename buttons. A row is either a real zone, set up by SetZone, or the
 * "create new zone" row, set up by SetCreateNewZone and marked with zoneId -1. Zone data is read
 * inside ModelThread.Do and widgets are changed inside RenderThread.Do. Clicks, hovers, renames
 * and deletes are passed up to the owning ZoneUI, which must be supplied before they fire. The
 * static colour helpers derive every widget colour from a zone colour, and ZoneButton reuses them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ZoneToggle : Layout
{
    /// <summary>
    /// Widest grid, in entries per row, before the staff grid wraps onto another row. GetRows
    /// reports the resulting row count to ZoneUI for scaling.
    /// </summary>
    const int MaxColumns = 13;
    FlatTextToggleInputButton zoneToggle;
    Layout buttonLayout;
    FlatImageButton renameButton;
    FlatImageButton deleteButton;
    ObjectGrid staffGrid;
    ZoneUI zoneUI;
    /// <summary>
    /// -1 marks the "create new zone" row. That row skips staff updates and hover highlighting, and
    /// it creates a zone when toggled on.
    /// </summary>
    int zoneId;
    bool isEverywhereZone;
    /// <summary>
    /// Starts at 1 and is changed only after a staff update. The create row therefore always
    /// reports one row.
    /// </summary>
    int currentRows = 1;

    public override void CreateUI()
    {
        base.CreateUI();
        Horizontal().Spacing(1).DisableChildForceExpandWidth().FlexibleHeight(1);
        layoutElement.minHeight = UIKit.ScaleYDimension(65);
        Add(out zoneToggle).SetCharLimit(75).SetValidation(TMPro.TMP_InputField.CharacterValidation.NoControlChars).SetOnFinished(FinishRename)
            .Margin(3, 3, 2, 2)
            .OnValueChanged(OnValueChanged)
            .SetOnPointerEnter(OnPointerEnter)
            .SetOnPointerExit(OnPointerExit)
            .Width(220);

        Add(out staffGrid).OnHoverOver(HoverOverContents).OnHoverOut(HoverOutContents).OnClick(OnClickContents).Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 1).CellSize(70, 65);
        Add(out buttonLayout).Vertical().Spacing(1).DisableChildForceExpandWidth().Width(32);
        {
            buttonLayout.Add(out deleteButton).Image("delete").Tooltip("deleteZoneTooltip").OnClick(Delete)
                .Height(32).Width(32);
            buttonLayout.Add(out renameButton).Image("rename").Tooltip("renameZoneTooltip").OnClick(StartRename)
                .Height(32).Width(32);
        }
    }

    /// <summary>
    /// A null object is the "assign" placeholder, and clicking it moves the current staff into this
    /// zone. Clicking another staff member selects them. Clicking the already selected one centres
    /// the camera on them.
    /// </summary>
    private void OnClickContents(ObjectData obj)
    {
        if(obj == null)
        {
            zoneUI.AssignCurrentStaffToZone(zoneId);
            Backbone.instance.gameUI.tooltip.HideTooltip(this);
        }
        else if(zoneUI.currentStaff != obj)
        {
            zoneUI.SetStaff(obj);
        }
        else
        {
            Backbone.instance.worldCamera.CenterOnObject(obj);
        }
    }

    void HoverOutContents(ObjectData obj)
    {
        if(obj == null)
        {
            Backbone.instance.gameUI.tooltip.HideTooltip(this);
            Backbone.instance.gameUI.staffTooltip.HideTooltip(null);
        }
        else
        {
            Backbone.instance.gameUI.staffTooltip.HideTooltip(obj);
            Backbone.instance.gameUI.highlightManager.RemoveHighlight(obj);
        }
    }

    /// <summary>
    /// Hovering the placeholder shows an assign hint. Hovering a staff entry shows their staff
    /// tooltip, flagged when they are the current staff, and highlights them in the world.
    /// </summary>
    void HoverOverContents(ObjectData obj)
    {
        if (obj == null)
        {
            Backbone.instance.gameUI.tooltip.SetTooltipNow(SS.Get("clickToAssignStaffToThisZone"), this, true);
            Backbone.instance.gameUI.staffTooltip.HideTooltip(null);
        }
        else
        {
            Backbone.instance.gameUI.staffTooltip.SetStaff(obj, zoneUI.currentStaff == obj);
            Backbone.instance.gameUI.highlightManager.AddHighlight(obj);
        }
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Non-editable zones are treated as the "everywhere" zone: renaming is locked, the delete and
    /// rename buttons are hidden, and the toggle-on graphic is not shown.
    /// </summary>
    public ZoneToggle SetZone(ZoneUI zoneUI, ZoneUI.ZoneButtonData zD)
    {
        this.zoneUI = zoneUI;
        zoneId = zD.uid;
        zoneToggle.Text(zD.name);
        zoneToggle.SetFontColorBlock(GetFontColorBlock(zD.color)).SetToggleOnFontColor(GetToggleOnFontColor(zD.color))
            .SetHighlightColor(GetToggleHighlightColor(zD.color)).SetColorBlock(GetColorBlock(zD.color));

        if(zD.isEditable == false)
        {
            isEverywhereZone = true;
            zoneToggle.SetInteractable(false);
            buttonLayout.gameObject.SetActive(false);
            zoneToggle.ShowToggleOnGraphic(false);
        }
        else
        {
            isEverywhereZone = false;
            zoneToggle.SetInteractable(true);
            buttonLayout.gameObject.SetActive(true);
            zoneToggle.ShowToggleOnGraphic(true);
        }
        return this;
    }

    /// <summary>
    /// Only the label is set here. The staff grid and buttons are hidden, and zoneId -1 routes
    /// later clicks to zone creation.
    /// </summary>
    internal void SetCreateNewZone(ZoneUI zoneUI)
    {
        this.zoneUI = zoneUI;
        zoneId = -1;
        zoneToggle.Text(SS.Get("createNewZone"));
        buttonLayout.gameObject.SetActive(false);
        staffGrid.gameObject.SetActive(false);
    }

    /// <summary>
    /// The list of staff in this zone is built on the model thread, and the current staff entry is
    /// highlighted. A clickable placeholder is added only when the current staff is not already in
    /// the zone. That means the list always has at least one entry, so the column count below is
    /// never zero.
    /// </summary>
    public void UpdateStaff(ObjectData currentStaff)
    {
        if (zoneId == -1)
            return;
        ModelThread.Do(() =>
        {
            var contentsList = new List<ObjectButton.Data>();
            var assignmentList = ModelThread.model.playerData.zoneManager.GetStaffAssignedToZone(zoneId);
            bool hasCurrentStaff = false;
            foreach (var t in assignmentList)
            {
                var d = new ObjectButton.Data(t);
                if (t == currentStaff)
                {
                    d.highlight = true;
                    hasCurrentStaff = true;
                }
                // Staff are given their zoneOrder as manual order. AssignCurrentStaffToZone raises
                // that value on each assignment.
                d.SetManualOrder(t.staff.zoneOrder);

                contentsList.Add(d);

            }
            if (hasCurrentStaff == false)
            {
                // The placeholder is given manual order 999999999, and its image colours are set
                // explicitly. Its null ObjectData is how the click and hover handlers recognise
                // it.
                contentsList.Add(new ObjectButton.Data()
                {
                    id = zoneId.ToString(),
                    image = "assignZone",
                    manualOrder = 999999999,
                    hideText = true,
                    alpha = 0.01f,
                    imageBlock = new ColorBlock()
                    {
                        normalColor = Utility.ColorFromHex(0x65C0FFFF),
                        highlightedColor = Utility.ColorFromHex(0xFFAE00FF)
                    }
                });
            }
            RenderThread.Do(() =>
            {
                staffGrid.SetObjectsAndNames(contentsList);
                // Columns equal the entry count, capped at 13, and rows are the ceiling of count
                // over 13. For example, 15 entries give 13 columns and 2 rows, while 5 entries
                // give 5 columns and 1 row.
                staffGrid.Contraint(GridLayoutGroup.Constraint.FixedColumnCount, Mathf.Min(contentsList.Count, MaxColumns));
                currentRows = Mathf.CeilToInt(contentsList.Count / (float)MaxColumns);
            });
        });
    }

    public ZoneToggle SetToggleGroup(ToggleGroup toolGroup)
    {
        zoneToggle.SetToggleGroup(toolGroup);
        return this;
    }

    /// <summary>
    /// The zone is removed from the model first. The row is dropped from the panel only afterwards,
    /// on the render thread, together with the hover state and tooltip tied to it.
    /// </summary>
    void Delete()
    {
        ModelThread.Do(() =>
        {
            ModelThread.model.playerData.zoneManager.RemoveZone(zoneId);
            RenderThread.Do(() =>
            {
                deleteButton.OnPointerExit(null);
                zoneUI.RemoveZoneButton(this);
                Backbone.instance.gameUI.tooltip.HideTooltipAlways();
            });
        });
    }

    void StartRename()
    {
        zoneToggle.SelectInput();
    }

    /// <summary>
    /// The label updates at once, while the model name changes later on the model thread.
    /// </summary>
    void FinishRename(string newText)
    {
        zoneToggle.Text(newText);
        ModelThread.Do(() =>
        {
            ModelThread.model.playerData.zoneManager.GetZone(zoneId).name = newText;
        });
    }

    /// <summary>
    /// The text keeps the zone colour at full alpha and is brightened on hover (+0.12 value) and on
    /// press (+0.18 value).
    /// </summary>
    public static ColorBlock GetFontColorBlock(Color color)
    {
        return new ColorBlock()
        {
            normalColor = color.SetAlpha(1),
            highlightedColor = color.AddHSV(v: 0.12f),
            pressedColor = color.AddHSV(v: 0.18f),
            colorMultiplier = 1
        };
    }

    internal int GetRows()
    {
        return currentRows;
    }

    public static Color GetToggleOnFontColor(Color color)
    {
        return color.AddHSV(s: 0.1f, v: 0.1f);
    }

    /// <summary>
    /// Normal and disabled backgrounds use a fixed hex colour whatever the zone colour. Hover and
    /// press show the zone colour at alpha 0.4 and 0.8.
    /// </summary>
    public static ColorBlock GetColorBlock(Color color)
    {
        return new ColorBlock()
        {
            normalColor = Utility.ColorFromHex(0x77),
            highlightedColor = color.SetAlpha(0.4f),
            pressedColor = color.SetAlpha(0.8f),
            disabledColor = Utility.ColorFromHex(0x77),
            colorMultiplier = 1
        };
    }

    public static Color GetToggleHighlightColor(Color color)
    {
        return color.SetAlpha(0.694f);
    }

    /// <summary>
    /// This inverts the toggle's current state rather than forcing it on. Inside the shared toggle
    /// group, turning one row on switches the others off.
    /// </summary>
    internal void SetOn()
    {
        if(zoneToggle.isOn)
        {
            zoneToggle.isOn = false;
        }
        else
        {
            zoneToggle.isOn = true;
        }
    }

    /// <summary>
    /// Only the switch to on matters. On the create row this makes a zone and asks ZoneUI to add a
    /// row for it, and that new row is then turned on. On a zone row it makes this zone the zone
    /// tool's current one.
    /// </summary>
    void OnValueChanged(bool isOn)
    {
        if (isOn)
        {
            if(zoneId == -1)
            {
                ModelThread.Do(() =>
                {
                    ZoneUI.ZoneButtonData zD = new ZoneUI.ZoneButtonData(ModelThread.model.playerData.zoneManager.CreateZone());
                    RenderThread.Do(() =>
                    {
                        zoneUI.CreateNewToggle(zD);
                    });

                });
                return;
            }
            zoneUI.SetCurrentZoneUI(zoneId);
        }
    }

    /// <summary>
    /// Highlighting skips the create row and the everywhere zone. The zone is looked up by id on
    /// the model thread each time.
    /// </summary>
    void OnPointerEnter()
    {
        if (zoneId != -1 && !isEverywhereZone)
        {
            ModelThread.Do(() =>
            {
                Zone z = ModelThread.model.playerData.zoneManager.GetZone(zoneId);
                RenderThread.Do(() =>
                {
                    ZoneTool.instance.HighlightCurrentZone(z);

                });
            });
        }
    }

    /// <summary>
    /// A null zone never matches, so the create row and a cleared current zone compare as false.
    /// </summary>
    internal bool IsThisZone(Zone currentZone)
    {
        if (currentZone == null)
            return false;
        return currentZone.uid == zoneId;
    }

    void OnPointerExit()
    {
        if (zoneId != -1 && !isEverywhereZone)
        {
            ModelThread.Do(() =>
            {
                Zone z = ModelThread.model.playerData.zoneManager.GetZone(zoneId);
                RenderThread.Do(() =>
                {
                    ZoneTool.instance.UnhighlightCurrentZone(z);
                });
            });
        }
    }

    public bool IsEverywhereZone()
    {
        return isEverywhereZone;
    }
}
