/*
 * Holds tunable game settings, reached through the static values accessor, which reads the current
 * instance from the Backbone store. Besides plain fields it offers helpers. One builds resolution
 * dropdown options filtered by the current screen mode. Another turns hex zone colours into Colors
 * once and cycles through them. Two more map object tags to build-menu categories through
 * tagCategories. Test and Test2 are plain data holders with no behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text;


public class Parameters {
    public string version;
    public float bubbleHeight;
    public float bubbleSpacing;
    public float bubbleSize;
    public int bubblesToUpdatePerTick;
    public int minBarLevel;
    public int happyMoodCutoff;
    public int sadMoodCutoff;
    public int showMoodBubbleThreshold;
    public bool showDebugInfo;
    public bool cheats;
    public float modelTimeMeasurementFactor;
    public bool firstPersonMode;
    public bool showGuestMoodlets;
    public int maxBuildMenuScrollSpeed;
    public int minBuildMenuScrollSpeed;
    public int maxLedgerScrollSpeed;
    public int maxSaveMenuScrollSpeed;
    public int maxModManagerScrollSpeed;
    public int nameMaxLength;
    public int ticksBetweenUpdatingResearchBars;
    /// <summary>
    /// Maps a build-menu button name to its tags; both tag lookups at the end of this class scan
    /// it.
    /// </summary>
    public Dictionary<string, string[]> tagCategories;
    public int maxThreads;
    public int maxFloatBubbles;
    public int floatBubblesPerFrame;
    public int taskBubblesToAssignPerFrame;
    public bool reloadSoundsAtRuntime;
    public float worldSoundSpatialBlend;
    public float worldSoundDopplerLevel;
    public float defaultMinDistance;
    public float defaultMaxDistance;
    public float listenerMaxHoverHeight;
    public float spread;
    public float dryLevel;
    public float room;
    public float roomHF;
    public float roomLF;
    public float decayTime;
    public float decayHFRatio;
    public float reflectionsLevel;
    public float reflectionsDelay;
    public float reverbLevel;
    public float reverbDelay;
    public float hfReference;
    public float lfReference;
    public float diffusion;
    public float density;
    public float moveSpecStartWalkAngle;
    public float moveSpecTurnSpeed;
    public float fallAcceleration;
    public float minimumAngleForTurnAnimation;
    public int changeContainerChance;
    public int clumpingFactor;
    public Dictionary<int, int> difficultyByFeedSkill;
    public int minViewPeriod;
    public float viewPeriodPower;
    public float viewPeriodMultiplier;
    public int minAvailableStaff;
    public int staffGenerationFrequency;
    public int roughMaxAvailableStaff;
    public float staffSkillPower;
    public int staffMaxStartingSkillAddon;
    public int staffMinTalents;
    public int staffMaxTalents;
    public Dictionary<string, int> randomSkillWeights;
    public float staffSpeedIncreasePerFitness;
    public float staffSpeedBase;
    public StaffDescriptionFitter staffDescriptionFitter;
    public float identicalNewHueChance;
    public float samePatternNewHueChance;
    public float samePatternNewPatternChance;
    public float difPatternNewPatternChance;
    public float difHueAndPatternNewPatternChance;
    public float difHueAndPatternNewHueChance;
    public int ratioPlantDestroyChance;
    public int addPlantDestroyChance;
    public float lightsSpeedGrowthMultiplier;
    public float babyPredationConstant;
    public int maxPredationSize;
    public int equivalentSizeOfBabyForPrestigeChance;
    public Dictionary<string, float> aquascapingRareness;
    public float eachAdditionalLocationBreedingChance;
    public float occupiesLandPrestigePower;
    public float aquascapingPrestigePower;
    public float[] tankVolumeList;
    public int[] tankDepthList;
    public float pregnantLossMultiplier;
    public int sendHomePeriod;
    public float taskfinderHasItemTaskDistanceMultiplier;
    public float taskfinderHasItemTaskDistanceAddOn;
    public int maxTicksBetweenPrestigeChange;
    public int prestigeChangeSpeedUp;
    public int prestigeChangeSpeedDown;
    public int howFarExtraWillGuestWalkToAttraction;
    public int maxStaffPathfindRange;
    public float giftShopRRPMargin;
    public float giftShopMaxMargin;
    public float giftShopMinMargin;
    public float giftShopCheapThoughtMultiplier;
    public float giftShopExpensiveThoughtMultiplier;
    public int paintCountRequiredForThought;
    public int prestigePerPaintThought;
    public int guestBoredBoostPerPrestige;
    public int guestBoredMinBoostPerView;
    public float prestigeTalkMultiplier;
    public int ecologyAndScienceTalkMultiplier;
    public int defaultTalkPeriod;
    public float talkDifficultyMultiplier;
    public int talkGracePeriod;
	public float groupingMaxDistanceRatio;
	public int minPointValueForConsumesPoints;
	public int startingSkill;
	public float skillIncreasePerLevel;
	public int minVendingMachinePrice;
	public Dictionary<string, float> alphaCutoffByTexture;
	public float minStaffWorkSpeed;
	public int hideItemDelay;
	public int maxMeshThreadsToUse;
	public Bounds voCollectionBounds;
	public float disableHalfUpdateBelowFPS;
	public float firstPersonDrawDistance;
	public float firstPersonWaterWobble;
	public List<string> resolutions;
	public List<ScenarioSetup> sandboxPresets;
	public float sandboxSideObjectiveGlobalRewardModifier;
	public float sandboxSideObjectivePrestigeRewardFrequency;
	public float sandboxSideObjectivePrestigeRewardModifier;
	public float sandboxSideObjectiveMoneyRewardModifier;
	public float sandboxSideObjectiveMoneyAdvanceModifier;
	public float sandboxSideObjectivePointsRewardModifier;
	public float numberOfTradesRatioToTotalAnimals;
	public float numberOfMerchantRatioToTotalAnimals;
	public float sandboxEventOffset;
	public float sandboxPowerEventSpacer;
	public float sandboxLinearEventSpacer;
	public float sandboxPrestigeEventsContinueForAtMaxRank;
	public int numberOfStartingSandboxObjectives;
	public int animalExclusionRarityAddOn;
    public float animalExclusionRarityPower;
	public int animalUnlockRarityAddOn;
    public float animalUnlockRarityPower;
	public Dictionary<int, int> sandboxRewardByRank;
	public int maxSandboxObjectives;
	
	/// <summary>
	/// These two start as empty dictionaries rather than null.
	/// </summary>
	public Dictionary<string, Dictionary<int, int>> dlcPrestigeAddOnByRank = new Dictionary<string, Dictionary<int, int>>();
	
	public Dictionary<string, HashSet<int>> dlcExtraRanks = new Dictionary<string, HashSet<int>>();
	
	public string[] zoneColors;
	
	/// <summary>
	/// Built on the first GetZoneColor call and reused after that, so later edits to zoneColors are
	/// not picked up.
	/// </summary>
	private Color[] actualZoneColors;
	
	public float minZoomOutHideSize;

    /// <summary>
    /// Reads through to the store on every access instead of caching, so it reflects whichever
    /// instance the store holds at the time.
    /// </summary>
    public static Parameters values
    {
        get
        {
            return SingletonPrefab<Backbone>.instance.store.parameters;
        }
    }

    /// <summary>
    /// Outside exclusive fullscreen every listed resolution is offered. In exclusive fullscreen
    /// only those that Backbone reports as supported are offered. If that leaves none, a second
    /// pass keeps those whose aspect ratio matches the native one. The result can still be empty if
    /// both checks reject everything. The log text lists what was offered.
    /// </summary>
    public List<DropdownData> GetResolutions()
    {
	    var options = new List<DropdownData>();	    
	    var stringBuilder = new StringBuilder();
	    stringBuilder.Append("Supported resolutions in current screen mode ({0}):\n".Insert(GlobalSave.instance.GetGenericSetting<string>("screenMode", "fullscreenWindow")));
	    foreach (var resolution in resolutions)
	    {
		    if (Screen.fullScreenMode != FullScreenMode.ExclusiveFullScreen 
		        || SingletonPrefab<Backbone>.instance.ResolutionIsSupported(resolution))
		    {
			    options.Add(new DropdownData(resolution, resolution));
			    stringBuilder.Append(resolution);
			    stringBuilder.Append("\n");
		    }
	    }

	    // This fallback runs only when the first pass yields nothing, which can happen only in
	    // exclusive fullscreen.
	    if (options.Count == 0)
	    {
		    Debug.LogWarning("Resolutions class is not working, find supported resolutions by aspect ratio.");
		    foreach (var resolution in resolutions)
		    {
			    if (Screen.fullScreenMode != FullScreenMode.ExclusiveFullScreen
			        || SingletonPrefab<Backbone>.instance.AspectRatioMatchesNative(resolution))
			    {
				    options.Add(new DropdownData(resolution, resolution));
				    stringBuilder.Append(resolution);
				    stringBuilder.Append("\n");
			    }
		    }
	    }

		Debug.Log(stringBuilder.ToString());
	    

	    return options;
    }
    
    public Color GetZoneColor(int n) {
	    if (actualZoneColors == null)
	    {
		    actualZoneColors = new Color[zoneColors.Length];
		    for (var i = 0; i < zoneColors.Length; i++)
		    {
			    actualZoneColors[i] = Utility.ColorFromHex(zoneColors[i]);
		    }
	    }

	    // n is 1-based and wraps around: with 5 colours, n = 1 gives 0, n = 5 gives 4 and n = 6
	    // gives 0. n must be at least 1, because C#'s remainder keeps the sign and n = 0 gives
	    // index -1. zoneColors must also be non-empty, or the modulo divides by zero.
	    return actualZoneColors[(n - 1) % actualZoneColors.Length];
    }

    /// <summary>
    /// Returns the first input tag that appears in any category, so the input's tag order decides,
    /// and it returns the tag itself, not the category. The result is null for an empty list or
    /// when no tag matches.
    /// </summary>
    internal string GetMenuTagForTags(List<string> tags)
    {
        foreach (var tag in tags)
        {
            foreach (var value in tagCategories.Values)
            {
                if (value.Contains(tag))
                {
                    return tag;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the category key for the first input tag found anywhere. If that tag appears under
    /// several keys, the first key the dictionary enumerates wins. The result is null when nothing
    /// matches.
    /// </summary>
    internal string GetMenuButtonForTags(List<string> tags)
    {
        foreach (var tag in tags)
        {
            foreach (var menuName in tagCategories.Keys)
            {
                if (tagCategories[menuName].Contains(tag))
                {
                    return menuName;
                }
            }
        }

        return null;
    }
}

/// <summary>
/// Plain data holders with public fields and no behaviour.
/// </summary>
public class Test
{
	public Dictionary<string, Test2> fruitNumbers;
	public string name;
	public int expiry;
	public string[] sizes;
}

public class Test2
{
	public int sourness;
	public int tastyness;
}
