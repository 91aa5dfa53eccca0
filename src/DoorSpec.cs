/*
 * Only when a tooltip is set does the door spec register a sticker provider. It returns one
 * "blockGuest" sticker carrying the localized tooltip. CreateData attaches a DoorData when none
 * exists.
 */
using System.Collections.Generic;
public class DoorSpec : AbstractObjectSpec
{
    private ObjectSpec spec;

    public string tooltip;

    public override void Load(ObjectSpec spec)
    {
        if(tooltip != null)
        {
            spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
        }
        this.spec = spec;
    }

    public override void CreateData(ObjectData o)
    {
        if (o.door == null)
        {
            o.door = new DoorData();
        }
    }

    List<StickerData> GetStickers(Model m)
    {
        List<StickerData> list = new List<StickerData>();
        list.Add(new StickerData("blockGuest", null, SS.Get(tooltip)));

        return list;
    }
}
