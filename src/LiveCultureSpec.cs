/*
 * Builds the sticker list for a live-culture object and sizes its culture from the item box
 * capacity. Load registers GetStickers as the handler for the GetStickers event and keeps the spec
 * for later use. CreateData gives each object data a LiveCultureData only if it has none. Each
 * item box entry gets one sticker followed by that item's own stickers, and a feed sticker goes
 * last.
 */
using System.Collections.Generic;
using UnityEngine;


public class LiveCultureSpec : AbstractObjectSpec {

    private ObjectSpec spec;

    public string feedItem;

    public int feedDifficulty = 30;

    public override void Load(ObjectSpec spec) {
        spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
        this.spec = spec;
    }

    public override void CreateData(ObjectData o) {
        if (o.liveCulture == null) {
            o.liveCulture = new LiveCultureData();
        }
    }

    private List<StickerData> GetStickers(Model m) {
        List<StickerData> stickers = new List<StickerData>();

        // Only the per-item stickers advance i, so the feed sticker's number is the item count
        // plus one; with two items the numbers are 1, 2, then 3.
        int i = 1;
        foreach (string id in spec.itemBox.items) {
            ObjectSpec itemSpec = Backbone.instance.store.allObjectSpecs[id];
            stickers.Add(
                new StickerData(GetStartingCultureSize(), SS.Get("itemBoxLiveCultureSticker", GetStartingCultureSize(), SS.Get(itemSpec.id)) + SS.Get("itemBoxLiveCultureSpecSticker"), itemSpec.id, i, 0)
            );
            i++;

            List<StickerData> childStickers = itemSpec.Get<Model, List<StickerData>>(EventsSpec.GetStickers, m);
            if (childStickers != null) {
                stickers.AddRange(childStickers);
            }
        }
        
        stickers.Add(
            new StickerData(GetStartingCultureSize(), SS.Get("liveCultureFeedSticker", SS.Get(feedItem)), feedItem, i, 0)
        );

        return stickers;
    }

    /// <summary>
    /// Integer division applies here and in GetMinCapacity: a capacity of 10 gives a start of 5 and
    /// a minimum of 2.
    /// </summary>
    public int GetStartingCultureSize() {
        return spec.itemBox.capacity / 2;
    }

    internal int GetMaxCapacity() {
        return spec.itemBox.capacity;
    }

    internal int GetMinCapacity() {
        return spec.itemBox.capacity / 4;
    }
}
