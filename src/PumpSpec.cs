/*
 * Spec-level pump values (range and tank limit) that answer sticker, range and connection queries
 * at spec level, and attach PumpData to objects.
 */
using System.Collections.Generic;

public class PumpSpec : AbstractObjectSpec
{
    public int range;
    public int tankLimit;

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
        spec.RegisterGet<int>(this, EventsSpec.GetPumpRange, GetPumpRange);
        // This check only requires a tank; the per-object CanConnectTo also applies the tank limit
        // and the water-type rules.
        spec.RegisterGet<ObjectData, bool>(this, EventsSpec.CanConnectTo, CanConnectTo);
    }

    public override void CreateData(ObjectData o)
    {
        // Only created when absent, so existing link data is kept.
        if(o.pump == null)
        {
            o.pump = new PumpData();
        }
    }

    private List<StickerData> GetStickers(Model m)
    {
        List<StickerData> ret = new List<StickerData>();
        // Same entries and values as the first two stickers from PumpData.GetStickers.
        ret.Add(new StickerData("range", range, SS.Get("rangeSticker", range), 10.0f));
        ret.Add(new StickerData("tankLimit", tankLimit, SS.Get("tankLimitSticker", tankLimit), 11.0f));
        return ret;
    }

    private int GetPumpRange()
    {
        return range;
    }

    private bool CanConnectTo(ObjectData o)
    {
        return (o.tank != null);
    }
}
