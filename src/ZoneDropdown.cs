/*
 * A dropdown that picks which zone a staff member works in, with an extra entry that creates a new
 * zone. SetEditZoneButton has to be called before SetStaffObject, because SetStaffObject uses
 * editZoneButton. SetStaffObject gathers the zone list and then fills the options on the render
 * thread. A selection writes the staff's currentZone on the model thread. The paired edit button
 * switches the zone tool on or off for the staff's zone.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ZoneDropdown : DropdownWrapper
{
    /// <summary>
    /// This string id marks the create entry. Zone entries are built from the integer uid instead.
    /// </summary>
    private static string CreateNew = "createNew";
    FlatTextToggleButton editZoneButton;
    ObjectData staffObject;
    public override void CreateUI()
    {
        base.CreateUI();
        SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.WindowDropdown)
                   .SetItemHeight(40).SetOnSelected(OnOptionSelected);
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Runs entirely inside ModelThread.Do. Picking "create" makes a zone, assigns it, and then
    /// opens the zone tool on it through the render thread. Any other entry is looked up by
    /// d.number, and only for a living staff object.
    /// </summary>
    void OnOptionSelected(DropdownData d)
    {
        ModelThread.Do(() =>
        {
            if (d.id == CreateNew)
            {
                var z = ModelThread.model.playerData.zoneManager.CreateZone();
                staffObject.staff.currentZone = z.uid;
                RenderThread.Do(() =>
                {
                    Backbone.instance.control.currentTool = ZoneTool.instance;
                    ZoneTool.instance.SetCurrentZone(z);
                });
            }
            else if (staffObject != null && staffObject.isAlive)
            {
                staffObject.staff.currentZone = staffObject.model.playerData.zoneManager.GetZone(d.number).uid;
            }
        });
    }

    public ZoneDropdown SetEditZoneButton(FlatTextToggleButton b)
    {
        editZoneButton = b;
        editZoneButton.SetOnClick(OnEditZoneClicked);
        return this;
    }

    /// <summary>
    /// Zone data is read here on the calling thread, and widget changes are deferred to
    /// RenderThread.Do. The edit button shows only for editable zones. It starts pressed only when
    /// the zone tool is active and its current zone is this staff's zone.
    /// </summary>
    internal void SetStaffObject(ObjectData staffObject)
    {
        this.staffObject = staffObject;
        int currentZoneUID = staffObject.staff.currentZone;
        bool isEditable = staffObject.staff.GetZone().isEditable;
        DropdownData currentDropDownData = new DropdownData(currentZoneUID, ModelThread.model.playerData.zoneManager.GetZone(currentZoneUID).name);
        List<DropdownData> dropdownData = new List<DropdownData>();
        foreach(var z in ModelThread.model.playerData.zoneManager.GetZones())
        {
            dropdownData.Add(new DropdownData(z.uid, z.name));
        }
        // The create entry is added last, so it appears after all the zones.
        dropdownData.Add(new DropdownData(CreateNew, SS.Get("createNewZone")));
        RenderThread.Do(() =>
        {
            SetOptions(dropdownData);
            SetCurrentDropdownData(currentDropDownData);
            editZoneButton.gameObject.SetActive(isEditable);
            if(Backbone.instance.control.currentTool == ZoneTool.instance)
            {
                if (ZoneTool.instance.IsCurrentZone(currentZoneUID))
                {
                    editZoneButton.isOn = true;
                }
                else
                {
                    editZoneButton.isOn = false;
                }
            }
            else
            {
                editZoneButton.isOn = false;
            }
            
        });
    }

    /// <summary>
    /// Turning the button on reads the zone on the model thread, then sets the tool and its zone on
    /// the render thread. Turning it off just drops to NoTool.
    /// </summary>
    void OnEditZoneClicked(bool isOn)
    {
        if (isOn)
        {
            ModelThread.Do(() =>
            {
                Zone z = staffObject.staff.GetZone();
                RenderThread.Do(() =>
                {
                    Backbone.instance.control.currentTool = ZoneTool.instance;
                    ZoneTool.instance.SetCurrentZone(z);
                });
            });
        }
        else
        {
            Backbone.instance.control.currentTool = NoTool.instance;
        }
    }
}
