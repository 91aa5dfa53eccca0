/// <summary>
/// Lets equipment attract guests and sometimes have its item taken by them. IsAttractedByMe screens
/// guests by rank and a random ignore chance. AttractionViewedBy pauses the viewer and rolls the
/// steal chance. On success it collects the item to the guest and gives a +5 steal thought if the
/// guest now holds the spec's first item-box entry; otherwise it counts an ordinary equipment view.
/// </summary>
public class GuestStealData : ObjectDataChild
{
    public override void RegisterCallbacks()
    {
        this.o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, new System.Func<ObjectData, bool>(this.IsAttractedByMe));
        this.o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, new System.Action<ObjectData>(this.AttractionViewedBy));
    }

    private bool IsAttractedByMe(ObjectData guestObject)
    {
        // Only guests qualify, and only once the rank number plus one is at least 2.
        if (guestObject.guest == null || this.o.model.playerData.resources.rankNumber + 1 < 2)
        {
            return false;
        }
        if (this.o.model.RandomRange(0, 100) < this.o.model.gameParameters.GetGuestIgnoreEquipmentChance())
        {
            // A guest that ignores the equipment still records it as visited.
            guestObject.guest.attractionsVisitedUID.Add(this.o.uid);
            return false;
        }
        return true;
    }

    private void AttractionViewedBy(ObjectData viewingObject)
    {
        // Pauses the guest and its needs for 60 ticks.
        viewingObject.guest.SetViewing(60);
        if (this.o.model.RandomRange(0, 100) < this.o.model.gameParameters.GetGuestStealChance())
        {
            this.o.Do<ObjectData>(Events.CollectItem, viewingObject);
            if (ItemData.DoesHostHaveItem(viewingObject, this.o.GetSpec().itemBox.items[0]))
            {
                viewingObject.guest.AddThought(5, SS.Get("stealThought", new object[]
                {
                    SS.Get(this.o.GetSpec().itemBox.items[0])
                }), "Facility", this.o.GetCountsAsSpec().GetModifiedId());
            }
            else
            {
                viewingObject.guest.ViewedEquipment(this.o);
            }
        }
        else
        {
            viewingObject.guest.ViewedEquipment(this.o);
        }
        viewingObject.guest.attractionsVisitedUID.Add(this.o.uid);
    }
}
