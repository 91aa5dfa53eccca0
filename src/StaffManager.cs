/*
 * Keeps the staff roster twice: as UIDs, which are serialised, and as ObjectData references, which
 * Init rebuilds from those UIDs after loading. AddStaff and RemoveStaff keep both collections in
 * step and refresh the staff window through RenderThread.Do. Copies of the roster are drawn from
 * ListPool, and design selection records every id it hands out so random picks try to avoid
 * repeats.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StaffManager
{
    public List<int> staffUIDs = new List<int>(); // Used on loading to ensure all references are restored appropriately. We want this to be updated when staff are removed.
    public HashSet<string> usedStaffSpecs = new HashSet<string>();
    [JsonIgnore]
    public HashSet<ObjectData> staffObjects = new HashSet<ObjectData>();
    private Model model;

    /// <summary>
    /// UIDs that resolve to no object, or to one without a staff component, are skipped but stay in
    /// staffUIDs.
    /// </summary>
    public void Init(Model model)
    {
        this.model = model;

        foreach (int uid in staffUIDs)
        {
            ObjectData obj = model.GetObjectByUID(uid);
            if (obj != null && obj.staff != null)
                staffObjects.Add(obj);
        }
    }

    /// <summary>
    /// The returned list comes from ListPool rather than being newly allocated.
    /// </summary>
    public List<ObjectData> GetStaffCopy()
    {
        List<ObjectData> list = ListPool<ObjectData>.GetList();
        list.AddRange(staffObjects);
        return list;
    }

    /// <summary>
    /// Ascending by dayTickHired, so the earliest hire comes first.
    /// </summary>
    public List<ObjectData> GetStaffCopyOrderedByHireTick()
    {
        List<ObjectData> list = ListPool<ObjectData>.GetList();
        list.AddRange(staffObjects.OrderBy(s => s.staff.dayTickHired));
        return list;
    }

    /// <summary>
    /// The hire tick is stamped before queueing. Without an entrance the staff member is still
    /// counted but never queued to enter.
    /// </summary>
    public void AddStaff(ObjectData o)
    {
        staffObjects.Add(o);
        o.staff.dayTickHired = model.dayTick.ToTicks();
        staffUIDs.Add(o.uid);

        ObjectData entrance = model.GetObjectByTag("entrance");
        if (entrance != null)
        {
            entrance.entrance.AddToEnterQueue(o);
        }
        else
        {
            Debug.LogError("Error: No entrance for staff to enter via.");
        }

        RenderThread.Do(() =>
        {
            if (SingletonPrefab<Backbone>.instance.gameUI != null)
                SingletonPrefab<Backbone>.instance.gameUI.windowManager.staffWindow.manage.SetNumberOfStaffUpdated();
        });
    }

    /// <summary>
    /// Starts at a random index and walks forward with wraparound to the first design whose id is
    /// unused; if a full loop finds none, it falls back to the starting design. The chosen id is
    /// then marked used.
    /// </summary>
    internal StaffDesign GetRandomStaffDesign()
    {
        int index = model.RandomRange(0, SingletonPrefab<Backbone>.instance.store.staffList.Count - 1);
        int currentIndex = index;
        // Pick the first unused staffDesign we can find, starting from our random starting index.
        // This doesn't guarantee an unused design.
        if (usedStaffSpecs.Count > 0)
        {
            while (usedStaffSpecs.Contains(SingletonPrefab<Backbone>.instance.store.staffList[currentIndex].id))
            {
                currentIndex = (currentIndex + 1) % SingletonPrefab<Backbone>.instance.store.staffList.Count;
                // If we made it back to where we started, just use this one
                if (currentIndex == index)
                    break;
            }
        }
        var staffDesign = SingletonPrefab<Backbone>.instance.store.staffList[currentIndex];
        usedStaffSpecs.Add(staffDesign.id);
        return staffDesign;
    }

    internal StaffDesign GetStaffDesign(string staffId)
    {
        usedStaffSpecs.Add(staffId);
        return SingletonPrefab<Backbone>.instance.store.staffById[staffId];
    }

    public void RemoveStaff(ObjectData o)
    {
        staffUIDs.Remove(o.uid);
        staffObjects.Remove(o);

        RenderThread.Do(() =>
        {
            if (SingletonPrefab<Backbone>.instance.gameUI != null)
                SingletonPrefab<Backbone>.instance.gameUI.windowManager.staffWindow.manage.SetNumberOfStaffUpdated();
        });
    }

    /// <summary>
    /// Counts only staff whose zone is editable.
    /// </summary>
    internal int GetNumberStaffAssignedToZones()
    {
        int numStaff = 0;
        foreach (ObjectData staff in staffObjects)
        {
            if (staff.staff.GetZone().isEditable)
                numStaff++;
        }
        return numStaff;
    }
}
