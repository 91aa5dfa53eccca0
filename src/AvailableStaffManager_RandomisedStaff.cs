using System.Collections.Generic;

public partial class AvailableStaffManager
{
    /// <summary>
    /// Adds one staff member made from the next design in designedStaffOrder, named with the next
    /// random guest name. With forcedSkill, the first queued design that has that skill is taken
    /// instead; if none has it, the next one is. The queue is rebuilt once it runs out.
    /// </summary>
    private void AddRandomisedStaff(string forcedSkill = null)
    {
        if (designedStaffOrder == null || designedStaffOrder.Count == 0)
        {
            designedStaffOrder = null;
            GenerateDesignedStaffOrder();
        }

        List<string> order = new List<string>(designedStaffOrder);
        int index = forcedSkill == null ? -1 : order.FindIndex(id => SingletonPrefab<Backbone>.instance.store.staffById[id].skills.ContainsKey(forcedSkill));
        if (index < 0)
        {
            index = 0;
        }
        string staffId = order[index];
        order.RemoveAt(index);
        designedStaffOrder = new Queue<string>(order);

        ObjectData staff = model.CreateObjectDataOnly("aquarist");
        staff.staff.ManualCreate(staffId);
        RefillNameListIfEmpty();
        staff.SetName(SS.Get("guestName" + randomisedStaffNameNumbers.Dequeue()));
        availableStaffUIDs.Add(staff.uid);
        availableStaff.Add(staff);
    }
}
