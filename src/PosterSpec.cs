using System.Collections.Generic;
using System.Reflection;

using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// JSON-loaded configuration for a poster: the multipliers that turn counts from connected tanks
/// into ecology, science and prestige, plus the enjoy and complain limits and the text keys used
/// for thoughts and stickers. Load resolves each bonus tag name to a field of AnimalStats and
/// registers a spec-level sticker preview. CreateData gives each object a PosterData, which reads
/// these values.
/// </summary>
public class PosterSpec : AbstractObjectSpec
{
    public int enjoyLimit;
    public float enjoyChance;
    public int complainLimit;
    public string pointIntroString;
    public string pointExplanationString;
    public string seenId;
    public string thoughtString;
    public int prestigePerUniqueChild;
    public int ecologyPerUniqueChild;
    public int sciencePerUniqueChild;
    public List<string> bonusTags;
    public int prestigePerBonusTag;
    public int ecologyPerBonusTag;
    public int sciencePerBonusTag;
    public int ecologyPerPrestigeOfHighestPrestigeChild;
    public int sciencePerPrestigeOfHighestPrestigeChild;
    public float prestigePerPrestigeOfHighestPrestigeChild;
    public int ecologyPerBiggestFamilyGroup;
    public int sciencePerBiggestFamilyGroup;
    public float prestigePerBiggestFamilyGroup;
    public bool useFamilyGroupAsSeenId;
    ObjectSpec spec;

    /// <summary>
    /// Filled by Load, not by JSON. It stays null when bonusTags is null.
    /// </summary>
    [JsonIgnore]
    public List<FieldInfo> bonusTagFields;

    [JsonIgnore]
    public static Color BonusTagColor = Utility.ColorFromHex(0x84FCFFFF);

    public override void Load(ObjectSpec spec)
    {
	spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
	if(bonusTags != null)
	{
	    foreach(string s in bonusTags)
	    {
		// An unknown name adds null rather than being dropped, so each entry keeps the same index
		// as bonusTags, which PosterData uses to look up default tag names.
		FieldInfo fi = typeof(AnimalStats).GetField(s);
		if(bonusTagFields == null)
		{
		    bonusTagFields = new List<FieldInfo>();
		}
		if(fi != null)
		{
		    bonusTagFields.Add(fi);
		}
		else
		{
		    Debug.LogWarning("Warning: Poster {0} bonus tag does not exist in game: {1}".Insert(spec.id, s));
		    bonusTagFields.Add(null);
		}
	    }
	}
	this.spec = spec;
    }
    public override void CreateData(ObjectData o)
    {
	if(o.poster == null)
	{
	    o.poster = new PosterData();
	}
    }

    /// <summary>
    /// Preview stickers built from the spec alone: one per point type that has any positive
    /// multiplier, with " " in place of a value.
    /// </summary>
    List<StickerData> GetStickers(Model m)
    {
	if(!m.IsPostersPresent())
	{
	    return null;
	}
	List<StickerData> retVal = new List<StickerData>();
	if(ecologyPerUniqueChild > 0 || ecologyPerBonusTag > 0 || ecologyPerBiggestFamilyGroup > 0 || ecologyPerPrestigeOfHighestPrestigeChild > 0)
	{
	    retVal.Add(new StickerData("ecology", " ", SS.Get(pointIntroString, SS.Get("ecology"), "ecology"), 0, 0));
	}
	if(sciencePerUniqueChild > 0 || sciencePerBonusTag > 0 || sciencePerBiggestFamilyGroup > 0 || sciencePerPrestigeOfHighestPrestigeChild > 0)
	{
	    retVal.Add(new StickerData("science", " ", SS.Get(pointIntroString, SS.Get("science"), "science"), 1, 0));
	}
	if(prestigePerUniqueChild > 0 || prestigePerBonusTag > 0 || prestigePerBiggestFamilyGroup > 0 || prestigePerPrestigeOfHighestPrestigeChild > 0)
	{
	    retVal.Add(new StickerData("prestige", " ", SS.Get(pointIntroString, SS.Get("prestige"), "prestige"), 2, 0));
	}
	// Always added, with sort order 99, whether or not any point stickers were added.
	retVal.Add(StickerData.Model("1", SS.Get("posterLimit1PerTank"), spec.fbx.name, 99)); //storing model id in text is dodgy but there's no other way with the Get
	return retVal;
    }
}
