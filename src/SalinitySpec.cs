/*
 * Declares which water an object tolerates and answers CanGoIn, where null means saltwater and
 * Freshwater means freshwater. It also adds search tags when the DLC is installed, and water
 * stickers when freshwater is present.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class SalinitySpec : AbstractObjectSpec
{
    /// <summary>
    /// Used as a sticker id; water type queries pass null for saltwater, not this string.
    /// </summary>
    public const string Saltwater = "saltwater";
    public const string Freshwater = "freshwater";

    public bool canGoInFreshwater;
    public bool canGoInSaltwater;

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
    }

    public override void CreateData(ObjectData o)
    {
        if(o.salinity == null)
        {
            o.salinity = new SalinityData();
        }
    }

    public override void UpdateSearchTags(ObjectSpec spec)
    {
        if(!ModInfo.IsFreshwaterDLCInstalled())
        {
            return;
        }
        if(canGoInFreshwater)
        {
            spec.AddSearchTag(SS.Get("searchfreshwater"));
        }
        if (canGoInSaltwater)
        {
            spec.AddSearchTag(SS.Get("searchsaltwater"));
        }
    }

    public List<StickerData> GetStickers(Model model)
    {
        // No stickers without freshwater, or for saltwater-only objects, so only
        // freshwater-capable objects show water icons.
        if(!model.IsFreshwaterPresent() || (canGoInSaltwater && !canGoInFreshwater))
        {
            return new List<StickerData>();
        }
        List<StickerData> ret = new List<StickerData>();
        if(canGoInFreshwater)
        {
            ret.Add(new StickerData(Freshwater, null, SS.Get("freshwaterSticker"), 99.0f, StickerData.MaterialType.TransparentIcon));
        }
        if(canGoInSaltwater)
        {
            ret.Add(new StickerData(Saltwater, null, SS.Get("saltwaterSticker"), 100.0f, StickerData.MaterialType.TransparentIcon));
        }
        return ret;
    }

    /// <summary>
    /// With exclusive true, the object must tolerate only the asked type. Both flags set:
    /// (Freshwater, true) is false and (Freshwater, false) is true. Any other string, including
    /// Saltwater, logs an error and returns true.
    /// </summary>
    public bool CanGoIn(string waterType, bool exclusive)
    {
        switch (waterType)
        {
            case Freshwater:
                if (canGoInFreshwater)
                {
                    if (exclusive)
                    {
                        return !canGoInSaltwater;
                    }
                    return true;
                }
                return false;
            case null:
                if (canGoInSaltwater)
                {
                    if (exclusive)
                    {
                        return !canGoInFreshwater;
                    }
                    return true;
                }
                return false;
            default:
                UnityEngine.Debug.LogError("Warning: waterType did not match any water type!");
                return true;
        }
    }
}
