/*
 * Holds one animal's care state (feeding, supplements, observation, growth stage, health) and
 * reacts to events that its owning object `o` dispatches to the handlers bound in
 * RegisterCallbacks. Each day NewDay clears the per-day flags, and PreDaySummary rolls for death,
 * counts a missed feeding and advances growth. Growth either moves the same object to its next
 * stage or, through Grow, replaces it with new objects of another spec that take over its name,
 * counters, breeding links and position. Eating runs from EatObject, which claims a prey uid, to
 * EatComplete, which removes the prey and marks the animal fed. Breeding locks pin the animal to a
 * child or a location and block pick-up and deletion until UnlockToBreedingObject clears them.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using UnityEngine;

using Random = UnityEngine.Random;


public class AnimalData : ObjectDataChild {
    /// <summary>
    /// Food received so far, compared with foodReq by `fed`. SetFed adds to it, SetUnfed zeroes it,
    /// and EatComplete overwrites it with foodReq.
    /// </summary>
    public int fedAmount = 0;
    /// <summary>
    /// Raised by PreDaySummary when an eating animal ends a day unfed. It is reset once SetFed
    /// reaches foodReq, and a single-successor Grow copies it to the new object.
    /// </summary>
    public int daysWithoutBeingFed = 0;
    /// <summary>
    /// Within this class it is only ever written, being set to 0 by EatComplete.
    /// </summary>
    public int daysUntilNextFeed;
    /// <summary>
    /// Reset by SetObserved to the stats' observation interval; a negative value counts as overdue
    /// there.
    /// </summary>
    public int daysUntilNextObservation;
    /// <summary>
    /// Set by Create and cleared by NewDay, or by SetFed reaching foodReq. While true,
    /// PreDaySummary does not count a missed feeding, so an animal created that day is not
    /// penalised.
    /// </summary>
    public bool newToday = false;
    public int growth = 0; // days passed since growing
    /// <summary>
    /// It also goes down in RemoveCoralColony, and the `stage` property clamps it to the last
    /// defined stage.
    /// </summary>
    public int stageNumber = 0; // increase as it grows

    /// <summary>
    /// Reset by SetFedSupplement; a negative value counts as overdue there.
    /// </summary>
    public int daysUntilNextSupplement;
    /// <summary>
    /// Uid of the prey currently being eaten, with 0 meaning none. It is kept between loads so that
    /// PostAssignToGameScene can finish or drop a pending meal.
    /// </summary>
    public int eatTarget;
    /// <summary>
    /// When true, the death roll in PreDaySummary is skipped.
    /// </summary>
    public bool cannotDie;
    /// <summary>
    /// When true, a death that has been rolled is logged but the object is not removed; the rest of
    /// that day's processing still stops.
    /// </summary>
    public bool intervention;

    /// <summary>
    /// May be null. Code that only needs to test for breeding data checks this field, because
    /// reading autoBreedingData creates an instance.
    /// </summary>
    public BreedingData breedingData;

    /// <summary>
    /// Not serialized. It is set after PreDaySummary grows the animal and cleared again by NewDay.
    /// </summary>
    [JsonIgnore]
    public bool grewToday = false;

    /// <summary>
    /// Cached in RegisterCallbacks, and every stage lookup reads it, so it must be assigned before
    /// any handler runs.
    /// </summary>
    AnimalSpec spec;

    /// <summary>
    /// Largest random shift either way along x and z for a grown object that has no `stay`
    /// placement.
    /// </summary>
    const float RandomGrowOffset = 0.3f;

    /// <summary>
    /// Binds every event handler to the owner and adds the object to the model's "animal" spec
    /// cache. AddedToGameWorld iterates that cache, and Remove takes the object out of it.
    /// </summary>
    public override void RegisterCallbacks() {
        o.PickUpChecks += PickUpCheck;
        
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.OnScenarioCreate, OnScenarioCreate);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo(this, Events.PostAssignToGameScene2, PostAssignToGameScene2);
        o.RegisterDo(this, Events.NewDay, NewDay);
        o.RegisterDo(this, Events.PreDaySummary, PreDaySummary);
        o.RegisterDo(this, Events.PreDaySummary2, PreDaySummary2);
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
        o.RegisterGet(this, Events.GetAnimalStats, GetAnimalStats);
        o.RegisterGet(this, Events.IsAllRequirementsMet, IsAllRequirementsMet);
        o.RegisterGet(this, Events.GetStickers, GetStickers);

        o.RegisterGet<bool, bool, bool>(this, Events.AffectsSystemChemistry, AffectsSystemChemistry);
        o.RegisterDo<ObjectData>(this, Events.EatObject, EatObject);
        o.RegisterDo(this, Events.EatComplete, EatComplete);
        o.RegisterDo(this, Events.EatCancel, EatCancel);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterGet(this, Events.GetBarValue, GetBarValue);
        o.RegisterGet(this, Events.GetGlobalPointModifier, GetGlobalPointModifier);
        
        o.RegisterDo(this, Events.HostUpdated, HostUpdated);
        o.RegisterGet(this, Events.PrestigeEnjoyChance, PrestigeEnjoyChance);
        o.RegisterGet(this, Events.PrestigeDislikeChance, PrestigeDislikeChance);
        o.RegisterGet(this, Events.GetSpecDisplayName, GetSpecDisplayName);
        o.RegisterDo(this, Events.Remove, Remove);

        spec = o.GetSpec().animal;
        o.model.CacheObjectWithSpec(o, "animal");
    }

    [JsonIgnore]
    public int size => stage.size;

    [JsonIgnore]
	public int sizeForCapacity {
        get {
            AnimalStats stats = GetAnimalStats();
            return Mathf.CeilToInt(stage.size
                * (stats.occupiesLand != null && !stats.occupiesLand.occupyFullSizeInWater ? AnimalStats.OccupiesLand.SizeMultiplier : 1)
                * (stats.occupiesPerch != null && !stats.occupiesPerch.occupyFullSizeInWater ? AnimalStats.OccupiesPerch.SizeMultiplier : 1)
                );
		}
	}

    [JsonIgnore]
    public int sizeForPrestigeBaseChance {
        // Babies (stats.baby set) always use 5, while other animals use their size or food amount.
        get {
            if (stage.stats.baby == null) return sizeOrFoodAmount;
            return 5;
        }
    }

    [JsonIgnore]
	public int sizeOrFoodAmount => stage.GetSizeOrFoodAmount();

    [JsonIgnore]
	public int sizeBeforeFoodAmount => stage.GetSizeBeforeFoodAmount();

    /// <summary>
    /// Greedy animals need their amount times the greedy multiplier. Mathf.RoundToInt sends halves
    /// to the even integer, so 3 × 1.5 = 4.5 becomes 4.
    /// </summary>
    [JsonIgnore]
	public int foodReq => Mathf.RoundToInt(sizeOrFoodAmount * (IsGreedy() ? AnimalStats.Greedy.Multiplier : 1));

    /// <summary>
    /// Index clamped to the last stage: with 3 stages, a stageNumber of 5 resolves to stages[2].
    /// </summary>
    [JsonIgnore]
	public Stage stage => spec.stages[Mathf.Min(stageNumber, spec.stages.Count - 1)]; 

    [JsonIgnore]
	public bool fed => fedAmount >= foodReq;
	
    [JsonIgnore]
	public BreedingData autoBreedingData {
        get {
            if (breedingData == null) {
                breedingData = new BreedingData();
            }

            return breedingData;
        }
    }

    /// <summary>
    /// Adds DeleteChecks to the owner's delete checks; the pick-up check is added in
    /// RegisterCallbacks.
    /// </summary>
    void Init() {
        o.DeleteChecks += DeleteChecks;
    }

    /// <summary>
    /// Achievement check for one scenario id at hard or brutal difficulty, skipped once the
    /// achievement is already set. It counts distinct counts-as specs among non-baby cached animals
    /// in the game world and unlocks at 80 or more. The pooled set is returned to the pool whatever
    /// the count.
    /// </summary>
    void AddedToGameWorld() {
        if (o.model.scenarioSetup != null
            && o.model.scenarioSetup.id == "limitedSupply"
            && o.model.gameParameters.IsDifficultyOneOf(SandBox.hard.id, SandBox.brutal.id)
            && !SingletonPrefab<Backbone>.instance.storefront.setAchievements.Contains("limited_veteran")
        ) {
            HashSet<ObjectSpec> animalSpecs = HashSetPool<ObjectSpec>.GetHashSet();
            foreach (ObjectData animalObject in o.model.CycleObjectsByHasSpec("animal")) {
                if (animalObject.animal != null) {
                    AnimalStats animalStats = animalObject.animal.GetAnimalStats();
                    if (animalStats != null) {
                        if (animalObject.inGameWorld && animalStats.baby == null) {
                            animalSpecs.Add(animalObject.GetCountsAsSpec());
                        }
                    }
                }
            }
            if (animalSpecs.Count >= 80) {
                SingletonPrefab<Backbone>.instance.storefront.SetAchievement("limited_veteran");
            }
            animalSpecs.ReturnToHashSetPool();
        }
    }

    /// <summary>
    /// Recomputes health first. Then, with air conditioning present, an animal sitting in an ice
    /// bounds that is disabled is moved back to bounds 0 with normal movement restored and taken
    /// off land.
    /// </summary>
    void HostUpdated() {
        UpdateHealth();

        if (o.model.IsAirConditioningPresent()) {
            if (o.contained != null) {
                if (o.hosting.hostObject.container.IsIceByNumber(o.contained.myBoundsNumber)) {
                    if (!o.hosting.hostObject.container.IsBoundsEnabledByNumber(o.contained.myBoundsNumber)) {
                        // The field is tested first so the lazy property does not create breeding
                        // data; an animal locked to a breeding object stays where it is.
                        if (breedingData == null || autoBreedingData.lockToObject == 0) {
                            o.contained.MoveToBounds(0);
                            o.Do(Events.SetNormalMovementEnabled, true);
                            o.Do(Events.ManuallySetOnLand, false);
                        }
                    }
                }
            }
        }
    }

    void OnScenarioCreate() {
        if (o.GetSpec().nameSelf) {
            NameSelf();
        }
    }

    /// <summary>
    /// Starts unfed and marked new, so the first PreDaySummary does not count a missed feeding.
    /// </summary>
    void Create() {
        SetUnfed();
        newToday = true;

        GetAnimalStats().OnCreate(o);
        
        if (o.GetSpec().nameSelf) {
            NameSelf();
        }
    }

    /// <summary>
    /// For hybridiser species with recorded parent data, the hue and pattern indices wrap modulo
    /// their array lengths, so hue 7 with 5 hues picks hues[2]. Desaturation falls back to 0 when
    /// no desaturation array exists.
    /// </summary>
    void EditVisualObject(VisualObject vo) {
        Breeding.ParentData hybridData;
        bool hybridInfoUsed = false;
        if (ModelThread.model.IsBreedingPresent() && GetAnimalStats().hybridiser != null
        && ModelThread.model.playerData.autoBreedingManager.TryGetParentData(o.uid, out hybridData)) {
            AnimalStats.Hybridiser h = GetAnimalStats().hybridiser;
            vo.SetDynamicProperties(
                h.hues[hybridData.hue % h.hues.Length],
                null,
                h.patterns[hybridData.pattern % h.patterns.Length],
                h.desaturation == null ? 0 : h.desaturation[hybridData.hue % h.desaturation.Length]
            );
            hybridInfoUsed = true;
        }
        // hybridInfoUsed tells the spec that the dynamic colour properties have already been
        // applied.
        spec.EditVisualObjectInternal(vo, true, hybridInfoUsed);
        if (spec.colonies != null) {
            SetNumberOfColonies(stageNumber, vo);
        }
    }

    /// <summary>
    /// Food still needed. It goes negative when SetFed has overfed, e.g. foodReq 4 with fedAmount 6
    /// gives -2.
    /// </summary>
    internal int GetFoodAmount() {
        return foodReq - fedAmount;
    }

    /// <summary>
    /// Scavengers add no bioload; every other animal adds its foodReq.
    /// </summary>
    public int GetBioload() {
        if (GetAnimalStats().scavenger != null) {
            return 0;
        }
        return foodReq;
    }

    /// <summary>
    /// Colony species size themselves through mesh duplication instead of scaling. A pending meal
    /// completes at once if the prey still exists on the same host; otherwise the target is
    /// dropped.
    /// </summary>
    void PostAssignToGameScene() {
        if (spec.colonies == null) {
            UpdateGraphicalSize();
        }
        if (eatTarget != 0) {
            ObjectData other = o.model.GetObjectByUID(eatTarget);
            if (other != null && other.hosting.hostObject != null && other.hosting.hostObject == o.hosting.hostObject) {
                EatComplete();
            } else {
                eatTarget = 0;
            }
        }
    }

    /// <summary>
    /// Runs on its own event after PostAssignToGameScene. It re-pins a locked animal to its saved
    /// breeding object and, for aquascaping locations, blocks picking that location up again.
    /// </summary>
    void PostAssignToGameScene2() {
        if (breedingData != null && autoBreedingData.lockToObject != 0) {
            ObjectData lockTo = o.model.GetObjectByUID(autoBreedingData.lockToObject);
            LockToBreedingObject(lockTo);

            if (lockTo.aquascaping != null) {
                lockTo.aquascaping.SetCannotPickUpReason(SS.Get("notificationCannotPickUpLockedLocation"));
            }
        }
    }

    /// <summary>
    /// Order matters: a death roll first (which returns if the animal dies), then the
    /// missed-feeding penalty, then growth. Animals outside the game world are skipped entirely.
    /// </summary>
    void PreDaySummary() {
        if (!o.inGameWorld) {
            return;
        }
        if (GetPercentageHealth() < o.model.gameParameters.GetDeathHealthCutoff()
            && GetAnimalStats().baby == null
            && !cannotDie) {
            // mortality starts from GetDeathHealthCutoff and ends with 100% death at 0% health
            float percentOfFullMortality = (o.model.gameParameters.GetDeathHealthCutoff() - GetPercentageHealth()) / o.model.gameParameters.GetDeathHealthCutoff();
            // Example: with a cutoff of 0.5 and health 0.2, (0.5 - 0.2) / 0.5 = 0.6 of full
            // mortality; a global death chance of 0.5 then gives 0.3.
            float deathChance = percentOfFullMortality * o.model.gameParameters.GetGlobalDeathChance();

            if (o.model.RandomRange(0f, 1f) < deathChance) {
                o.model.playerData.logManager.LogDeath(o, GetWorstProblem());
                if (!intervention) {
                    o.model.RemoveObject(o);
                }
                return;
            }
        }

        // All feeding penalties are skipped while care requirements are disabled.
        if (!AnimalStats.IsCareRequirementsDisabled()) {
            if ((GetAnimalStats().eats != null || GetAnimalStats().scavenger != null) // animal eats
                 && !fed // animal is unfed
                 && !newToday
            ) {
                daysWithoutBeingFed++;
                o.model.playerData.logManager.LogNotFedEvent(o);

                // Recomputes health right away so the new missed-day count is reflected.
                UpdateHealth();
            }
        }

        // A growth time of 0 means this stage does not grow.
        int growthTime = stage.GetGrowthTime(o);
        if (growthTime != 0) {
            if (IsAllRequirementsMet() || stage.alwaysGrowEvenWithImperfectHealth) {
                // Capped at growthTime, so blocked days do not pile up. With growthTime 3, growth
                // stays at 3 while space is lacking and the animal grows on the first day space
                // appears.
                growth = Mathf.Min(growth + 1, growthTime);
            }

            if (growth >= growthTime) {
                if (!InsufficientSpaceToGrow()) {
                    // Subtracting rather than zeroing; because of the cap, this leaves 0.
                    growth -= growthTime;
                    Grow();
                    grewToday = true;
                } else {
                    // A baby is logged against the spec it would become, and other animals are
                    // logged as unable to grow.
                    if (stage.growsIntoSpec != null) {
                        o.model.playerData.logManager.LogBabyCantGrow(o, SingletonPrefab<Backbone>.instance.store.allObjectSpecs[stage.growsIntoSpec]);
                    } else {
                        o.model.playerData.logManager.LogAnimalCantGrow(o);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Bound to a separate event from PreDaySummary and hands the stats-specific end-of-day work to
    /// AnimalStats.
    /// </summary>
    void PreDaySummary2() {
        if (!o.inGameWorld) {
            return;
        }
        GetAnimalStats().PreDaySummary(o);
    }

    public string GetWorstProblem() {
        return GetAnimalStats().WorstModifierString(o);
    }

    internal int GetDifficulty() {
        // Indexes the difficulty table by feed skill, using entry 0 when the stats need no feeding
        // skill.
        return Parameters.values.difficultyByFeedSkill[GetSkillNumber()];
    }

    internal int GetSkillNumber() {
        AnimalStats stats = GetAnimalStats();
        return stats.needsFeedingSkill?.value ?? 0;
    }

    /// <summary>
    /// With growsIntoSpec set, the object is replaced by new objects of that spec on the same host
    /// and then removed; otherwise the same object advances one stage. Either way, the host's
    /// system node is refreshed afterwards.
    /// </summary>
    public void Grow() {
        if (stage.growsIntoSpec != null) {
            int numberOfNewSpecs = 1;
            // Brood survival: numberRemaining is reduced according to current health. If none
            // survive, a death is logged and no objects are created, but the original is still
            // removed below.
            if (o.model.IsBreedingPresent() && breedingData != null && breedingData.numberRemaining > 0) {
                autoBreedingData.numberRemaining = AnimalStats.Baby.GetSurvivingNumber(
                    o.animal.autoBreedingData.numberRemaining, GetPercentageHealth(), o.model.RandomRange
                );

                // this egg will die because the parent's conditions are unfit
                if (o.animal.autoBreedingData.numberRemaining <= 0) {
                    o.model.playerData.logManager.LogDeath(o, GetWorstProblem());
                    numberOfNewSpecs = 0;
                } else {
                    // Only stages flagged growsIntoNumberRemaining create one object per survivor;
                    // all others create one.
                    if (stage.growsIntoNumberRemaining) {
                        numberOfNewSpecs = autoBreedingData.numberRemaining;
                    }
                }
            }
            ObjectSpec spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[stage.growsIntoSpec];
            AnimalStats specStats = spec.Get<AnimalStats>(EventsSpec.GetAnimalStats);

            for (int i = 0; i < numberOfNewSpecs; i++) {
                ObjectData newAnimal = o.model.CreatePlaceableOnHostDirect(o.hosting.hostObject, spec, true);

                if (o.model.IsBreedingPresent()) {
                    newAnimal.animal.autoBreedingData.appearedOnTick = o.model.tickNumber;
                }

                bool reachedMaxAnimals = false;
                // After each creation, the tank is checked for capacity, land and perch for one
                // more starting-size animal. If any is lacking, this object becomes the last one
                // created.
                if (!o.hosting.hostObject.tank.HasSpaceForAdditionalGrowth(
                        spec.animal.startingSizeForCapacity) ||
                    !o.hosting.hostObject.tank.HasLandForAdditionalGrowth(
                        spec.animal.stages[0].stats.occupiesLand != null ? spec.animal.stages[0].stats.occupiesLand.value : 0) ||
                    !o.hosting.hostObject.tank.HasPerchForAdditionalGrowth(
                        spec.animal.stages[0].stats.occupiesPerch != null ? spec.animal.stages[0].stats.occupiesPerch.value : 0)) {
                    reachedMaxAnimals = true;
                }

                // The last object created, whether planned or cut short, takes over the original's
                // identity: its tags unlock, its breeding child uid is swapped in and the original
                // redirects to it. Earlier siblings only get copies of the relationships.
                if (i == numberOfNewSpecs - 1 || reachedMaxAnimals) {
                    // Unlock egg tag if applicable:
                    ModelThread.model.playerData.unlockableManager.UnlockTags(spec);
                    if (o.model.IsBreedingPresent()) {
                        o.model.playerData.autoBreedingManager.SwapChildUID(o.uid, newAnimal.uid);
                        o.redirect = newAnimal.uid;

                        // The id suffix picks between the egg-hatch and fry-growth log entries.
                        if (o.GetModifiedId().End(3) == "egg") {
                            o.model.playerData.logManager.LogEggHatch(o, spec, numberOfNewSpecs);
                        } else if (o.GetModifiedId().End(3) == "fry") {
                            o.model.playerData.logManager.LogFryGrowth(o, spec, numberOfNewSpecs);
                        }

                        // A father that was locked to this baby is released, now that the baby has
                        // grown into the new object.
                        Breeding.ParentData parentData = o.model.playerData.autoBreedingManager.GetParentData(newAnimal.uid);
                        if (parentData != null) {
                            ObjectData parentBObj = parentData.GetParentB().autoObject;
                            if (parentBObj != null) {
                                AnimalStats stats = parentBObj.Get<AnimalStats>(Events.GetAnimalStats);
                                if (stats.breeder.fatherLockedToBaby) {
                                    parentBObj.animal.UnlockToBreedingObject(o);
                                }
                            }
                        }

                    }
                } else {
                    if (o.model.IsBreedingPresent()) {
                        o.model.playerData.autoBreedingManager.CopyRelationships(o.uid, newAnimal.uid);
                    }
                }

                if (specStats.hybridiser != null && o.model.IsBreedingPresent()) {
                    // update hybrid info
                    o.model.playerData.autoBreedingManager.AddHybridInfo(newAnimal, spec);
                    if (spec.nameSelf) {
                        newAnimal.animal.NameSelf();
                        // since we name it twice
                        o.model.playerData.DecrementNameCount(newAnimal.GetModifiedId());
                    }
                    // The visual refresh is queued on the render thread.
                    RenderThread.Do(() => newAnimal.RefreshEditVisualObject());
                }

                // Single-successor growth carries over the name and care counters, and the name
                // counter is decremented because reusing the old name should not count as a new
                // one.
                if (!stage.growsIntoNumberRemaining) {
                    newAnimal.SetName(o.name);
                    o.model.playerData.DecrementNameCount(newAnimal.GetNameId());

                    if (o.model.IsBreedingPresent()) {
                        o.model.playerData.autoBreedingManager.SwapChildUID(o.uid, newAnimal.uid);

                        // Copy over the number remaining from the original?
                        if (breedingData != null) {
                            newAnimal.animal.autoBreedingData.numberRemaining = breedingData.numberRemaining;
                        }
                    }
                    newAnimal.animal.daysUntilNextSupplement = daysUntilNextSupplement;
                    newAnimal.animal.daysWithoutBeingFed = daysWithoutBeingFed;
                    newAnimal.animal.daysUntilNextObservation = daysUntilNextObservation;
                    o.redirect = newAnimal.uid;
                }

                // The new object inherits the original's bounds and offset, plus a random yaw
                // added to the original's rotation.
                if (newAnimal.contained != null && o.contained != null) {
                    newAnimal.contained.myBoundsNumber = o.contained.myBoundsNumber;
                    newAnimal.Do(Events.BoundsNumberUpdated);
                    
                    newAnimal.contained.offset[0] = o.contained.offset[0];
                    newAnimal.contained.rotation[0] = Quaternion.Euler(0, o.model.RandomRange(0, 360), 0) * o.contained.rotation[0];
                    if (newAnimal.contained.stay != null && o.contained.stay != null) {
                        // A shared `stay` placement is copied as it is. Without one, the object is
                        // jittered by up to ±RandomGrowOffset on x and z and pulled back inside
                        // its bounds.
                        newAnimal.contained.stay.m = o.contained.stay.m;
                        newAnimal.contained.stay.n = o.contained.stay.n;
                    } else if (newAnimal.contained.stay == null) {
                        newAnimal.contained.offset[0] += new Vector3(o.model.RandomRange(-RandomGrowOffset, RandomGrowOffset), 0, o.model.RandomRange(-RandomGrowOffset, RandomGrowOffset));
                        newAnimal.contained.JumpJustInsideBoundsIfOutside();
                    }
                    newAnimal.contained.ManuallyUpdateViewPosition();
                }

                if (reachedMaxAnimals) {
                    break;
                }
            }
            // Runs in every branch of this path, including when no survivors were created.
            o.model.RemoveObject(o);
        } else {
            stageNumber += 1;
            ReflectCurrentStageGraphically();
            o.model.playerData.logManager.LogGrowthEvent(o, stageNumber);
        }

        if (o.hosting.hostObject != null) {
            o.model.systemManager.UpdateSystemNode(o.hosting.hostObject);
        }
    }

    /// <summary>
    /// Current size as a fraction of the spec's largest size, e.g. 4 of 10 gives 0.4. A size of 0
    /// returns 1.
    /// </summary>
    internal float GetLinearSizeFactor() {
        if (sizeBeforeFoodAmount == 0) return 1;

        return sizeBeforeFoodAmount / (float)spec.GetMaxSizeBeforeFoodAmount();
    }

    internal float GetVolumeSizeFactor() {
        // Softens the linear factor: 0.4^0.6 is about 0.58.
        return Mathf.Pow(GetLinearSizeFactor(), 0.6f);
    }

    internal float GetPercentGrown() {
        int minSizeOrFoodAmount = spec.stages[0].GetSizeOrFoodAmount();
        int maxSizeOrFoodAmount = spec.GetMaxSizeOrFoodAmount();

        // Example: with a minimum of 2, a maximum of 10 and a current value of 6, the result is (6
        // - 2) / (10 - 2) = 0.5.
        return (float) (sizeOrFoodAmount - minSizeOrFoodAmount) / (maxSizeOrFoodAmount - minSizeOrFoodAmount);
    }

    void NewDay() {
        newToday = false;
        grewToday = false;
    }

    public void SetUnfed() {
        fedAmount = 0;
    }

    /// <summary>
    /// Adds to the running amount. Reaching foodReq clears the missed-day counter and the new-today
    /// flag, and health is recomputed either way.
    /// </summary>
    internal void SetFed(int howMuch) {
        fedAmount += howMuch;
        if (fedAmount >= foodReq) {
            daysWithoutBeingFed = 0;
            newToday = false;
        }

        UpdateHealth();
    }

    /// <summary>
    /// Restarts the supplement countdown, recomputing health only if it was overdue (negative).
    /// </summary>
    internal void SetFedSupplement() {
        bool wasOverdue = o.animal.daysUntilNextSupplement < 0;
        daysUntilNextSupplement = GetAnimalStats().reqSupplement.GetDays();
        if (wasOverdue) {
            UpdateHealth();
        }
    }

    /// <summary>
    /// Restarts the observation countdown, recomputing health only if it was overdue (negative).
    /// </summary>
    internal void SetObserved() {
        bool wasOverdue = o.animal.daysUntilNextObservation < 0;
        daysUntilNextObservation = GetAnimalStats().reqObservation.everyXDays;
        if (wasOverdue) {
            UpdateHealth();
        }
    }
    
	public bool IsGroupFed() {
        return spec.IsGroupFed();
    }
    
	public string GetFoodType() {
        if (GetAnimalStats().eats != null) {
            return GetAnimalStats().eats.item;
        }

        return null;
    }

    public string GetFoodTask() {
        return GetFoodTask(GetFoodType());
    }

    /// <summary>
    /// "supplement" maps to itself and every other type gets a "feed_" prefix; a null type gives
    /// just "feed_".
    /// </summary>
    public static string GetFoodTask(string foodType) {
        switch (foodType) {
            case "supplement":
                return "supplement";
            default:
                return "feed_" + foodType;
        }
    }

    /// <summary>
    /// Colony species duplicate meshes on the render thread and switch to a static animation; other
    /// animals rescale.
    /// </summary>
    public void ReflectCurrentStageGraphically() {
        if (spec.colonies != null) {
            RenderThread.Do(() => SetNumberOfColonies(stageNumber, o.GetVisualObject()));
            o.Do(Events.SetAnimation, AnimationData.Create("static"));
        } else {
            UpdateGraphicalSize();
        }
    }

    void UpdateGraphicalSize() {
        float sizeFactor = GetVolumeSizeFactor();
        // Applies one size factor to every instance, assuming a single instance when the owner
        // reports no count.
        for (int i = 0; i < o.GetWithDefault(Events.GetNumberOfInstances, 1); i++) {
            o.Do(Events.SetSizeByIndex, sizeFactor, i);
        }
    }

    public int GetRequiredWaterQuality() {
        AnimalStats.WaterQuality waterQuality = GetAnimalStats().waterQuality;
        if (waterQuality == null) return 0;
        return waterQuality.value;
    }

    public List<StickerData> GetStickers() {
        return spec.GetStickersObject(o);
    }

    internal StickerData GetGrowthSticker() {
        return stage.GetGrowthSticker(o, o.GetSpec());
    }

    public AnimalStats GetAnimalStats() {
        return stage.stats;
    }

    bool IsGreedy() {
        return GetAnimalStats().greedy != null;
    }

    bool IsOccupiesLand() {
        return GetAnimalStats().occupiesLand != null;
    }

    internal void RemoveCoralColony() {
        stageNumber -= 1;
        ReflectCurrentStageGraphically();
    }

    internal bool IsTropical() {
        return GetAnimalStats().isTropical != null;
    }

    internal bool IsColdwater() {
        return GetAnimalStats().isColdwater != null;
    }

    bool AffectsSystemChemistry(bool checkWater, bool checkAir) {
        // Only water chemistry is affected, never air.
        return checkWater;
    }

    internal bool IsAllRequirementsMet() {
        return GetAnimalStats().IsAllRequirementsMet(o);
    }

    void SetNumberOfColonies(int stageNumber, VisualObject vo) {
        vo.DuplicateMeshes(
            spec.colonies.meshNames,
            spec.colonies.positions,
            stageNumber + 1 + spec.colonies.addToStageNumber,
            o.GetSpec().fbx.countFirstForDuplicates
        );
    }

    public int GetSizeForEating() {
        // Armored animals report an adjusted size to predators.
        if (GetAnimalStats().armored == null) return size;
        return GetAnimalStats().armored.GetSizeForEating(size);
    }

    /// <summary>
    /// Only one prey may be targeted at a time, and only on the same host. When both objects are in
    /// the scene with containers, movement starts and the prey is pulled into the predator's bounds
    /// or to the centre, with EatComplete coming later through its event; otherwise eating
    /// completes immediately.
    /// </summary>
    void EatObject(ObjectData eaten) {
        if (eatTarget != 0) return; // can only target one
        if (eaten.hosting.hostObject != this.o.hosting.hostObject) return; // can only target one on your same tank

        eatTarget = eaten.uid;
        if (o.assignedToScene && eaten.assignedToScene && eaten.contained != null
            && o.contained != null) {
            o.Do(Events.EatObjectMovement, eaten);

            if (eaten.contained.GetBounds() != o.contained.GetBounds()) {
                eaten.contained.MoveToBounds(o.contained.myBoundsNumber);
            } else {
                eaten.Do(Events.MoveToCenter);
            }
        } else {
            EatComplete();
        }
    }

    /// <summary>
    /// Logs and removes the prey, marks the animal exactly fed, and clears its feeding task from
    /// the tank.
    /// </summary>
    void EatComplete() {
        if (eatTarget != 0) {
            ObjectData other = o.model.GetObjectByUID(eatTarget);
            if (other != null) {
                o.model.playerData.logManager.LogEatenBy(other, o);

                o.model.RemoveObject(other);

                eatTarget = 0;
                fedAmount = foodReq;
                o.animal.daysUntilNextFeed = 0;

                o.hosting.hostObject.tank.TryRemoveFeedingTask(this.GetFoodTask());
            } else {
                // A prey that no longer exists is reported as an exception, and the target is
                // cleared so eating can start again.
                Debug.LogException(new System.Exception("Tried to eat object with uid " + eatTarget + " but it doesn't exist!"));
                eatTarget = 0;
            }
        }
    }

    void EatCancel() {
        if (eatTarget != 0) {
            eatTarget = 0;
        }
    }

    void RemovedFromGameWorld() {
        // A pending meal is dropped whenever the animal leaves the game world.
        eatTarget = 0;
    }

    internal bool IsFullyGrown() {
        return stage.growthTime == 0;
    }

    /// <summary>
    /// Counts as captive bred only when breeding data records a parent A.
    /// </summary>
    internal bool IsCaptiveBred() {
        if (!o.model.IsBreedingPresent()) return false;
        Breeding.ParentData parentData = o.model.playerData.autoBreedingManager.GetParentData(o.uid);

        return parentData != null && parentData.GetParentA() != null;
    }

    /// <summary>
    /// Cached health from 0 to 100, starting at full. It is recomputed only by UpdateHealth.
    /// </summary>
    int health = 100; // health is a percentage
    public int GetBarValue() {
        // Maps health onto a bar that starts at minBarLevel: with minBarLevel 10 and half health,
        // 10 + 45 = 55.
        return Parameters.values.minBarLevel + Mathf.RoundToInt(GetPercentageHealth() * (100 - Parameters.values.minBarLevel));
    }

    float GetGlobalPointModifier() {
        // Points scale from 0.5 at zero health to 1 at full health, unless the spec opts out.
        return spec.healthDoesNotAffectsPoints ? 1 : GetPercentageHealth() * 0.5f + 0.5f;
    }

    public float GetPercentageHealth() {
        return health / 100f;
    }

    public int GetIntHealth() {
        return health;
    }

    /// <summary>
    /// An animal with no host counts as fully healthy; otherwise the stats' value is clamped to
    /// 0–100.
    /// </summary>
    public void UpdateHealth() {
        if (o.hosting.hostObject == null) {
            health = 100;
            return;
        }
        int newHealth = GetAnimalStats().GetHealth(o);
        health = Mathf.Clamp(newHealth, 0, 100);
    }

    internal float GetStressSpeedFactor() {
        // Ranges from 1 at full health to 2 at zero health.
        return 2.0f - GetPercentageHealth();
    }

    /// <summary>
    /// Counts objects on the host with the same id, including this one; an unhosted animal counts
    /// as 1. Babies use a fixed base size.
    /// </summary>
    public int PrestigeEnjoyChance() {
        int conspecifics = 0;
        int maxSizeOrFoodAmount = sizeOrFoodAmount;
        if (o.hosting.hostObject == null) {
            conspecifics = 1;
        } else {
            foreach (ObjectData z in o.hosting.hostObject.hosting.GetObjectsHostedOnMe()) {
                if (z.GetModifiedId() == o.GetModifiedId()) {
                    conspecifics++;
                    maxSizeOrFoodAmount = Mathf.Max(maxSizeOrFoodAmount, z.animal.sizeOrFoodAmount);
                }
            }
        }
        AnimalStats stats = GetAnimalStats();
        return PrestigeCalculator.GetPrestigeChance(
            sizeForPrestigeBaseChance, 
            conspecifics, 
            stats.dislikesConspecifics != null || stats.dislikesCongeners != null, 
            false
        );
    }

    int PrestigeDislikeChance() {
        return PrestigeCalculator.GetNegativePrestigeChance(o);
    }

    public bool RequiresSupplement() {
        return GetAnimalStats().reqSupplement != null;
    }

    public void NameSelf() {
        // Per-spec naming uses the hybrid display id and name when the stats have a hybridiser.
        o.SetName(o.model.playerData.GetPerSpecName(GetNameId(), GetSpecDisplayName()));
    }

    string GetSpecDisplayName() {
        Breeding.ParentData hybridData;
        if (GetAnimalStats().hybridiser != null
            && o.model.playerData.autoBreedingManager.TryGetParentData(o.uid, out hybridData)) {
            return GetAnimalStats().hybridiser.GetDisplayName(
                hybridData.hue, hybridData.pattern
            );
        }
        return SS.Get(o.GetModifiedId());
    }

    public string GetNameId() {
        if (GetAnimalStats().hybridiser != null) {
            return GetAnimalStats().hybridiser.GetDisplayId(o);
        }
        return o.GetModifiedId();
    }

    /// <summary>
    /// A stage with growthTime 0 is never blocked. Otherwise the tank must have room for the
    /// capacity and land increase between this stage and the next.
    /// </summary>
    internal bool InsufficientSpaceToGrow() {
        if (stage.growthTime == 0) {
            return false;
        }

        return !o.hosting.hostObject.tank.HasSpaceForAdditionalGrowth(spec.SizeForCapacityChangeBetweenStages(stageNumber, stageNumber + 1))
            || !o.hosting.hostObject.tank.HasLandForAdditionalGrowth(spec.LandChangeBetweenStages(stageNumber, stageNumber + 1));
    }

    internal bool WantsToGrowButCant() {
        if (stage.growthTime == 0) return false;
        // True from one day before the threshold: with growthTime 3, growth 2 already counts if
        // space is lacking.
        return growth >= stage.growthTime - 1 && InsufficientSpaceToGrow();
    }

    /// <summary>
    /// Returns a localized reason that blocks deletion, or null to allow it. The breeding-lock
    /// message differs by whether the locked object is an animal.
    /// </summary>
    string DeleteChecks() {
        AnimalStats stats = GetAnimalStats();

        if (stats.cannotBeSoldPickedUp != null && stats.cannotBeSoldPickedUp.cannotBeSold != null) {
            return SS.Get(stats.cannotBeSoldPickedUp.cannotBeSold);
        }

        if (o.model.IsBreedingPresent() && breedingData != null) {
            if (breedingData.lockToObject != 0) {
                if (o.model.GetObjectByUID(breedingData.lockToObject).animal != null) {
                    return SS.Get("notificationCannotPickUpLockedParentAnimal");
                } else {
                    return SS.Get("notificationCannotPickUpLockedParentLocation");
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same logic as DeleteChecks, but using the stats' pick-up restriction instead of the sell
    /// restriction.
    /// </summary>
    string PickUpCheck() {
        AnimalStats stats = GetAnimalStats();

        if (stats.cannotBeSoldPickedUp != null && stats.cannotBeSoldPickedUp.cannotBePickedUp != null) {
            return SS.Get(stats.cannotBeSoldPickedUp.cannotBePickedUp);
        }
        
        if (o.model.IsBreedingPresent() && breedingData != null) {
            if (breedingData.lockToObject != 0) {
                if (o.model.GetObjectByUID(breedingData.lockToObject).animal != null) {
                    return SS.Get("notificationCannotPickUpLockedParentAnimal");
                } else {
                    return SS.Get("notificationCannotPickUpLockedParentLocation");
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Uncaches the object and, when breeding is present, notifies the breeding manager. A
    /// locked-to animal (a baby held by this parent) dies with it, and a father locked to this baby
    /// is released.
    /// </summary>
    void Remove() {
        o.model.UncacheObjectWithSpec(o, "animal");

        if (o.model.IsBreedingPresent()) {
            o.model.playerData.autoBreedingManager.OnObjectRemoved(o);

            Breeding.ParentData parentData = null;

            if (breedingData != null && autoBreedingData.lockToObject != 0) {
                ObjectData lockTo = o.model.GetObjectByUID(autoBreedingData.lockToObject);
                if (lockTo.animal != null) {
                    o.model.playerData.logManager.LogDeath(lockTo, SS.Get("eggHostedOnParentDeath"));
                    o.model.RemoveObject(lockTo);
                    o.animal.UnlockToBreedingObject(lockTo);
                }
            }

            parentData = o.model.playerData.autoBreedingManager.GetParentData(o.uid);
            if (parentData != null) {
                Breeding.ParentData parentB = parentData.GetParentB();
                if (parentB != null) {
                    ObjectData parentBObj = parentB.autoObject;
                    if (parentBObj != null) {
                        AnimalStats stats = parentBObj.Get<AnimalStats>(Events.GetAnimalStats);
                        if (stats.breeder.fatherLockedToBaby) {
                            parentBObj.animal.UnlockToBreedingObject(o);
                        }
                    }
                }
            }

        }

    }

    /// <summary>
    /// Records the child's uid as the lock, then pins this animal to the child's position.
    /// </summary>
    internal void LockToBaby(ObjectData child) {
        autoBreedingData.lockToObject = child.uid;
        LockToBreedingObject(child);
    }

    /// <summary>
    /// Copies the position and rotation of a contained target directly; for an immobile target it
    /// converts world position plus centre into the host's frame and uses the target's angle. It
    /// then stops all movement, recomputes the bounds from the new offset, and puts land movers on
    /// land.
    /// </summary>
    void LockToBreedingObject(ObjectData lockToObject) {
        if (lockToObject.contained != null) {
            o.contained.SetAndUpdateOffset(0, lockToObject.contained.offset[0]);
            o.contained.SetAndUpdateRotation(0, lockToObject.contained.rotation[0]);
        } else if (lockToObject.immobile != null) {
            o.contained.SetAndUpdateOffset(0, lockToObject.Get<Vector3>(Events.GetPosition) + lockToObject.Get<Vector3>(Events.GetCenter) - o.hosting.hostObject.Get<Vector3>(Events.GetPosition));
            o.contained.SetAndUpdateRotation(0, Quaternion.Euler(0, lockToObject.Get<int>(Events.GetAngle), 0));
        }
        o.contained.pauseAllMovement = true;
        o.contained.myBoundsNumber = o.hosting.hostObject.container.GetContainerContainingPosition(o.contained.offset[0], true, false, true, true);
        if (o.contained.landMovement != null) {
            o.Do(Events.ManuallySetOnLand, true);
        }
    }

    /// <summary>
    /// Clears the lock, lets the animal move again and lifts the pick-up block from an aquascaping
    /// target.
    /// </summary>
    internal void UnlockToBreedingObject(ObjectData lockToObject) {
        autoBreedingData.lockToObject = 0;
        o.contained.pauseAllMovement = false;

        if (lockToObject.aquascaping != null) {
            lockToObject.aquascaping.SetCannotPickUpReason(null);
        }
    }

    /// <summary>
    /// The location must have aquascaping, since its pick-up block is set here.
    /// </summary>
    internal void LockToLocation(ObjectData locationObject) {
        autoBreedingData.lockToObject = locationObject.uid;
        LockToBreedingObject(locationObject);

        locationObject.aquascaping.SetCannotPickUpReason(SS.Get("notificationCannotPickUpLockedLocation"));
    }
}
