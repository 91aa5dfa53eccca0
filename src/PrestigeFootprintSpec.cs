/*
 * Holds the designer-set values for a prestige footprint (prestige amount, thought key, type key,
 * trigger codes and height), fills in default trigger codes, supplies the prestige sticker and
 * search tag, and attaches the per-object data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class PrestigeFootprintSpec : AbstractObjectSpec
{
    public int prestige;
    public string thoughtId;

    /// <summary>
    /// Used as a prefix for localization keys, e.g. "overhead" gives "overheadSearch" and
    /// "overheadSticker".
    /// </summary>
    public string type = "overhead";

    public char[] triggerCodes;

    public int triggerHeight = -1;  // -1 allows triggers to be applied to gates, double type things.

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
        // Without codes from the spec data, the footprint defaults to the 'x' and '.' codes.
        if (triggerCodes == null)
        {
            triggerCodes = new char[] { 'x', '.' };
        }
    }

    public override void CreateData(ObjectData o)
    {
        // Only created when absent, so data already on the object is kept.
        if(o.prestigeFootprint == null)
        {
            o.prestigeFootprint = new PrestigeFootprintData();
        }
    }

    public override void UpdateSearchTags(ObjectSpec spec)
    {
        spec.AddSearchTag(SS.Get(type + "Search"));
    }

    public List<StickerData> GetStickers(Model m)
    {
        List<StickerData> ret = new List<StickerData>();
        // One sticker carrying the prestige value, with the type's sticker text.
        ret.Add(new StickerData("prestige", prestige, SS.Get(type + "Sticker"), 0f));
        return ret;
    }
}
