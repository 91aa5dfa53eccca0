/*
 * Decides which prestige thoughts a guest has when viewing a point generator. GetPrestigeData
 * gathers the generator and every object it hosts into one ChanceData per spec, keeping the
 * highest value and illness chance and counting copies. Each spec then rolls against the guest's
 * SeenHistory for an ill, new, repeated or bored thought, plus a bonus for unseen variants. Tank
 * complaints for missing scenery or animals are added, and listeners of AddPrestigeData may add
 * more. The two static dictionaries are shared scratch state cleared on each call, so calls must
 * not overlap.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Object = System.Object;

/// <summary>
/// Per-guest memory of what has been viewed: unique maps an id to how many times the guest has seen
/// it.
/// </summary>
public class SeenHistory
{
    public int prestigeTotal;
    public Dictionary<string, int> unique = new Dictionary<string, int>();

    public void Clear() { prestigeTotal = 0; unique.Clear(); }
}

public static class PrestigeCalculator
{
    /// <summary>
    /// Accumulator for one spec during a single calculation. value and negChance keep the maxima
    /// across copies, and howMany counts copies with nonzero prestige. Repeat sightings below
    /// alreadyLimit give nothing, and reaching boredLimit makes them negative.
    /// </summary>
    public class ChanceData
    {
        public int value;
        public int chance;
        public int negChance;
        public int alreadyLimit = 3;
        public int boredLimit = 5;
        public int howMany = 0;
        public float multiplier = 1f;

        /// <summary>
        /// Adds the crowd bonus for several copies to the base chance and caps the result at 100. A
        /// second call would add the bonus again, so Unique calls it once per spec.
        /// </summary>
        internal void Finish()
        {
            chance = Mathf.Min(100, chance + CalculateAddOnChance(howMany));
        }
    }

    private static AutoDictionary<ObjectSpec, HashSet<string>> extraVersions = new AutoDictionary<ObjectSpec, HashSet<string>>();
    private static AutoDictionary<ObjectSpec, ChanceData> chance = new AutoDictionary<ObjectSpec, ChanceData>();

    const int ConspecificAddition = 20;
    private const float Power = 0.2f;
    private const float Scale = 3.5f;
    private const int StretchFactor = 6;
    /// <summary>
    /// The list is new on every call. The chance and extraVersions tables are static and are reset
    /// here, so results depend only on this generator and the guest's history.
    /// </summary>
    public static List<PrestigeData> GetPrestigeData(ObjectData generator, ObjectData guest)
    {
        List<PrestigeData> list = new List<PrestigeData>();
        chance.Clear();
        extraVersions.Clear();

        bool hasImmobile = false, hasContained = false;
        if (generator.aquascaping != null) AddChanceAndValueScenery(generator, chance);
        
        // Calculate impact of hosted objects on prestige: value and probability (of that value)
        // The hosted objects are walked in ascending order of size/food amount
        foreach (ObjectData child in from o in generator.hosting.GetObjectsHostedOnMe() orderby o.animal == null ? -1 : o.animal.sizeOrFoodAmount select o)
        {
            // Objects without an animal sort as -1, so scenery is visited before any animal, and
            // animals follow from smallest to largest.
            if (child.animal != null)
            {
                AddChanceAndValueAnimal(child, chance);
                AddExtraVersions(child);
            }
            else if (child.aquascaping != null)
                AddChanceAndValueScenery(child, chance);

            // Check whether this pointGenerator needs the "No Scenery" thought and/or "No Animals" thought:
            if (child.immobile != null && !child.hosting.IsExternallyHosted()) hasImmobile = true;
            if (child.contained != null) hasContained = true;
        }

        // Calculate which objects should generate prestige
        foreach (ObjectSpec spec in chance.Keys)
        {
            // Unique returns null when no roll passes, or when a repeat sighting is still below
            // alreadyLimit. AddToList drops the null.
            PrestigeData pd = Unique(generator, guest, chance[spec], spec);
            AddToList(list, pd);
            // Variant bonuses follow only a non-negative thought, so a spec that looks ill or
            // bores the guest never also grants them.
            if(pd != null && pd.value >= 0)
                AddExtraVersionPrestige(list, spec, generator, guest);
        }

        // Tank thoughts: complain if missing scenery or animal
        if (generator.tank != null && generator.model.playerData.resources.rankNumber > 1)
        {
            // Both complaints are worth -1 and roll with the same chance, derived from
            // ConspecificAddition. Scenery hosted externally does not stop the noScenery
            // complaint.
            if (!hasImmobile && !generator.tank.IsNoSceneryOK() && Check(generator, generator.model.gameParameters.GetNegPrestigeChance(ConspecificAddition)))
                AddToList(list, new PrestigeData(-1, SS.Get("noScenery", generator.name, generator.uid), generator, guest, PrestigeData.Tank, null));

            if (!hasContained && Check(generator, generator.model.gameParameters.GetNegPrestigeChance(ConspecificAddition)))
                AddToList(list, new PrestigeData(-1, SS.Get("noAnimals", generator.name, generator.uid), generator, guest, PrestigeData.Tank, null));
        }
        // Listeners of AddPrestigeData may append further entries to the same list before it is
        // returned.
        generator.Do(Events.AddPrestigeData, list, guest);
        return list;
    }

    /// <summary>
    /// Records the base name id of an animal whose modified id differs from it, grouping such
    /// variants under the animal's spec.
    /// </summary>
    private static void AddExtraVersions(ObjectData child)
    {
        string baseSpecId = child.animal.GetNameId();
        if (baseSpecId != child.GetModifiedId())
        {
            extraVersions[child.GetSpec()].Add(baseSpecId);
        }
    }

    /// <summary>
    /// Grants the spec's extra-version value once for each variant id the guest has never seen, and
    /// raises the count for variants already seen. For example, two unseen variants worth 5 each
    /// give one thought worth 10. It writes to the same SeenHistory as Unique.
    /// </summary>
    private static void AddExtraVersionPrestige(List<PrestigeData> list, ObjectSpec spec, ObjectData generator, ObjectData guest)
    {
        if (extraVersions.ContainsKey(spec))
        {
            SeenHistory sh = guest.guest.seen;

            int prestigeTotal = 0;
            foreach (string baseSpec in extraVersions[spec])
            {
                int howMany;
                if (sh.unique.TryGetValue(baseSpec, out howMany))
                {
                    sh.unique[baseSpec] = howMany + 1;
                }
                else
                {
                    sh.unique[baseSpec] = 1;
                    prestigeTotal += spec.Get<int>(EventsSpec.GetExtraVersionPrestigeValue);
                }
            }

            if (prestigeTotal > 0)
            {
                string extraVersionCode = spec.Get<string>(EventsSpec.GetExtraVersionThoughtCode);
                if (extraVersionCode != null)
                {
                    AddToList(list, new PrestigeData
                    (
                        prestigeTotal,
                        SS.Get(extraVersionCode, SS.Get(spec.GetCountsAsSpec().GetModifiedId())),
                        generator,
                        guest,
                        spec.Get<string>(EventsSpec.GetThoughtCategory),
                        spec.GetModifiedId()
                    ));
                }
                else
                {
                    Debug.LogWarning("Warning: {0} does not have a listener for GetExtraVersionThoughtCode even though it has extra versions.");
                }
            }
        }
    }

    private static PrestigeData Unique(ObjectData generator, ObjectData guest, PrestigeCalculator.ChanceData cd, ObjectSpec spec)
    {
        SeenHistory sh = guest.guest.seen;
        cd.Finish();
        // The illness roll comes first. If it passes, the spec gives only a negative thought, and
        // the positive roll and the history update are skipped. The penalty is a third of the
        // value, at least 1: value 9 gives -3 and value 2 gives -1.
        if (cd.negChance > 0 && Check(generator, generator.model.gameParameters.GetNegPrestigeChance(cd.negChance)))
        {
            // Looks ill: negative prestige
            return new PrestigeData(Mathf.Min(-1, -cd.value / 3), SS.Get("looksIll", SS.Get(spec.GetModifiedId())), generator, guest, spec.Get<string>(EventsSpec.GetThoughtCategory), spec.GetCountsAsSpec().GetModifiedId());
        }

        if (Check(generator, generator.model.gameParameters.GetPosPrestigeChance(cd.chance)))
        {
            PrestigeData pd = null;

            // Worth some prestige
            int howMany;
            // howMany is the count before this sighting. With the default limits of 3 and 5, the
            // first sighting pays cd.value. Prior counts of 1 and 2 give no thought, 3 and 4 give
            // a zero-value alreadySeen, and 5 or more give -1.
            if (!sh.unique.TryGetValue(spec.GetModifiedId(), out howMany))
            {
                // New animal or scenery
                string thoughtCode = spec.Get<string>(EventsSpec.GetUniqueThoughtCode);
                pd = new PrestigeData(cd.value, SS.Get(thoughtCode ?? "unique", SS.Get(spec.GetModifiedId())), generator, guest, spec.Get<string>(EventsSpec.GetThoughtCategory), spec.GetCountsAsSpec().GetModifiedId());
                sh.unique[spec.GetModifiedId()] = 1;
            }
            else
            {
                // Already seen, possibly bored
                sh.unique[spec.GetModifiedId()]++;
                if (howMany >= cd.boredLimit)
                {
                    // Bored of seeing it
                    pd = new PrestigeData(-1, SS.Get("boredOfSeeing", SS.Get(spec.GetModifiedId())), generator, guest, spec.Get<string>(EventsSpec.GetThoughtCategory), spec.GetCountsAsSpec().GetModifiedId());
                }
                else if (howMany >= cd.alreadyLimit)
                {
                    // Already seen => no prestige
                    pd = new PrestigeData(0, SS.Get("alreadySeen", SS.Get(spec.GetModifiedId())), generator, guest, spec.Get<string>(EventsSpec.GetThoughtCategory), spec.GetCountsAsSpec().GetModifiedId());
                }
            }
            return pd;
        }
        return null;
    }

    private static void AddChanceAndValueAnimal(ObjectData child, AutoDictionary<ObjectSpec, ChanceData> chance)
    {
        ChanceData cd = chance[child.GetSpec()];

        AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
        // Animals are not checked for null stats here, only for a missing prestige entry.
        if (stats.prestige == null) return; // Not all animals have prestige

        int value = stats.prestige.GetAdjustedValue(child, stats);

        if (value == 0) return;

        // Max to avoid dilution by smaller one later
        int negative = GetNegativePrestigeChance(child);
        if (negative > 0)
            cd.negChance = Mathf.Max(cd.negChance, negative);

        cd.value = Mathf.Max(value, cd.value);
        // The base chance is set by the first counted copy, which is the smallest because children
        // arrive smallest first. Later copies only raise howMany, which Finish turns into the
        // crowd bonus.
        if (cd.howMany == 0)
        {
            cd.chance = CalculateBaseChance(child.animal.sizeForPrestigeBaseChance, stats.dislikesConspecifics != null || stats.dislikesCongeners != null, false);
            cd.howMany = 1;
        }
        else
        {
            cd.howMany++;
        }
    }

    private static void AddChanceAndValueScenery(ObjectData child, AutoDictionary<ObjectSpec, ChanceData> chance)
    {
        ChanceData cd = chance[child.GetSpec()];

        // This is set before the stats checks, so scenery of this spec never bores the guest, even
        // when it has no prestige value.
        cd.boredLimit = 999; // Never bored

        AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
        if (stats == null || stats.prestige == null) return; // Scenery may not have stats (lego blocks) or have stats without a prestige value (E05 Generic Top is example)

        int value = stats.prestige.GetAdjustedValue(child, stats);

        if (value == 0) return;

        // Max to avoid dilution by smaller one later
        cd.value = Mathf.Max(value, cd.value);
        if (cd.howMany == 0)
        {
            cd.chance = CalculateBaseChance(child.aquascaping.GetEquivalentSize(), false, true);
            cd.howMany = 1;
            cd.multiplier = 1f;
        }
        else
        {
            cd.howMany++;
        }
    }

    internal static int GetPrestigeChance(int size, int howMany, bool isDislikeCon, bool isScenery)
    {
        return Mathf.Min(100, CalculateBaseChance(size, isDislikeCon, isScenery) + CalculateAddOnChance(howMany));
    }

    /// <summary>
    /// Scenery gets its equivalent size plus 10, e.g. size 20 gives 30. Animals get
    /// 100·size^0.2/3.5, truncated, plus 20 if either dislike stat is set. Size 32 gives 57, or 77
    /// with the dislike.
    /// </summary>
    private static int CalculateBaseChance(int size, bool isDislikeCon, bool isScenery)
    {
        return isScenery ? size + 10 : (int)(100f * Mathf.Pow(size, Power) / Scale + (isDislikeCon ? ConspecificAddition : 0));
    }

    /// <summary>
    /// Integer crowd bonus. One copy gives 100 - 600/6 = 0, two give 100 - 85 = 15 and four give
    /// 100 - 66 = 34. The bonus approaches 100 but never reaches it, and a howMany of 0 would give
    /// -20.
    /// </summary>
    private static int CalculateAddOnChance(int howMany)
    {
        return 100 - (600 / (StretchFactor + howMany - 1));
    }

    /// <summary>
    /// Below the configured health threshold, the chance grows toward GetNegPrestigeHealthChance as
    /// health falls toward zero. At or above the threshold it clamps to 0. Specs flagged
    /// healthDoesNotAffectsPoints always give 0.
    /// </summary>
    public static int GetNegativePrestigeChance(ObjectData child)
    {
        return !child.GetSpec().animal.healthDoesNotAffectsPoints ? Mathf.Max(0, Mathf.RoundToInt((child.model.gameParameters.GetNegPrestigeHealth() - child.animal.GetPercentageHealth()) / child.model.gameParameters.GetNegPrestigeHealth() * child.model.gameParameters.GetNegPrestigeHealthChance())) : 0;
    }

    /// <summary>
    /// A roll below in100 passes, so in100 acts as a percentage. The roll comes from the model's
    /// own random source.
    /// </summary>
    private static bool Check(ObjectData any, int in100)
    {
        return any.model.RandomRange(0, 100) < in100;
    }

    private static void AddToList(List<PrestigeData> list, PrestigeData pd)
    {
        if (pd != null) list.Add(pd);
    }
}
