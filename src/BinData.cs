/// <summary>
/// Makes a bin attract any guest who hosts an item ready to bin. When such a guest views the bin,
/// the guest is set viewing for the spec's binTime, and the first hosted item found ready to bin is
/// removed from the model.
/// </summary>
public class BinData : ObjectDataChild {
    private BinSpec spec;

    public override void RegisterCallbacks () {
        o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
        o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
        this.spec = o.GetSpec().bin;
    }

    private bool IsAttractedByMe(ObjectData viewingObject) {
        var removedItem = viewingObject.hosting.GetChild(o => o.item != null && o.item.IsReadyToBin());
        return removedItem != null;
    }

    private void AttractionViewedBy(ObjectData viewingObject) {
        viewingObject.guest.SetViewing(spec.binTime);
        var removedItem = viewingObject.hosting.GetChild(o => o.item != null && o.item.IsReadyToBin());
        if (removedItem != null) {
            o.model.RemoveObject(removedItem);
        }
    }
}
