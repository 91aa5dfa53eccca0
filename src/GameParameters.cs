/*
 * Holds a game's balance values and turns them into lookup tables. Init must run after difficulty
 * holds a valid preset id. It clones the default rank thresholds, then extends and raises them for
 * DLC tags. It also builds the moodlet-rank and unlock-cost lookups, interpolates one entrance
 * rate per rank, and copies difficulty-dependent values from static maps keyed by the preset's -1
 * to 2 settings. The getters read those derived fields, and several scale a base value by the
 * guest prestige multipliers. Ranks and moodlet ranks that are already set are kept rather than
 * rebuilt.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameParameters {
    public float chillingMultiplier = 1f;
    public float heatingMultiplier = 1f;

    /// <summary>
    /// Fallback unlock cost per level. It is copied into unlockCostByLevel when no override is
    /// given, and GetUnlockCost consults it again when a lookup fails.
    /// </summary>
    private static Dictionary<int, int> DefaultUnlockCosts = new Dictionary<int, int>() {
        { 1, 50 },
        { 2, 100 },
        { 3, 300 },
        { 4, 800 },
        { 5, 1600 },
        { 6, 3200 },
        { 7, 6400 },
        { 8, 10000 },
        { 9, 14000 },
        { 10, 19000 },
        { 11, 22000 },
        { 12, 25000 },
        { 13, 30000 },
    };

    /// <summary>
    /// Base ceiling for breakdown time, five times DateAndTimeData.TicksInDay; GetMaxBreakTicks
    /// scales it by the difficulty's breakdown multiplier.
    /// </summary>
    private int maxBreakTicks = DateAndTimeData.TicksInDay * 5;
    private float brokenModifier = -0.5f;
    /// <summary>
    /// This value and the next are replaced in Init from the breakdown maps, so these initial
    /// numbers only hold before Init runs.
    /// </summary>
    private int ticksToFullBreak = 5760;
    private int ticksBeforeBreakAffects = 600;
    private float guestLitterThoughtChance = 0.2f;
    private int guestTidyThoughtCount = 8000;
    private float guestDropLitterChance = 0.33f;
    private float tooDirtyMultiplier = 2f;

    private float talkPower = 0.7f;
    private float talkMultiplier = 0.08f;
    private int guestsDislikeEquipmentRank = 4;
    private int guestBreakEquipmentChance = 20;
    private int guestIgnoreEquipmentChance = 60;
    private int guestStealChance = 16;

    private float merchantPremium = 1f;
    private float negPrestigeHealth = 0.8f;
    private int negPrestigeHealthChance = 100;
    /// <summary>
    /// Replaced in Init from deathChanceHealthCutoffMap, which is keyed by the preset's costs
    /// setting.
    /// </summary>
    private float deathChanceHealthCutoff = 0.41f;

    // Some keyvalue pair lists to describe what rank different moodlets appear at.
    public bool staffLevelUpIsOff;
    public bool limit1PerSpecies;
    public Dictionary<GuestData.Moodlet, int> moodletAppearsAtRank = null;

    public HashSet<string> disabledSkills;

    public bool levelUpPops;
    public bool phDisabled = false;
    public bool ditherDisabled;
    public bool breedingDisabled;
    public bool disableColdwaterToggle = false;
    // if survival mode - multiplies prestige gains by 0
    public bool noPrestigeGeneration = false;
    // if true, no entry prizes from exhibits
    public bool noEntrancePrice = false;
    public int dailyGrant;

    /// <summary>
    /// Both defaults hold only until Init reads the difficulty maps.
    /// </summary>
    float globalDeathChance = 1f;
    float maxBreakModifier = 1f;


    /// <summary>
    /// Starts at 12 and raises the result to the highest rank from 13 to 19 that any owned DLC tag
    /// lists in dlcExtraRanks; tags listing 13 and 15 give 15. Null tags or a null table leave 12.
    /// </summary>
    public static int GetMaxRankBasedOnDLCs(HashSet<string> dlcTags) {
        int maxRank = 12;

        if (dlcTags != null && Parameters.values.dlcExtraRanks != null) {
            foreach (string dlc in dlcTags) {
                if (Parameters.values.dlcExtraRanks.ContainsKey(dlc)) {
                    HashSet<int> dlcRanks = Parameters.values.dlcExtraRanks[dlc];
                    for (int i = 13; i < 20; i++) {
                        if (maxRank < i && dlcRanks.Contains(i)) {
                            maxRank = i;
                        }
                    }
                }
            }
        }

        return maxRank;
    }

    /// <summary>
    /// Call after difficulty is a valid key of SandBox.DifficultyById, because the lookup at the
    /// end depends on it. It can run again: only ranks and moodlet ranks survive, and everything
    /// else is rebuilt.
    /// </summary>
    public void Init(Model m) {
        // Ranks are built only when none exist, so a preset list is used as is and gets no DLC or
        // add-on adjustments.
        if (ranks == null) {
            // Cloning leaves the static defaults untouched when thresholds are raised below.
            ranks = new List<Rank>(defaultRanks.Count);
            for (int i = 0; i < defaultRanks.Count; i++) {
                ranks.Add(defaultRanks[i].Clone());
            }

            // A configured maxRank wins; only an unset (zero) value is raised to the highest DLC
            // rank added.
            bool maxRankUnset = maxRank == 0;
            if (m.dlcTags != null && Parameters.values.dlcExtraRanks != null) {
                foreach (string dlc in m.dlcTags) {
                    if (Parameters.values.dlcExtraRanks.ContainsKey(dlc)) {
                        HashSet<int> dlcRanks = Parameters.values.dlcExtraRanks[dlc];
                        for (int i = 13; i < 20; i++) {
                            // A rank i is appended only while the list is shorter than i, so the
                            // same rank listed by several tags is added once. It copies the
                            // threshold at index i-2, the current last rank, so rank 13 starts at
                            // rank 12's 8700.
                            if (ranks.Count < i && dlcRanks.Contains(i)) {
                                ranks.Add(new Rank { rankNumber = i, nextRankAt = ranks[i - 2].nextRankAt });
                                if (maxRankUnset && maxRank < i) {
                                    maxRank = i;
                                }
                            }
                        }
                    }
                }
            }
            // Without DLC ranks or a configured value, the base twelve ranks apply.
            if (maxRank == 0) {
                maxRank = 12;
            }

            // Each owned DLC adds its per-rank prestige amounts to the matching thresholds;
            // amounts from several DLCs stack.
            if (m.dlcTags != null && Parameters.values.dlcPrestigeAddOnByRank != null) {
                foreach (string dlc in m.dlcTags) {
                    if (Parameters.values.dlcPrestigeAddOnByRank.ContainsKey(dlc)) {
                        foreach (Rank rank in ranks) {
                            int addOn;
                            if (Parameters.values.dlcPrestigeAddOnByRank[dlc].TryGetValue(rank.rankNumber, out addOn)) {
                                rank.nextRankAt += addOn;
                            }
                        }
                    }
                }
            }

            // Add-on tables whose key contains "always" in any letter case apply whether or not
            // that DLC is owned.
            if (Parameters.values.dlcPrestigeAddOnByRank != null) {
                foreach (KeyValuePair<string, Dictionary<int, int>> addOns in Parameters.values.dlcPrestigeAddOnByRank) {
                    if (addOns.Key.ToLowerInvariant().Contains("always")) {
                        foreach (Rank rank in ranks) {
                            int addOn;
                            if (addOns.Value.TryGetValue(rank.rankNumber, out addOn)) {
                                rank.nextRankAt += addOn;
                            }
                        }
                    }
                }
            }

            // Forced to the sentinel after all add-ons, so any add-on on the last rank is
            // discarded and GetRank never moves past it.
            ranks[ranks.Count - 1].nextRankAt = FinalEntranceRatePrestige;
        }

        if (moodletAppearsAtRank == null) {
            moodletAppearsAtRank = new Dictionary<GuestData.Moodlet, int> {
                { GuestData.Moodlet.fun, 1 },
                { GuestData.Moodlet.energy, 2 },
                { GuestData.Moodlet.thirst, 3 },
                { GuestData.Moodlet.bladder, 4 },
                { GuestData.Moodlet.hunger, 5 },
            };
        }
        // Rebuilt on every call from moodletAppearsAtRank and keyed by the enum's int value, for
        // GetAppearsAtRank.
        internalAppearsAtRank = new Dictionary<int, int>();
        foreach (KeyValuePair<GuestData.Moodlet, int> pair in moodletAppearsAtRank) {
            internalAppearsAtRank[(int)pair.Key] = pair.Value;
        }

        // The science table is replaced only together with a general override. Otherwise it keeps
        // any earlier value or stays null, and GetUnlockCost then uses the general table for
        // science too.
        if (overrideUnlockCostByLevel == null) {
            unlockCostByLevel = new Dictionary<int, int>(DefaultUnlockCosts);
        }
        else {
            unlockCostByLevel = overrideUnlockCostByLevel;
            if (overrideUnlockCostByLevelScience != null) {
                unlockCostByLevelScience = overrideUnlockCostByLevelScience;
            }
        }

        // Builds one leading base rate, then one rate per rank. For each rank it finds the first
        // prestige band whose top reaches the rank's threshold and interpolates within that band's
        // rates. With default thresholds every fraction is 1, giving 0.8, 0.94, 1.11 and so on. If
        // an add-on moved rank 1 to 55, band 10-100 gives fraction 0.5 and a rate of 0.94 + 0.5 ×
        // 0.17 = 1.025.
        entranceRates = new List<float>();
        if (!disableEntranceRateAddOn) {
            entranceRates.Add(defaultEntranceRates[0]);
            for (int rankIndex = 0; rankIndex < ranks.Count; rankIndex++) {
                for (int level = 0; level < ranks.Count; level++) {
                    if (entrancePrestigeLevels[level] >= ranks[rankIndex].nextRankAt) {
                        float fraction;
                        if (level == 0) {
                            fraction = (float)ranks[rankIndex].nextRankAt / entrancePrestigeLevels[level];
                        }
                        else {
                            fraction = (float)(ranks[rankIndex].nextRankAt - entrancePrestigeLevels[level - 1]) / (entrancePrestigeLevels[level] - entrancePrestigeLevels[level - 1]);
                        }
                        float rate = fraction * (defaultEntranceRates[level + 1] - defaultEntranceRates[level]) + defaultEntranceRates[level];
                        entranceRates.Add(rate);
                        break;
                    }
                }
            }
        }
        else {
            // With the add-on disabled, the thirteen default rates are used directly, ignoring
            // rank thresholds.
            entranceRates.AddRange(defaultEntranceRates);
        }

        // Each map below is keyed by one preset setting from -1 to 2; a setting outside that range
        // fails the lookup here.
        var dif = SandBox.DifficultyById[difficulty];
        m.costData.SetDifficulty(dif);
        globalDeathChance = globalDeathChanceMap[dif.animalFragility];
        deathChanceHealthCutoff = deathChanceHealthCutoffMap[dif.costs];
        eatChance = eatChanceMap[dif.animalFragility];
        timeUntilBreakdownMultiplier = breakdownsMap[dif.breakdowns];
        maxBreakModifier = maxBreakModifierMap[dif.breakdowns];
        ticksToFullBreak = ticksToFullBreakMap[dif.breakdowns];
        ticksBeforeBreakAffects = ticksBeforeBreakAffectsMap[dif.breakdowns];
        guestPosPrestigeMultiplier = guestPosPrestigeMultiplierMap[dif.guestDifficulty];
        guestNegPrestigeMultiplier = guestNegPrestigeMultiplierMap[dif.guestDifficulty];
        funReset = funResetMap[dif.guestDifficulty];
        breedingSurvivalModifier = breedingSurvivalModifierMap[dif.animalFragility];
    }

    /// <summary>
    /// Returns a zero-based index: the first rank whose threshold exceeds the rating. With default
    /// thresholds a rating of 150 gives 2 (threshold 220) and 9 gives 0; a rating at or above every
    /// threshold gives the last index.
    /// </summary>
    internal int GetRank(int lastRating) {
        for (int i = 0; i < ranks.Count; i++) {
            if (lastRating < ranks[i].nextRankAt) {
                return i;
            }
        }
        return ranks.Count - 1;
    }

    /// <summary>
    /// Throws for a moodlet with no entry; when none were configured, Init fills defaults for only
    /// the five listed moodlets.
    /// </summary>
    internal int GetAppearsAtRank(GuestData.Moodlet m) {
        return internalAppearsAtRank[(int)m];
    }

    /// <summary>
    /// Updates both copies so the int-keyed lookup matches the configured dictionary, which a later
    /// Init rebuilds from.
    /// </summary>
    internal void SetMoodletAppearsAtRank(GuestData.Moodlet moodlet, int rank) {
        internalAppearsAtRank[(int)moodlet] = rank;
        moodletAppearsAtRank[moodlet] = rank;
    }

    /// <summary>
    /// Only stores the id; the difficulty values take effect on the next Init.
    /// </summary>
    internal void SetDifficulty(DifficultyPreset difficultySetting) {
        difficulty = difficultySetting.id;
    }

    internal float GetGlobalDeathChance() {
        return globalDeathChance;
    }

    internal float GetDeathHealthCutoff() {
        return deathChanceHealthCutoff;
    }


    /// <summary>
    /// Get the chance of a positive moodlet occuring (scaled to difficulty)
    /// </summary>
    /// <param name="chance">The base chance on Normal difficulty</param>
    /// <returns></returns>
    internal int GetPosPrestigeChance(int chance) {
        // Rounded to the nearest integer, so a base of 20 at multiplier 0.95 gives 19.
        return Mathf.RoundToInt(guestPosPrestigeMultiplier * chance);
    }


    /// <summary>
    /// Get the chance of a negative moodlet occuring (scaled to difficulty)
    /// </summary>
    /// <param name="chance">The base chance on Normal difficulty</param>
    /// <returns></returns>
    internal int GetNegPrestigeChance(int chance) {
        // A base of 30 at multiplier 1.33 gives 39.9, rounded to 40.
        return Mathf.RoundToInt(guestNegPrestigeMultiplier * chance);
    }


    internal float GetGuestLitterThoughtChance() {
        // On the hardest guest setting, the base 0.2 becomes 0.6.
        return guestLitterThoughtChance * guestNegPrestigeMultiplier;
    }

    internal float GetMerchantPremium() {
        return merchantPremium;
    }

    internal int GetGuestsDislikeEquipmentRank() {
        return guestsDislikeEquipmentRank;
    }

    internal int GetDontLikeSeeingEquipmentChance() {
        // Truncated, not rounded; multiplier 3 gives 300, so the result can exceed 100.
        return (int)(guestNegPrestigeMultiplier * 100f);
    }


    internal int GetGuestTidyThoughtCount() {
        return guestTidyThoughtCount;
    }

    internal float GetTicksToFullBreak() {
        return ticksToFullBreak;
    }

    internal int GetTicksBeforeBreakAffects() {
        return ticksBeforeBreakAffects;
    }

    private float timeUntilBreakdownMultiplier;

    internal float GetMaxBreakTicks() {
        // Breakdown setting -1 doubles the base ceiling, and setting 2 cuts it to three quarters.
        return maxBreakTicks * timeUntilBreakdownMultiplier;
    }

    internal float GetMaxBreakModifier() {
        return maxBreakModifier;
    }

    internal float GetEatChance() {
        return eatChance;
    }

    /// <summary>
    /// Science costs come from their own table only when one was set. Any lookup failure, such as a
    /// level with no entry or Init not yet run, falls back to the default table and then to 30000.
    /// </summary>
    internal int GetUnlockCost(int availableLevel, PointType type) {
        try {
            if (type == PointType.Science && unlockCostByLevelScience != null) {
                return unlockCostByLevelScience[availableLevel];
            }
            return unlockCostByLevel[availableLevel];
        }
        catch (System.Exception) {
            if (DefaultUnlockCosts.ContainsKey(availableLevel)) {
                return DefaultUnlockCosts[availableLevel];
            }
            return 30000;
        }
    }

    internal float GetBrokenModifier() {
        return brokenModifier;
    }

    internal int GetGuestBreakEquipmentChance() {
        return guestBreakEquipmentChance;
    }

    internal float GetTalkMultiplier() {
        return talkMultiplier;
    }

    internal float GetTalkPower() {
        return talkPower;
    }

    internal float GetNegPrestigeHealth() {
        return negPrestigeHealth;
    }

    internal float GetNegPrestigeHealthChance() {
        return negPrestigeHealthChance;
    }




    internal float GetTooDirtyMultiplier() {
        return tooDirtyMultiplier;
    }

    internal float GetSandboxEventFrequencyConstant() {
        // Uses the second-to-last rank's threshold, since the last holds the sentinel, with the
        // sandbox spacing and offset values from Parameters; it needs at least two ranks.
        return Mathf.Pow((ranks[ranks.Count - 2].nextRankAt + Parameters.values.sandboxPrestigeEventsContinueForAtMaxRank) / Parameters.values.sandboxLinearEventSpacer, 1f / Parameters.values.sandboxPowerEventSpacer) - 1f - Parameters.values.sandboxEventOffset;
    }

    internal int GetGuestIgnoreEquipmentChance() {
        return guestIgnoreEquipmentChance;
    }

    internal int GetGuestStealChance() {
        return guestStealChance;
    }

    internal float GetGuestDropLitterChance() {
        return guestDropLitterChance;
    }

    internal int GetFunReset() {
        return funReset;
    }

    internal int GetFirePeriod() {
        // A fixed value, independent of difficulty.
        return 18000;
    }

    public int GetEntrancePrice(int rankNumber) {
        // Rank numbers start at 1, so rank 1 reads index 0 (47). Ranks past the table get the last
        // price (280), and ranks below 1 get the first.
        rankNumber = Mathf.Clamp(rankNumber - 1, 0, entrancePrices.Count - 1);
        return entrancePrices[rankNumber];
    }

    public float GetEntranceRate(float fractionalRankNumber) {
        // The integer part picks a rate and the next one, both clamped to the list, and the
        // fractional part blends them; 2.5 lies halfway between entries 2 and 3. At the top index
        // both picks are the same entry.
        float lower = entranceRates[Mathf.Clamp((int)fractionalRankNumber, 0, entranceRates.Count - 1)];
        float upper = entranceRates[Mathf.Clamp((int)fractionalRankNumber + 1, 0, entranceRates.Count - 1)];
        return Mathf.Lerp(lower, upper, fractionalRankNumber % 1f);
    }

    /// <summary>
    /// Sentinel shared by the final rank and the last prestige band, so the top rank's entrance
    /// rate lands exactly on the last default rate.
    /// </summary>
    static int FinalEntranceRatePrestige = 99999;

    /// <summary>
    /// Base thresholds for ranks 1 to 12. Init only clones them, so this list itself stays
    /// unchanged.
    /// </summary>
    static List<Rank> defaultRanks = new List<Rank>{
        new Rank{    rankNumber=  1, nextRankAt=     10},
        new Rank{    rankNumber=  2, nextRankAt=    100},
        new Rank{    rankNumber=  3, nextRankAt=    220},
        new Rank{    rankNumber=  4, nextRankAt=    420},
        new Rank{    rankNumber=  5, nextRankAt=    700},
        new Rank{    rankNumber=  6, nextRankAt=   1150},
        new Rank{    rankNumber=  7, nextRankAt=   1750},
        new Rank{    rankNumber=  8, nextRankAt=   2500},
        new Rank{    rankNumber=  9, nextRankAt=   3600},
        new Rank{    rankNumber= 10, nextRankAt=   4900},
        new Rank{    rankNumber= 11, nextRankAt=   6400},
        new Rank{    rankNumber= 12, nextRankAt=   8700}
     };
    public List<Rank> ranks;

    // the max rank - can be overridden by DLC (those levels are higher but have no unique unlockable stuff)
    public int maxRank;

    /// <summary>
    /// Has one entry more than entrancePrestigeLevels, so Init can read both a band's rate and the
    /// next one.
    /// </summary>
    static List<float> defaultEntranceRates = new List<float> {
       0.8f,   0.94f,   1.11f,   1.28f,   1.45f,   1.59f,   1.74f,   1.87f,   2.01f,   2.13f,   2.23f,
       2.32f,      6f
    };
    List<float> entranceRates;

    /// <summary>
    /// Band tops match the default thresholds of ranks 1 to 11, with the sentinel in place of rank
    /// 12.
    /// </summary>
    static List<int> entrancePrestigeLevels = new List<int> {
            10,    100,    220,    420,    700,    1150,   1750,   2500,   3600,   4900,   6400,  FinalEntranceRatePrestige,
    };
    static List<int> entrancePrices = new List<int> {
     47,       54,     62,     71,     82,     95,   110,    130,    155,    183,    216,    255,    280
    };


    /// <summary>
    /// Exact, case-sensitive comparison with the stored id; false when no names are passed.
    /// </summary>
    internal bool IsDifficultyOneOf(params string[] difs) {
        for (int i = 0; i < difs.Length; i++) {
            if (difficulty == difs[i])
                return true;
        }
        return false;
    }

    internal float GetBreedingSurvivalModifier() {
        return breedingSurvivalModifier;
    }

    /// <summary>
    /// Includes any ranks that Init appended for DLC.
    /// </summary>
    internal int GetNumberOfRanks() {
        return ranks.Count;
    }

    // Below are all the values that can be configured in a "current.gameParameters" file that are saved into a scenario file

    public bool fixedFloorspace = false;
    public bool disableEntranceRateAddOn = false;
    public string difficulty;

    /// <summary>
    /// When set, replaces the default unlock costs outright, so levels it omits are resolved by
    /// GetUnlockCost's fallback.
    /// </summary>
    public Dictionary<int, int> overrideUnlockCostByLevel;

    public Dictionary<int, int> overrideUnlockCostByLevelScience;

    private Dictionary<int, int> unlockCostByLevel;

    private Dictionary<int, int> unlockCostByLevelScience;

    /// <summary>
    /// These static tables turn a preset setting (-1 to 2) into a value; for each one, Init chooses
    /// animal fragility, costs, breakdowns or guest difficulty as the key.
    /// </summary>
    static Dictionary<int, float> globalDeathChanceMap = new Dictionary<int, float> {
        {-1, 0.1f }, {0, 0.3f},
        {1, 0.5f}, {2, 0.7f}
    };

    static Dictionary<int, float> deathChanceHealthCutoffMap = new Dictionary<int, float>{
        {-1, 0.22f}, {0, 0.33f },
        {1, 0.41f}, {2, 0.41f }
    };

    static Dictionary<int, float> eatChanceMap = new Dictionary<int, float>{
        {-1, 0.05f}, {0, 0.16f},
        {1, 0.2f}, {2, 0.25f}
    };

    static Dictionary<int, float> breakdownsMap = new Dictionary<int, float>{
        {-1, 2f}, {0, 1f},
        {1, .9f}, {2, .75f}
    };

    static Dictionary<int, float> maxBreakModifierMap = new Dictionary<int, float>{
        {-1, -.5f}, {0, -.75f},
        {1, -1f}, {2, -1f}
    };

    static Dictionary<int, int> ticksToFullBreakMap = new Dictionary<int, int>{
        {-1, 8000}, {0, 5760},
        {1, 5760}, {2, 4000}
    };

    static Dictionary<int, int> ticksBeforeBreakAffectsMap = new Dictionary<int, int>{
        {-1, 1200}, {0, 900},
        {1, 600}, {2, 600}
    };

    static Dictionary<int, float> guestPosPrestigeMultiplierMap = new Dictionary<int, float>{
        {-1, 1.1f}, {0, 1f},
        {1, .95f}, {2, .95f}
    };

    /// <summary>
    /// Scales negative guest outcomes, from 0.33 on the easiest guest setting up to 3 on the
    /// hardest.
    /// </summary>
    static Dictionary<int, float> guestNegPrestigeMultiplierMap = new Dictionary<int, float>{
        {-1, 0.33f}, {0, 1f},
        {1, 1.33f}, {2, 3f}
    };

    static Dictionary<int, int> funResetMap = new Dictionary<int, int>{
        {-1, 6000}, {0, 4500},
        {1, 4500}, {2, 4000}
    };
    static Dictionary<int, float> breedingSurvivalModifierMap = new Dictionary<int, float> {
        {-1, .02f}, {0, 0f},
        {1, -.02f}, {2, -.02f}
    };

    /// <summary>
    /// Set only in Init; until then both are zero, and the prestige chance getters return 0.
    /// </summary>
    float guestPosPrestigeMultiplier;
    float guestNegPrestigeMultiplier;
    int funReset;
    float breedingSurvivalModifier = 0;

    private float basePrestigeLoss;

    private float staffSpeedMultiplier;

    private float eatChance;

    private Dictionary<int, int> internalAppearsAtRank;

}
