/*
 * A text button that names a staff member's zone, tinted with that zone's colour. Clicking it
 * opens the zone editor on that zone, and hovering highlights the zone in the world.
 */
using UnityEngine;

public class ZoneButton : FlatTextButton
{
    private ObjectData staffObject;
    private Zone zone;

    public override void CreateUI()
    {
        base.CreateUI();
        OnClick(GoToZoneEditor);
        OnHoverOver(HighlightZone);
        OnHoverOut(HideZone);
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// The zone is read on the calling thread, and the label, colours and staffObject are applied
    /// later in RenderThread.Do. A null zone shows the "everywhere" text in white.
    /// </summary>
    internal void SetStaffObject(ObjectData currentStaff)
    {
        zone = currentStaff.staff.GetZone();
        string zoneName;
        Color color = Color.white;

        if(zone == null)
        {
            zoneName = SS.Get("everywhere");
        }
        else
        {
            zoneName = zone.name;
            color = zone.GetColor();
        }
        RenderThread.Do(() =>
        {
            staffObject = currentStaff;
            Text(zoneName);
            SetFontColorBlock(ZoneToggle.GetFontColorBlock(color)).SetColorBlock(ZoneToggle.GetColorBlock(color));
        });
    }

    /// <summary>
    /// Nothing happens until SetStaffObject's render step has stored the staff, or when the zone is
    /// null. The current zone is set before the staff and before the tool switch.
    /// </summary>
    private void GoToZoneEditor()
    {
        if(staffObject != null && zone != null)
        {
            Backbone.instance.gameUI.zoneUI.SetCurrentZoneFirst(zone);
            Backbone.instance.gameUI.zoneUI.SetStaff(staffObject);
            Backbone.instance.control.currentTool = ZoneTool.instance;
        }
    }

    void HideZone()
    {
        ZoneTool.instance.HideSingleZone(zone);
    }

    void HighlightZone()
    {
        ZoneTool.instance.HighlightSingleZone(zone);
    }
}
