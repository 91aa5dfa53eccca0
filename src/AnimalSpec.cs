/*
 * Sets up an animal object spec from its ordered list of growth stages, where the first stage is
 * the youngest form and the last is fully grown. PreLoad fills in a default salinity and a shadow
 * detail level. Load registers the spec's event handlers, sums growth times, takes sizes from the
 * first and last stages, merges the shared stats into each stage and checks each stage's growth
 * setup, then adds unlock tags, default fish sounds and an automatic rarity. Later queries
 * (stickers, visual edits, point and capacity differences between stages) rely on the fields Load
 * fills, chiefly spec, maxSize and maxFoodReq. Stage builds the size and growth stickers, while
 * Colonies and BreedingData only hold data.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class AnimalSpec : AbstractObjectSpec
{
	int maxSize;
	int maxFoodReq;
	public int startingSize;
	/// <summary>
	/// Kept by Load so later handlers can reach fbx, unlockable and the stage data. It stays null
	/// until Load runs.
	/// </summary>
	ObjectSpec spec;
	/// <summary>
	/// Sum of every stage's base growth time. For example, stages with growth times 10, 20 and 0
	/// give 30.
	/// </summary>
	public int totalGrowth;
	public List<Stage> stages;
	public AnimalStats stats;
	public Colonies colonies;

	/// <summary>
	/// Load sets this to true when the shared stats have a baby entry.
	/// </summary>
	public bool healthDoesNotAffectsPoints = false;

	/// <summary>
	/// 0 means Load works the rarity out itself. Any other value is clamped to the range 1 to 1000.
	/// </summary>
	public int rarity = 0;

	/// <summary>
	/// Shadow detail is only set when fbx leaves it at 0. A maxSize above 25 gives 2, and anything
	/// else, including 0, gives 1. For example, 30 gives 2 and 25 gives 1.
	/// </summary>
	public override void PreLoad (ObjectSpec spec)
	{
		AddSaltwaterIfReq(spec);

		// if the fbx doesn't have a specific shadowDetailLevel, apply to it depending on the size
		if (spec.fbx != null && spec.fbx.shadowDetailLevel == 0)
		{
			if (maxSize == 0)
			{
				spec.fbx.shadowDetailLevel = 1;
			}
			else if (maxSize > 25)
			{
				spec.fbx.shadowDetailLevel = 2;
			}
			else
			{
				spec.fbx.shadowDetailLevel = 1;
			}
		}
	}

	public override void Load (ObjectSpec spec)
	{
		spec.RegisterDo<VisualObject> (this, EventsSpec.EditVisualObject, EditVisualObject);
		spec.RegisterGet<Model, List<StickerData>> (this, EventsSpec.GetStickers, GetStickers);
		spec.RegisterGet<AnimalStats> (this, EventsSpec.GetAnimalStats, GetAnimalStats);
		spec.RegisterGet<AnimalStats> (this, EventsSpec.GetAnimalStatsFullyGrown, GetAnimalStatsFullyGrown);
		spec.RegisterGet<int> (this, EventsSpec.PrestigeEnjoyChance, PrestigeEnjoyChance);
		spec.RegisterGet<int> (this, EventsSpec.GetExtraVersionPrestigeValue, GetExtraVersionPrestigeValue);
		spec.RegisterGet<string> (this, EventsSpec.GetExtraVersionThoughtCode, GetExtraVersionThoughtCode);
		spec.RegisterGet<bool> (this, EventsSpec.IsNeedsInfoButtonUpdateOnRankUp, IsNeedsInfoButtonUpdateOnRankUp);
		spec.RegisterGet<string> (this, EventsSpec.GetThoughtCategory, GetThoughtCategory);

		for (int i=0; i<stages.Count; i++)
		{
			// A null object gives the stage's plain growthTime, so no coral growth bonus is
			// counted in this total.
			totalGrowth += stages[i].GetGrowthTime(null);
		}

		// Taken from the last stage, the fully grown form. An empty stage list throws here.
		maxSize = stages[stages.Count-1].size;
		maxFoodReq = stages[stages.Count-1].foodAmount;
		startingSize = stages[0].size;

		this.spec = spec;

		// With the Abyssal mod installed, an animal whose stats set neither needsAbyssal nor
		// canGoInAbyssal is marked as unable to go there.
		if (ModInfo.IsAbyssalInstalled() && stats.needsAbyssal == null && stats.canGoInAbyssal == null)
		{
			stats.cannotGoInAbyssal = new AnimalStats.CannotGoInAbyssal();
		}

		int count = 0;
		foreach(Stage stage in stages)
		{
			if (stage.stats == null)
			{
				stage.stats = new AnimalStats();
			}
			// A stage with no stats of its own gets an empty set, so it ends up with only the
			// shared base stats merged in.
			stage.stats.AddBaseStats(stats);

			// The last argument is true only for the final stage, because count is raised after
			// this call.
			stage.stats.Load(spec, stage.GetSizeForPrestigeBaseChance(), count == stages.Count - 1);

			count++;
			// count is now the 1-based stage number. Every stage except the last must have a
			// growthTime. With 3 stages, stages 1 and 2 are checked here.
			if (stages.Count > count && stage.growthTime == 0)
			{
				Debug.LogError("Error: stage "+count+" of "+spec.id
					+ " does not have growthTime");
			}
			// growsIntoSpec must name a loaded spec that has both an animal part and a contained
			// part. Otherwise it is cleared and an error is logged, so later lookups by this id
			// only see valid targets.
			if (stage.growsIntoSpec != null)
			{
				ObjectSpec anotherSpec;
				if (Backbone.instance.store.allObjectSpecs.TryGetValue(stage.growsIntoSpec, out anotherSpec))
				{
					if (anotherSpec.animal == null || anotherSpec.contained == null)
					{
						stage.growsIntoSpec = null;
						Debug.LogError("Error: stage "+count+" of "+spec.id
							+ ", growsIntoSpec is not an animal or is not 'contained'.");
					}
				}
				else
				{
					stage.growsIntoSpec = null;
					Debug.LogError("Error: stage "+count+" of "+spec.id
						+ ", growsIntoSpec is not a valid spec.");
				}
			}
			// A last stage with a growth time but no target has its growthTime reset to 0, so it
			// never grows.
			if (stages.Count == count && stage.growthTime != 0 && stage.growsIntoSpec == null)
			{
				Debug.LogError("Error: stage "+count+" (last stage) of "+spec.id
					+ " has a growthTime, but no/invalid growsIntoSpec." 
					+ " Either remove the growthTime or add a valid growsIntoSpec");
				stage.growthTime = 0;
			}
		}

		// Tags come from every stage: the eaten item plus "Tag", supplements, and observation
		// needs. The same tag can be added more than once.
		if (spec.unlockable != null)
		{
			foreach (Stage stage in stages)
			{
				if (stage.stats.eats != null)
				{
					spec.unlockable.AddUnlockTag(stage.stats.eats.item+"Tag");
				}
				if (stage.stats.reqSupplement != null)
				{
					spec.unlockable.AddUnlockTag("supplementTag");
				}
				if (ModInfo.IsObservationInstalled() && stage.stats.reqObservation != null)
				{
					spec.unlockable.AddUnlockTag("clipboardTag");
				}
			}
		}

		if (spec.sound != null)
		{
			// A fish with no place sound gets sounds picked by its max size: above 30 is large,
			// above 10 is medium, and anything else is small. For example, 12 gives medium.
			if (spec.sound.placeSound == null && stats.isFish != null)
			{
				string size;
				if (spec.animal.GetMaxSize() > 30)
				{
					size = "large";
				}
				else if (spec.animal.GetMaxSize() > 10)
				{
					size = "medium";
				}
				else
				{
					size = "small";
				}
				spec.sound.placeSound = size+"_fish_place";
				spec.sound.moveSound = size+"_fish_move";
				spec.sound.turnLeftSound = size+"_fish_turn";
				spec.sound.turnRightSound = size+"_fish_turn";
			}

			// The small turn sound, whether set here or by hand, drops the move and turn sounds
			// and keeps only the place sound. All other sets get maxDistance 4.
			if (spec.sound.turnLeftSound == "small_fish_turn")
			{
				spec.sound.moveSound = null;
				spec.sound.turnLeftSound = null;
				spec.sound.turnRightSound = null;
			}
			else
			{
				spec.sound.maxDistance = 4;
			}
		}

		if (spec.fbx != null)
		{
			spec.fbx.canBeHidden = true;
			spec.fbx.canBeHidden1stPerson = true;
		}

		if (stats.baby != null)
		{
			healthDoesNotAffectsPoints = true;
		}

        // The default is 5. An unlockable spec with availableLevel above 0 uses the fully grown
        // prestige value. Otherwise, if the first stage grows into another spec, up to two
        // growsInto steps are followed, and that spec's rarity is copied when it is unlockable at
        // a nonzero level.
        if (rarity == 0)
        {
            try
            {
                // This local hides the stats field and holds the last stage's stats.
                var stats = GetAnimalStatsFullyGrown();
                if (stats != null && stats.prestige != null && spec.unlockable != null)
                {
                    rarity = 5; // default

                    // then check for overrides
                    if (spec.unlockable.availableLevel > 0)
                    {
                        rarity = stats.prestige.value;
                    }
                    else if(this.stages[0].growsIntoSpec != null)
                    {
                        // The dictionary indexer throws for a missing id. The catch below then
                        // logs the error and sets rarity to 5.
                        var grownUp = Backbone.instance.store.allObjectSpecs[this.stages[0].growsIntoSpec];
                        if(grownUp.animal.stages[0].growsIntoSpec != null)
                        {
                            grownUp = Backbone.instance.store.allObjectSpecs[grownUp.animal.stages[0].growsIntoSpec];
                        }
                        if (grownUp.unlockable != null && grownUp.unlockable.availableLevel != 0)
                        {
                            rarity = grownUp.animal.rarity;
                        }
                    }
                }
                else {
                    rarity = 5;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(new System.Exception(
                    "{0}: Error encountered trying to autocalculate rarity.".Insert(spec.GetModifiedId()), ex));
                rarity = 5;
            }
            
        }
        else
        {
            // For example, 2000 becomes 1000 and -3 becomes 1.
            rarity = Mathf.Clamp(rarity, 1, 1000);
        }
	}

    int PrestigeEnjoyChance()
    {
        AnimalStats stats = GetAnimalStats();

        // Uses the first stage's size for the prestige base chance, a count of 1, and a flag set
        // when the first stage dislikes conspecifics or congeners.
        return PrestigeCalculator.GetPrestigeChance(stages[0].GetSizeForPrestigeBaseChance(), 1,
			stats.dislikesConspecifics != null || stats.dislikesCongeners != null, false);
    }

	public override void UpdateSearchTags (ObjectSpec spec)
	{
		GetAnimalStats().UpdateSearchTags(spec);
	}

	AnimalStats GetAnimalStats()
	{
		// The first stage's stats, not the fully grown ones. The method below returns the last
		// stage's stats.
		return stages[0].stats;
	}

	AnimalStats GetAnimalStatsFullyGrown()
	{
		return stages[stages.Count-1].stats;
	}

	public override void CreateData (ObjectData o)
	{
		if (o.animal == null)
		{
			o.animal = new AnimalData();
		}
	}

	[JsonIgnore]
	public int startingSizeForCapacity
	{
		get
		{
			return CalculateSizeForCapacity(startingSize);
		}
	}

	int CalculateSizeForCapacity(int size)
	{
		// Scales size by the land multiplier and the perch multiplier when the shared stats say
		// the animal does not take its full size in water, then rounds up. With a multiplier m,
		// size 5 becomes ceil(5*m).
		return Mathf.CeilToInt(size
			* (stats.occupiesLand != null && stats.occupiesLand.occupyFullSizeInWater == false
				? AnimalStats.OccupiesLand.SizeMultiplier : 1)
			* (stats.occupiesPerch != null && stats.occupiesPerch.occupyFullSizeInWater == false
				? AnimalStats.OccupiesPerch.SizeMultiplier : 1));
	}

	internal PointValueSet PointChangeBetweenStages(int firstStageNumber, int secondStageNumber)
	{
		Stage firstStage = stages[firstStageNumber];
		Stage secondStage = stages[secondStageNumber];

		// The difference in ecology and science base points between two stages, found by
		// subtracting one PointValueSet from the other.
		var firstPoints = firstStage.GetBasePointValues(spec);
		return secondStage.GetBasePointValues(spec) - firstPoints;
	}

	internal int SizeForCapacityChangeBetweenStages(int firstStageNumber, int secondStageNumber)
	{
		Stage firstStage = stages[firstStageNumber];
		// When the first stage grows into another spec, secondStageNumber is ignored and that
		// spec's startingSize is used. For example, a target startingSize of 8 and a first stage
		// size of 5 give 3, with no multipliers.
		if (firstStage.growsIntoSpec != null)
		{
			return CalculateSizeForCapacity(Backbone.instance.store.allObjectSpecs[firstStage.growsIntoSpec].animal.startingSize)
				- CalculateSizeForCapacity(firstStage.size);
		}
		else
		{
			Stage secondStage = stages[secondStageNumber];
			return CalculateSizeForCapacity(secondStage.size) - CalculateSizeForCapacity(firstStage.size);
		}
	}

	internal int LandChangeBetweenStages(int firstStageNumber, int secondStageNumber)
	{
		Stage firstStage = stages[firstStageNumber];
		// The same choice as the capacity method above, applied to the occupiesLand value. A
		// missing occupiesLand counts as 0 on either side.
		if (firstStage.growsIntoSpec != null)
		{
			return Backbone.instance.store.allObjectSpecs[firstStage.growsIntoSpec].GetFromStats<int>((stats) =>
				(stats.occupiesLand != null ? stats.occupiesLand.value : 0))- (firstStage.stats.occupiesLand != null ? firstStage.stats.occupiesLand.value : 0);
		}
		else
		{
			Stage secondStage = stages[secondStageNumber];
			return (secondStage.stats.occupiesLand != null ? secondStage.stats.occupiesLand.value : 0)- (firstStage.stats.occupiesLand != null ? firstStage.stats.occupiesLand.value : 0);
		}
	}

	public int GetMaxSize()
	{
		return maxSize;
	}

	/// <summary>
	/// This prefers the food amount, while the method below prefers the size. With maxSize 10 and
	/// maxFoodReq 0, both return 10.
	/// </summary>
	public int GetMaxSizeOrFoodAmount()
	{
		if (maxFoodReq != 0)
		{
			return maxFoodReq;
		}
		return maxSize;
	}
	public int GetMaxSizeBeforeFoodAmount()
	{
		if (maxSize != 0)
		{
			return maxSize;
		}
		return maxFoodReq;
	}

	public bool IsGroupFed()
	{
		return true;
	}

	public void EditVisualObject(VisualObject vo)
	{
		EditVisualObjectInternal(vo, false, false);
	}

	/// <summary>
	/// dynamicPropertiesAlreadySet skips hue and pattern. The first hybridiser entries win over fbx
	/// hue and pattern. fromObject stops colony meshes from being duplicated.
	/// </summary>
	public void EditVisualObjectInternal(VisualObject vo, bool fromObject, bool dynamicPropertiesAlreadySet)
	{
		if (!dynamicPropertiesAlreadySet)
		{
			if (GetAnimalStats().hybridiser != null)
			{
				AnimalStats.Hybridiser hybridiser = GetAnimalStats().hybridiser;
				float hue = hybridiser.hues[0];
				string pattern = hybridiser.patterns[0];
				// The desaturation array is optional, and a null array counts as 0.
				float desaturation = hybridiser.desaturation == null ? 0 : hybridiser.desaturation[0];
				if (hue != 0 || pattern != null)
				{
					vo.SetDynamicProperties(hue, null, pattern, desaturation);
				}
			}
			else if (spec.fbx.hueShift != 0 || spec.fbx.patternTexture != null)
			{
				vo.SetDynamicProperties(spec.fbx.hueShift, null, spec.fbx.patternTexture, 0);
			}
		}

		if (spec.fbx.scaleTransform != null)
		{
			vo.SetSize(1f, spec.fbx.scaleTheseMeshes, spec.fbx.scaleTransform);
		}

		if (!fromObject && colonies != null && colonies.doColoniesForSpecModel)
		{
			// The duplicate count is 1 plus addToStageNumber.
			vo.DuplicateMeshes (colonies.meshNames, colonies.positions, 1+colonies.addToStageNumber,
				spec.fbx.countFirstForDuplicates);
		}
	}

	public List<StickerData> GetStickers(Model m)
	{
		return GetStickersObject(null);
	}

	public List<StickerData> GetStickersObject(ObjectData o)
	{
		// A null object shows the first stage's stickers. Otherwise the stage at the object's
		// stageNumber is used.
		if (o == null)
		{
			return stages[0].GetStickers(o, spec);
		}
		return stages[o.animal.stageNumber].GetStickers(o, spec);
	}

	internal int GetSizeForEating()
	{
		if (GetAnimalStats().armored == null)
		{
			return startingSize;
		}
		// Armored animals hand startingSize to their armored stats, which work out the size used
		// for eating.
		return GetAnimalStats().armored.GetSizeForEating(startingSize);
	}

	public int GetAverageSize()
	{
		// An integer average that truncates. For example, 3 and 8 give 5.
		return (stages[0].GetSizeOrFoodAmount() + stages[stages.Count-1].GetSizeOrFoodAmount())/2;
	}

	internal void AddSaltwaterIfReq(ObjectSpec spec)
	{
		// Acts only when no salinity is set, and then allows saltwater.
		if (spec.salinity == null)
		{
			spec.salinity = new SalinitySpec();
			spec.salinity.canGoInSaltwater = true;
		}
	}

	int GetExtraVersionPrestigeValue()
	{
		if (GetAnimalStats().hybridiser != null)
		{
			return GetAnimalStats().hybridiser.extraVersionPrestige;
		}
		// Without a hybridiser the value is 1.
		return 1;
	}

	string GetExtraVersionThoughtCode()
	{
		return "extraVersionHybridThought";
	}

	bool IsNeedsInfoButtonUpdateOnRankUp()
	{
		return stats.breeder != null && stats.breeder.findLocation != null;
	}

	string GetThoughtCategory()
	{
		return "Animal";
	}

	public enum GrowthDay
	{
		normal = 0,
		statUp = 1,
		sizeUp = 2,
	}
}

public class Stage
{
	public string stageName;
	public int size;
	public int growthTime;
	public AnimalStats stats;
	public int foodAmount;
	/// <summary>
	/// The id of another spec that this stage turns into. Load clears it when the id is invalid.
	/// </summary>
	public string growsIntoSpec;
	// for example, coconut's snapping shrimp generates more larvae but doesn't grow
	public bool growsIntoNumberRemaining;
	// if the next stage's AnimalStats say healthRequired=1, should this still go up?
	public bool alwaysGrowEvenWithImperfectHealth;

	internal PointValueSet GetBasePointValues(ObjectSpec spec)
	{
		// Ecology and science base values, each 0 when missing, with 0 for the third value.
		return new PointValueSet(stats.ecology != null ? stats.ecology.value : 0,
			stats.science != null ? stats.science.value : 0,
			0);
	}

	internal List<StickerData> GetStickers(ObjectData o, ObjectSpec spec)
	{
		List<StickerData> stickers = stats.GetStickers(o, spec);
		// The size sticker appears only for sizes above 0. A localized half-water note is added
		// when land or perch is present and the animal does not take its full size in water.
		if (size > 0)
		{
			string halfWaterSize;
			if ((ModelThread.model != null && ModelThread.model.IsLandPresent()
				&& stats.occupiesLand != null
				&& stats.occupiesLand.occupyFullSizeInWater == false)
				|| (ModelThread.model != null && ModelThread.model.IsPerchPresent()
				&& stats.occupiesPerch != null
				&& stats.occupiesPerch.occupyFullSizeInWater == false))
			{
				halfWaterSize = SS.Get("landHalfWaterSize");
			}
			else
			{
				halfWaterSize = string.Empty;
			}

			if (spec.animal.stages.Count > 1)
			{
				// A spec with no object shows a size range such as "3-10". A placed object shows
				// only its current size.
				stickers.Add(new StickerData("size",
					o != null ? size.ToString() : size+"-"+spec.animal.GetMaxSize(),
					SS.Get("sizeSticker") + halfWaterSize, 4, 0));
			}
			else
			{
				stickers.Add(new StickerData("size", size,
					SS.Get("sizeSticker") + halfWaterSize, 4));
			}
		}
		StickerData growthSticker = GetGrowthSticker(o, spec);
		if (growthSticker != null)
		{
			stickers.Add(growthSticker);
		}
		return stickers;
	}

	public int GetSizeOrFoodAmount()
	{
		if (foodAmount != 0)
		{
			return foodAmount;
		}
		return size;
	}
	public int GetSizeBeforeFoodAmount()
	{
		if (size != 0)
		{
			return size;
		}
		return foodAmount;
	}

	public int GetGrowthTime(ObjectData o)
	{
		// A null object always gets the base time. For a placed coral, the first object on the
		// same host with increaseCoralGrowth and no broken chemistry lowers the time by that
		// percent, rounded down. For example, 20 with a value of 50 gives 10.
		if (o == null)
		{
			return growthTime;
		}

		if (growthTime == 0)
		{
			return 0;
		}
		AnimalStats stats = o.Get<AnimalStats>(Events.GetAnimalStats);

		if (stats != null && (stats.isSoftCoral != null
			|| stats.isStonyCoral != null || stats.isGorgonian != null))
		{
			if (o.hosting.hostObject != null)
			{
				foreach (ObjectData objOn in o.hosting.hostObject.hosting.GetObjectsHostedOnMe())
				{
					var onStats = objOn.Get<AnimalStats>(Events.GetAnimalStats);
					if (onStats != null && onStats.increaseCoralGrowth != null)
					{
						if (objOn.chemistry == null || objOn.chemistry.BrokenAndAffected() == false)
						{
							return Mathf.FloorToInt(growthTime*(1-(onStats.increaseCoralGrowth.value*0.01f)));
						}
					}
				}
			}
		}
		return growthTime;
	}

	internal int GetSizeForPrestigeBaseChance()
	{
		// Babies use a fixed parameter in place of their size or food amount.
		if (stats.baby == null)
		{
			return GetSizeOrFoodAmount();
		}
		else
		{
			return Parameters.values.equivalentSizeOfBabyForPrestigeChance;
		}
	}

	internal StickerData GetGrowthSticker(ObjectData o, ObjectSpec spec)
	{
		// Returns null when the growth time is 0.
		int ticks = GetGrowthTime(o);
		if (ticks != 0)
		{
			bool allRequirementsMet = o == null || o.animal.IsAllRequirementsMet()
				|| alwaysGrowEvenWithImperfectHealth;
			ObjectSpec growsIntoObjSpec = null;
			if (growsIntoSpec != null)
			{
				growsIntoObjSpec = Backbone.instance.store.allObjectSpecs[growsIntoSpec];
			}
			// At least 1 for a placed object. For example, 10 ticks with growth 7 leaves 3, and
			// with growth 12 leaves 1.
			int remainingTime = o == null ? ticks : Mathf.Max(1, ticks - o.animal.growth);
			bool insufficientSpace = false;
			// Lack of space is checked only when growth is due next tick.
			if (remainingTime <= 1 && o != null && o.animal.InsufficientSpaceToGrow())
			{
				insufficientSpace = true;
			}
			string timeString = DayTick.ToDays(remainingTime);
			var eachStage = new StringBuilder();

			if (growsIntoObjSpec == null)
			{
				// The next stage is stage 1 for a spec, or the object's stageNumber plus 1, capped
				// at the last stage. Later stages add the previous stage's growthTime as they go.
				// For example, 3 remaining ticks plus a stage 1 growthTime of 5 shows stage 2 at
				// 8.
				eachStage.Append(SS.Get("growthTimeSticker",
					timeString,
					spec.animal.stages[Mathf.Min(spec.animal.stages.Count-1, (o == null ? 1 : o.animal.stageNumber+1))].GetSizeBeforeFoodAmount()));
				for (int i=o == null ? 2 : o.animal.stageNumber+2; i<spec.animal.stages.Count; i++)
				{
					remainingTime += spec.animal.stages[i - 1].growthTime;
					eachStage.Append(SS.Get("growthTimeStickerEachStage",
						DayTick.ToDays(remainingTime),
						spec.animal.stages[i].GetSizeBeforeFoodAmount()));
				}
			}
			else
			{
				eachStage.Append(SS.Get("growthTimeStickerGrowsInto",
					remainingTime, SS.Get(growsIntoObjSpec.id)));
			}
			if (!allRequirementsMet)
			{
				eachStage.Append("\n\n"
					+ SS.Get("growthTimeStickerNotMet")
						.ColoriseText(AnimalStats.negColor));
			}
			else if (insufficientSpace)
			{
				eachStage.Append("\n"
					+ SS.Get("growthTimeStickerNotEnoughSpace")
						.ColoriseText(AnimalStats.negColor));
			}
			// Only a placed object's time is coloured: positive when its requirements are met and
			// it has room, negative otherwise.
			return new StickerData("growth", o == null
				? timeString
				: timeString.ColoriseText(allRequirementsMet && !insufficientSpace
					? AnimalStats.posColor
					: AnimalStats.negColor), eachStage.ToString(), 99, 0);
		}
		return null;
	}
}

public class Colonies
{
	/// <summary>
	/// Mesh names and positions passed to DuplicateMeshes when colonies are drawn on the spec
	/// model.
	/// </summary>
	public string[] meshNames;
	public float[][] positions;
	public bool doColoniesForSpecModel;
	public int addToStageNumber;
}

public class BreedingData
{
	/// <summary>
	/// Fields marked JsonIgnore are not written by Json.NET, so after loading they hold their
	/// default values.
	/// </summary>
	[JsonIgnore]
	public bool skipNextTick;
	[JsonIgnore]
	public int appearedOnTick;

	public int numberRemaining;
	public int mateUID;
	public int daysUntilCanBreed;
	public int pregnant;
	public int lockToObject;
}
