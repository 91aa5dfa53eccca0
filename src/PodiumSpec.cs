/*
 * Holds podium settings: talkAngle sets which way the speaker faces, and range bounds the tank
 * search. CreateData attaches PodiumData when it is missing, and Load registers a single "all
 * points" sticker.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class PodiumSpec : AbstractObjectSpec
{
    public int talkAngle;
    public int range;

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
    }

    public override void CreateData(ObjectData o)
    {
        if(o.podium == null)
        {
            o.podium = new PodiumData();
        }
    }

    private List<StickerData> GetStickers(Model m)
    {
        List<StickerData> sds = new List<StickerData>();

        sds.Add(new StickerData("all_points_colored", null, SS.Get("podiumSticker")));

        return sds;
    }
}
