/*
 * The zone tool's side panel. It holds a pooled list of ZoneToggle rows in one toggle group, a
 * "create new zone" row kept last, and a back button that leaves the tool. currentZone and
 * currentStaff are shared with every row. Setting the staff or changing zones refreshes every
 * row's staff grid. After a refresh the whole list is scaled down as the total number of grid rows
 * grows. Populate builds the rows once and on later calls only re-syncs them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ZoneUI : UIObject
{
    /// <summary>
    /// The create row stays visible while there are at most this many zone rows. The list also
    /// counts the create row itself, hence the +1 check below.
    /// </summary>
    const int MaxZoneButtons = 20;
    /// <summary>
    /// Total grid rows that fit at full scale. More rows than this shrink the list proportionally.
    /// </summary>
    const int MaxZoneButtonsNoScale = 14;
    ObjectPoolContainer zoneButtonPool;
    ToggleGroup toolGroup;
    Layout buttonLayout;
    ZoneToggle createNewZoneButton;
    Zone currentZone;
    public ObjectData currentStaff;

    List<ZoneToggle> currentZoneButtons = new List<ZoneToggle>();

    public override void CreateUI()
    {
        
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        Anchor(AnchorPresets.StretchAll).Pivot(UIAnchor.MiddleLeft).Offset(30, 30, 30, 30);
        toolGroup = gameObject.AddComponent<ToggleGroup>();
        // With switch-off disallowed, the group keeps one zone row on at a time.
        toolGroup.allowSwitchOff = false;
        Add(out zoneButtonPool).SetCreateMethod(CreateButton);
        OpenStyle(StyleSheet.BuildWindow);
        Add(out buttonLayout).Vertical().Spacing(1).DisableChildForceExpandWidth().DisableChildForceExpandHeight().Anchor(UIAnchor.MiddleLeft);
        CloseStyle();
        OpenStyle(StyleSheet.ExitFromZoneTool);
        Add<FlatImageTextButton>().Image("left_chevron").Text(SS.Get("backOutOfZoneTool")).OnClick(ExitZoneUI)
            .Anchor(UIAnchor.BottomLeft).Pivot(UIAnchor.BottomLeft).Width(220).Height(65);
        CloseStyle();
        buttonLayout.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        gameObject.SetActive(false);
    }

    public override void Style()
    {
    }

    internal void SetCurrentZoneUI(int zoneId)
    {
        ModelThread.Do(() =>
        {
            var zone = ModelThread.model.playerData.zoneManager.GetZone(zoneId);
            if (zone == null)
                return;
            RenderThread.Do(() =>
            {
                currentZone = zone;
                ZoneTool.instance.SetCurrentZone(currentZone);
            });
        });
    }

    /// <summary>
    /// currentStaff is copied before queueing, so a selection change made before the model thread
    /// runs does not redirect the assignment. Each assignment raises the zone's lastZoneOrder and
    /// stores it on the staff member, so the most recently assigned staff member has the highest
    /// order in that zone.
    /// </summary>
    public void AssignCurrentStaffToZone(int zoneId)
    {
        var cachedStaffObject = currentStaff;
        ModelThread.Do(() =>
        {
            var z = ModelThread.model.playerData.zoneManager.GetZone(zoneId);
            if (z == null)
                return;
            cachedStaffObject.staff.currentZone = z.uid;
            z.lastZoneOrder++;
            cachedStaffObject.staff.zoneOrder = z.lastZoneOrder;
            RenderThread.Do(() =>
            {
                UpdateStaffGrids();
            });
        });
    }

    /// <summary>
    /// Stores the zone without touching the tool. A later Populate then turns on the matching row.
    /// </summary>
    internal void SetCurrentZoneFirst(Zone zone)
    {
        currentZone = zone;
    }

    internal void SetStaff(ObjectData staffObject)
    {
        currentStaff = staffObject;
        UpdateStaffGrids();
    }

    /// <summary>
    /// Resetting localScale compensates for SetParent keeping world scale under a scaled
    /// buttonLayout. SetOn turns the new row on, which in the group switches the previous row off.
    /// The create row is then moved back to the end.
    /// </summary>
    internal void CreateNewToggle(ZoneButtonData zD)
    {
        ZoneToggle t = zoneButtonPool.GetInstance<ZoneToggle>();
        t.rectTransform.SetParent(buttonLayout.rectTransform);
        t.rectTransform.localScale = Vector3.one;
        t.SetZone(this, zD);
        currentZoneButtons.Add(t);
        t.SetOn();
        ShowHideCreateButton();
        UpdateStaffGrids();
    }

    /// <summary>
    /// The current zone is checked before the row goes back to the pool. If it was the current
    /// zone, the everywhere row is toggled on so a zone stays selected.
    /// </summary>
    internal void RemoveZoneButton(ZoneToggle zoneToggle)
    {
        bool wasCurrentZone = false;
        if (zoneToggle.IsThisZone(currentZone))
        {
            wasCurrentZone = true;
        }
        zoneButtonPool.ReturnToPool(zoneToggle);
        currentZoneButtons.Remove(zoneToggle);
        if(wasCurrentZone)
        {
            foreach(var z in currentZoneButtons)
            {
                if(z.IsEverywhereZone())
                {
                    z.SetOn();
                    UpdateStaffGrids();
                }
            }
        }
        else
            UpdateStaffGrids();
        ShowHideCreateButton();
    }
    /// <summary>
    /// Serves as the pool's create method. Three styles are opened and closed in reverse order
    /// around adding the row, and each new row joins toolGroup.
    /// </summary>
    ZoneToggle CreateButton()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.BuildWindow);
        OpenStyle(StyleSheet.ZoneButton);
        buttonLayout.Add(out ZoneToggle t).SetToggleGroup(toolGroup);
        CloseStyle();
        CloseStyle();
        CloseStyle();
        return t;
    }

    /// <summary>
    /// On later calls, when rows already exist, only the current zone's row is toggled and the
    /// grids are refreshed. The first call reads all zones on the model thread. On the render
    /// thread it then adds the create row first and one row per zone, toggling on the row for
    /// currentZone.
    /// </summary>
    public void Populate()
    {
        if(currentZoneButtons.Count > 0)
        {
            foreach(var t in currentZoneButtons)
            {
                if(t.IsThisZone(currentZone))
                {
                    t.SetOn();
                }
            }
            
            UpdateStaffGrids();
            return;
        }
        ModelThread.Do(() =>
        {
            var zoneData = new List<ZoneButtonData>();
            var zones = ModelThread.model.playerData.zoneManager.GetZones();
            foreach(var z in zones)
            {
                zoneData.Add(new ZoneButtonData(z));
            }
            RenderThread.Do(() =>
            {
                var t = zoneButtonPool.GetInstance<ZoneToggle>();
                t.rectTransform.SetParent(buttonLayout.rectTransform);
                t.SetCreateNewZone(this);
                currentZoneButtons.Add(t);
                createNewZoneButton = t;
                foreach (var zD in zoneData)
                {
                    t = zoneButtonPool.GetInstance<ZoneToggle>();
                    t.rectTransform.SetParent(buttonLayout.rectTransform);
                    t.SetZone(this, zD);
                    currentZoneButtons.Add(t);
                    if (t.IsThisZone(currentZone))
                    {
                        t.SetOn();
                        
                    }
                }
                ShowHideCreateButton();
                UpdateStaffGrids();
            });
        });
    }

    /// <summary>
    /// With 20 zones plus the create row the count is 21 and the create row stays, moved last. A
    /// 21st zone makes 22 and hides it.
    /// </summary>
    private void ShowHideCreateButton()
    {
        if (currentZoneButtons.Count <= MaxZoneButtons + 1)
        {
            createNewZoneButton.rectTransform.SetAsLastSibling();
            createNewZoneButton.rectTransform.gameObject.SetActive(true);
        }
        else
        {
            createNewZoneButton.rectTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Scale is 14 divided by the total grid rows, clamped to 0.5 through 1. For example, 20 rows
    /// give 0.7, 10 rows give 1.4 clamped to 1, and 40 rows give 0.35 clamped to 0.5.
    /// </summary>
    void UpdateScale()
    {
        float totalRows = 0;
        foreach(var t in currentZoneButtons)
        {
            totalRows += t.GetRows();
        }
        float result = (MaxZoneButtonsNoScale / totalRows).Clamp(0.5f, 1f);
        
        buttonLayout.rectTransform.localScale = (Vector3.one * result).SetZ(1);
    }

    /// <summary>
    /// Every row queues its own update. Scaling is sent through the same
    /// ModelThread-then-RenderThread hop, so it is queued behind those updates and reads their new
    /// row counts.
    /// </summary>
    void UpdateStaffGrids()
    {
        foreach(var t in currentZoneButtons)
        {
            t.UpdateStaff(currentStaff);
        }
        ModelThread.Do(() =>
        {
            RenderThread.Do(() =>
            {
                UpdateScale();
            });
        });
    }


    void ExitZoneUI()
    {
        Backbone.instance.control.currentTool = NoTool.instance;
    }

    /// <summary>
    /// A copy of a zone's display fields, taken on the model thread so the render thread can build
    /// rows from it.
    /// </summary>
    public class ZoneButtonData
    {
        public int uid;
        public string name;
        public Color color;
        public bool isEditable;
        public ZoneButtonData(Zone z)
        {
            uid = z.uid;
            name = z.name;
            color = z.GetColor();
            isEditable = z.isEditable;
        }
    }
}
