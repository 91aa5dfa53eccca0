/*
 * Gives a poster object its point values, based on the animals hosted in the tanks it is connected
 * to. Each tank takes at most one poster. The tank-uid to poster-uid map lives in the model's
 * shared "poster" link table, and a connect check that refuses occupied tanks enforces the limit.
 * Stats are recomputed on load, on connect, whenever a connected tank raises SystemUpdated, and
 * after a disconnect or removal. GetUniqueSpecCountAndPopulateTagsEtc fills static scratch fields
 * that are shared by every poster, so each caller must read them and then clear MatchedTags and
 * FamilyCounts before another poster computes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using UnityEngine;

public class PosterData : ObjectDataChild
{
    /// <summary>
    /// Set in RegisterCallbacks from the owning object's spec.
    /// </summary>
    private PosterSpec spec;
    /// <summary>
    /// Created on the first SetupStats call and then reused. AddPrestigeData reads it.
    /// </summary>
    private AnimalStats stats;
    /// <summary>
    /// When set, replaces spec.seenId in GetSeenId. SetupStats fills it only when
    /// useFamilyGroupAsSeenId is true.
    /// </summary>
    private string seenId;
    private static string None = "animalNone";

    /// <summary>
    /// Read from the model on each access, so every poster sees the same table.
    /// </summary>
    AutoPrimitiveDictionary<int, int> posterByTank
    {
	get
	{
	    return GetPosterByTank(o.model);
	}
    }
    
    /// <summary>
    /// Added to the object's connect checks in Init. A tank that already has a poster cannot take
    /// another.
    /// </summary>
    bool CanConnectToTank(ObjectData tank)
    {
	return !posterByTank.ContainsKey(tank.uid);
    }

    void SetTankPoster(ObjectData tank, ObjectData poster)
    {
	if(posterByTank.ContainsKey(tank.uid))
	{
	    // Logs the clash but still overwrites the entry with this poster.
	    Debug.LogWarning("Warning: tank {0} already has a poster {1}".Insert(tank.name, poster.name));
	}
	posterByTank[tank.uid] = poster.uid;
    }

    void RemoveTankPoster(ObjectData tank)
    {
	posterByTank.Remove(tank.uid);
    }

    public static AutoPrimitiveDictionary<int, int> GetPosterByTank(Model m)
    {
	return m.interaction.link["poster"];
    }

    public override void RegisterCallbacks()
    {
	o.RegisterDo(this,  Events.Init,  Init);
	o.RegisterDo(this,  Events.PostLoad,  PostLoad);
	o.RegisterDo<ObjectData>(this,  Events.ConnectTo,  ConnectTo);
	o.RegisterDo<List<PrestigeData>, ObjectData>(this,  Events.AddPrestigeData,  AddPrestigeData);
	o.RegisterGet<List<StickerData>>(this,  Events.GetStickers,  GetStickers);
	o.RegisterGet<AnimalStats>(this,  Events.GetAnimalStats,  GetAnimalStats);
	o.RegisterGet<bool>(this,  Events.DoesNotContributeToCombinedPointValueObjective,  DoesNotContributeToCombinedPointValueObjective);
	o.RegisterDo<ObjectData>(this,  Events.DisconnectObjectFromConnector,  DisconnectObjectFromConnector);
	o.RegisterDo(this,  Events.RemovedFromGameWorld,  RemovedFromGameWorld);
	spec = o.GetSpec().poster;
    }

    private void Init()
    {
	if(!o.model.IsPostersPresent())
	{
	    return;
	}
	o.connectTo.OtherCanConnectChecks += CanConnectToTank;
    }

    /// <summary>
    /// After loading, rebuilds the tank links and SystemUpdated subscriptions from the saved
    /// connections.
    /// </summary>
    void PostLoad()
    {
	if(!o.model.IsPostersPresent())
	{
	    return;
	}
	SetupStats();
	var l = o.Get<List<ObjectData>>(Events.GetConnectedObjects);
	foreach(ObjectData od in l)
	{
	    SetTankPoster(od, o);
	    od.RegisterDo(this, Events.SystemUpdated, ConnectedTankSystemUpdated);
	}
	// The pooled list goes back to the pool here, so it must not be used after this line.
	ExtensionMethods.ReturnToListPool(l);
    }

    void ConnectTo(ObjectData connectToObj)
    {
	if(!o.model.IsPostersPresent())
	{
	    return;
	}
	SetupStats();
	SetTankPoster(connectToObj, o);
	connectToObj.RegisterDo(this, Events.SystemUpdated, ConnectedTankSystemUpdated);
    }

    private void ConnectedTankSystemUpdated()
    {
	SetupStats();
    }

    private void SetupStats()
    {
	if(stats == null)
	{
	    stats = new AnimalStats();
	    stats.ecology = new AnimalStats.EcologyValue();
	    stats.science = new AnimalStats.ScienceValue();
	    stats.prestige = new AnimalStats.PrestigeValue();
	    stats.Load(o.GetSpec(), 0, false);
	}

	// This call fills MatchedTags, FamilyCounts and HighestPrestige, which the formulas below
	// depend on.
	int myCount = GetUniqueSpecCountAndPopulateTagsEtc();

	// If no family was counted, FirstOrDefault yields a null key and a value of 0, so the family
	// term adds nothing. On a tie, the stable sort keeps the family enumerated first.
	KeyValuePair<string, int> mostCommonFamilyGroupPair = FamilyCounts.OrderByDescending(kvp => kvp.Value).FirstOrDefault();

	// Example: two points per unique child, one per bonus tag and three per largest family, with
	// four unique species, two tags and a largest family of three, gives 4*2 + 2*1 + 3*3 = 19.
	stats.ecology.value =
	    myCount * spec.ecologyPerUniqueChild +
	    MatchedTags.Count * spec.ecologyPerBonusTag +
	    spec.ecologyPerBiggestFamilyGroup * mostCommonFamilyGroupPair.Value +
	    spec.ecologyPerPrestigeOfHighestPrestigeChild * HighestPrestige;
	stats.science.value =
	    myCount * spec.sciencePerUniqueChild +
	    MatchedTags.Count * spec.sciencePerBonusTag +
	    spec.sciencePerBiggestFamilyGroup * mostCommonFamilyGroupPair.Value +
	    spec.sciencePerPrestigeOfHighestPrestigeChild * HighestPrestige;
	// The prestige multipliers for family and highest prestige are floats, so each of those terms
	// is rounded on its own before summing.
	stats.prestige.value =
	    myCount * spec.prestigePerUniqueChild +
	    MatchedTags.Count * spec.prestigePerBonusTag +
	    Mathf.RoundToInt(spec.prestigePerBiggestFamilyGroup * mostCommonFamilyGroupPair.Value) +
	    Mathf.RoundToInt(spec.prestigePerPrestigeOfHighestPrestigeChild * HighestPrestige);

	// The stats values must be set before points are rebuilt from them.
	stats.UpdateBasicPoints();
	o.pointGenerator.UpdatePointValue(false);
	if(spec.useFamilyGroupAsSeenId)
	{
	    seenId = mostCommonFamilyGroupPair.Key;
	}
	else
	{
	    seenId = null;
	}

	// Cleared here because GetUniqueSpecCountAndPopulateTagsEtc resets only the prestige fields
	// and adds to these.
	MatchedTags.Clear();
	FamilyCounts.Clear();
    }
    
    int GetUniqueSpecCountAndPopulateTagsEtc()
    {
	var l = o.Get<List<ObjectData>>(Events.GetConnectedObjects);
	int uniqueChildCount = 0;
	AnimalStats cStat;
	// Species are deduplicated by ObjectSpec, so several animals of one species count once.
	HashSet<ObjectSpec> alreadyFound = new HashSet<ObjectSpec>();
	HighestPrestige = 0;
	HighestPrestigeAnimal = None;
	foreach(ObjectData od in l)
	{
	    if(od.hosting != null)
	    {
		foreach(ObjectData cod in od.hosting.GetObjectsHostedOnMe())
		{
		    cStat = cod.Get<AnimalStats>(Events.GetAnimalStats);
		    // Every hosted animal is considered, including repeats of one species. The strict
		    // comparison keeps the first animal found on a tie. If no animal has prestige above 0,
		    // the animal stays None.
		    if(cod.animal != null && cStat != null && cStat.prestige.value > HighestPrestige)
		    {
			HighestPrestige = cStat.prestige.value;
			HighestPrestigeAnimal = cod.GetModifiedId();
		    }

		    if(!alreadyFound.Contains(cod.GetSpec()))
		    {
			alreadyFound.Add(cod.GetSpec());

			if(cod.animal != null)
			{
			    uniqueChildCount++;
			    string menuTag = cod.GetSpec().GetMenuTag();
			    if(menuTag != null)
			    {
				// Each distinct animal species with a menu tag adds one to its family, so the
				// largest family is the number of distinct species sharing a tag.
				FamilyCounts[menuTag]++;
			    }
			}

			if(spec.bonusTagFields != null && cStat != null)
			{
			    for(int fieldIndex = 0; fieldIndex < spec.bonusTagFields.Count; fieldIndex++)
			    {
				FieldInfo fi = spec.bonusTagFields[fieldIndex];
				if(fi != null)
				{
				    // A tag matches when the child's stats hold a non-null CareRequirement in that
				    // field. bonusTagFields keeps the same indices as bonusTags, so fieldIndex
				    // finds the default name.
				    var cr = fi.GetValue(cStat) as AnimalStats.CareRequirement;
				    if(cr != null)
				    {
					string r = SS.Get(cr.customNameCode == null ? spec.bonusTags[fieldIndex] : cr.customNameCode);
					if(!MatchedTags.Contains(r))
					{
					    MatchedTags.Add(r);
					}
				    }
				}
			    }
			}
		    }
		}
	    }
	}
	ExtensionMethods.ReturnToListPool(l);
	return uniqueChildCount;
    }

    static HashSet<ObjectSpec> alreadyFound = new HashSet<ObjectSpec>();
    /// <summary>
    /// Static scratch state shared by all posters; see the order of use described for SetupStats.
    /// </summary>
    static List<string> MatchedTags = new List<string>();
    static AutoPrimitiveDictionary<string, int> FamilyCounts = new AutoPrimitiveDictionary<string, int>();
    static int HighestPrestige = 0;
    static string HighestPrestigeAnimal;

	private void AddPrestigeData(List<PrestigeData> list, ObjectData guest)
    {
	SeenHistory sh = guest.guest.seen;
	// Returns nothing unless the prestige value is positive and a chance roll under
	// spec.enjoyChance passes.
	int enjoyValue = stats.prestige.value;
	if(enjoyValue > 0 && o.model.RandomRange(0f, 1f) < spec.enjoyChance)
	{
	    int rand = o.model.RandomRange(1, enjoyValue);
	    int seenCount;
	    // sid is only used in message text. The seen history is keyed by the raw GetSeenId value.
	    string sid = GetSeenId();
	    if(SS.Exists(sid))
	    {
		sid = SS.Get(sid);
	    }
	    // Example with enjoyLimit 2 and complainLimit 4: the first two visits enjoy (count 1, then
	    // 2). The third raises the count to 3 with no message. The fourth reaches 4 and adds the
	    // zero-value complaint.
	    if(!sh.unique.TryGetValue(GetSeenId(), out seenCount) || seenCount < spec.enjoyLimit)
	    {
		list.Add(new PrestigeData(rand, 
			SS.Get(spec.thoughtString, SS.Get(o.GetModifiedId()), sid),
			o, 
			guest, 
			"Poster",
			o.GetCountsAsSpec().GetModifiedId()));
		// A failed TryGetValue leaves seenCount at 0, so both branches store seenCount + 1.
		if(seenCount == 0)
		{
		    sh.unique[GetSeenId()] = 1;
		}
		else
		{
		    sh.unique[GetSeenId()] = seenCount + 1;
		}
	    }
	    else
	    {
		seenCount++;
		sh.unique[GetSeenId()] = seenCount;
		
		if(seenCount >= spec.complainLimit)
		{
		    list.Add(new PrestigeData(0, 
			    SS.Get(spec.thoughtString+".limit", SS.Get(o.GetModifiedId()), sid),
			    o, 
			    guest, 
			    "Poster",
			    o.GetCountsAsSpec().GetModifiedId()));
		}
	    }
	}
    }

    List<StickerData> GetStickers()
    {
	if(!o.model.IsPostersPresent())
	{
	    return null;
	}
	List<StickerData> retVal = new List<StickerData>();
	
	// Repeats the SetupStats formulas, but keeps every value as an int and builds explanation text
	// instead of updating stats.
	int uniqueChildCount = GetUniqueSpecCountAndPopulateTagsEtc();

	KeyValuePair<string, int> mostCommonFamilyGroupPair = FamilyCounts.OrderByDescending(kvp => kvp.Value).FirstOrDefault();
	string mostCommonFamilyGroup = mostCommonFamilyGroupPair.Key;
	if(mostCommonFamilyGroup == null)
	{
	    mostCommonFamilyGroup = None;
	}

	int ecologyValue = 
	    uniqueChildCount * spec.ecologyPerUniqueChild +
	    MatchedTags.Count * spec.ecologyPerBonusTag +
	    spec.ecologyPerBiggestFamilyGroup * mostCommonFamilyGroupPair.Value +
	    spec.ecologyPerPrestigeOfHighestPrestigeChild * HighestPrestige;
	int scienceValue = 
	    uniqueChildCount * spec.sciencePerUniqueChild +
	    MatchedTags.Count * spec.sciencePerBonusTag +
	    spec.sciencePerBiggestFamilyGroup * mostCommonFamilyGroupPair.Value +
	    spec.sciencePerPrestigeOfHighestPrestigeChild * HighestPrestige;
	int prestigeValue = 
	    uniqueChildCount * spec.prestigePerUniqueChild +
	    MatchedTags.Count * spec.prestigePerBonusTag +
	    Mathf.RoundToInt(spec.prestigePerBiggestFamilyGroup * mostCommonFamilyGroupPair.Value) +
	    Mathf.RoundToInt(spec.prestigePerPrestigeOfHighestPrestigeChild * HighestPrestige);

	StringBuilder eb = null;
	StringBuilder sb = null;
	StringBuilder pb = null;

	// A builder is made only for a non-zero point type, and only those types produce a sticker.
	if(ecologyValue != 0)
	{
	    eb = new StringBuilder();
	    eb.Append(SS.Get(spec.pointIntroString, SS.Get("ecology"), "ecology"));
	    eb.Append("\n\n");
	}
	if(scienceValue != 0)
	{
	    sb = new StringBuilder();
	    sb.Append(SS.Get(spec.pointIntroString, SS.Get("science"), "science"));
	    sb.Append("\n\n");
	}
	if(prestigeValue != 0)
	{
	    pb = new StringBuilder();
	    pb.Append(SS.Get(spec.pointIntroString, SS.Get("prestige"), "prestige"));
	    pb.Append("\n\n");
	}

	string tagString = string.Empty;
	if(MatchedTags.Count > 0)
	{
	    tagString = string.Join(", ", MatchedTags.ToArray()).ColoriseText(PosterSpec.BonusTagColor);
	}
	if(eb != null)
	{
	    eb.AppendLine(SS.Get(spec.pointExplanationString,
            SS.Get("ecology"),
            "ecology",
            ecologyValue,
            uniqueChildCount,
            spec.ecologyPerUniqueChild,
            MatchedTags.Count,
            spec.ecologyPerBonusTag,
            tagString,
            HighestPrestige,
            spec.ecologyPerPrestigeOfHighestPrestigeChild,
            SS.Get(HighestPrestigeAnimal),
            spec.ecologyPerBiggestFamilyGroup,
            SS.Get(mostCommonFamilyGroup),
            mostCommonFamilyGroupPair.Value));
	}
	if(sb != null)
	{
	    sb.AppendLine(SS.Get(spec.pointExplanationString,
            SS.Get("science"),
            "science",
            scienceValue,
            uniqueChildCount,
            spec.sciencePerUniqueChild,
            MatchedTags.Count,
            spec.sciencePerBonusTag,
            tagString,
            HighestPrestige,
            spec.sciencePerPrestigeOfHighestPrestigeChild,
            SS.Get(HighestPrestigeAnimal),
            spec.sciencePerBiggestFamilyGroup,
            SS.Get(mostCommonFamilyGroup),
            mostCommonFamilyGroupPair.Value));
	}
	if(pb != null)
	{
	    pb.AppendLine(SS.Get(spec.pointExplanationString,
            SS.Get("prestige"),
            "prestige",
            prestigeValue,
            uniqueChildCount,
            spec.prestigePerUniqueChild,
            MatchedTags.Count,
            spec.prestigePerBonusTag,
            tagString,
            HighestPrestige,
            spec.prestigePerPrestigeOfHighestPrestigeChild,
            SS.Get(HighestPrestigeAnimal),
            spec.prestigePerBiggestFamilyGroup,
            SS.Get(mostCommonFamilyGroup),
            mostCommonFamilyGroupPair.Value));
	}

	// Cleared before returning so the next poster's calculation starts empty.
	MatchedTags.Clear();
	FamilyCounts.Clear();
	
	if(eb != null)
	{
	    // The last argument orders the stickers: ecology 0, science 1, prestige 2.
	    retVal.Add(new StickerData("ecology", ecologyValue, eb.ToString(), 0));
	}
	if(sb != null)
	{
	    retVal.Add(new StickerData("science", scienceValue, sb.ToString(), 1));
	}
	if(pb != null)
	{
	    retVal.Add(new StickerData("prestige", prestigeValue, pb.ToString(), 2));
	}
	return retVal;
    }
    AnimalStats GetAnimalStats()
    {
	return stats;
    }

    void RemovedFromGameWorld()
    {
	if(!o.model.IsPostersPresent())
	{
	    return;
	}
	var l = o.Get<List<ObjectData>>(Events.GetConnectedObjects);
	foreach(ObjectData od in l)
	{
	    RemoveTankPoster(od);
	    od.UnregisterEvent(this, Events.SystemUpdated);
	}
	ExtensionMethods.ReturnToListPool(l);
	// Recomputes later, through ModelThread.DoLate, and only if the poster still exists at that
	// point.
	ModelThread.DoLate(() =>
	{
	    if(o.isAlive)
	    {
		SetupStats();
	    }
	});
    }

    void DisconnectObjectFromConnector(ObjectData obj)
    {
	if(!o.model.IsPostersPresent())
	{
	    return;
	}
	RemoveTankPoster(obj);
	obj.UnregisterEvent(this, Events.SystemUpdated);
	ModelThread.DoLate(() =>
	{
	    if(o.isAlive)
	    {
		SetupStats();
	    }
	});
    }

    /// <summary>
    /// Always opts this object out of the combined point value objective.
    /// </summary>
    bool DoesNotContributeToCombinedPointValueObjective()
    {
	return true;
    }

    string GetSeenId()
    {
	if(seenId != null)
	{
	    return seenId;
	}
	return spec.seenId;
    }
}
