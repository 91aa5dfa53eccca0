/*
 * Tracks which object specs the player has unlocked, which are excluded from the current game, and
 * what is being researched for each point type. Unlocks are stored as strings in unlockedSpecs,
 * which holds both spec ids and the unlock tags those specs carry; a spec counts as unlocked if
 * its own id, its unlockedBy value, or any of its unlockedByMany values is in that set. Research
 * runs through PointEarned: accumulated points are compared with the current spec's cost, and when
 * they reach it the spec is unlocked and the player is prompted to choose the next one.
 * SetForSandbox builds the starting state of a scenario by randomly excluding and unlocking
 * animals and unlocking equipment according to its availability settings. Ranks are zero-based
 * while available levels start at 1, so a level L spec becomes reachable once rankNumber + 1 >= L,
 * and level 0 means the spec is never available.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

public class UnlockableManager
{
	private Model model;
	/// <summary>
	/// Maps each point type to the id of the spec being researched. After a spec finishes, its id
	/// stays here until SetCurrentResearch replaces it, which is how excess points carry over.
	/// </summary>
	public Dictionary<PointType, string> currentResearch = new Dictionary<PointType, string>();
	/// <summary>
	/// Holds spec ids and unlock tag strings together; the tags matter because IsUnlocked also
	/// checks unlockedBy and unlockedByMany against this set.
	/// </summary>
	public HashSet<string> unlockedSpecs = new HashSet<string>();
	/// <summary>
	/// An id in here is ignored by IsNotExcluded only until that same id is added to unlockedSpecs.
	/// </summary>
	public HashSet<string> excludedSpecs = new HashSet<string>();
	/// <summary>
	/// Research specs that are reachable at the current rank and not yet unlocked, grouped by point
	/// type. Entries are added by UpdateUnlockableSpecs and removed only by SetUnlocked.
	/// EverythingUnlocked depends on these counts.
	/// </summary>
	private AutoDictionary<PointType, HashSet<ObjectSpec>> unlockableSpecs = new AutoDictionary<PointType, HashSet<ObjectSpec>>();
	/// <summary>
	/// Earliest tick at which each research bar may be redrawn again, used to throttle progress
	/// updates in PointEarned.
	/// </summary>
	private AutoPrimitiveDictionary<PointType, int> nextProgressTick = new AutoPrimitiveDictionary<PointType, int>();
	[JsonIgnore] public bool everythingUnlocked = false;
	/// <summary>
	/// Records that the first-earned check in PointEarned has already run for a type, so the
	/// playerData lookup happens once per type.
	/// </summary>
	private Dictionary<PointType, bool> atLeastOneEarned = new Dictionary<PointType, bool>();
	/// <summary>
	/// Point types whose research prompt the player skipped; PointEarned does not reopen the
	/// chooser for these until ChooseNewResearch or ClearSkippedResearch clears the flag.
	/// </summary>
	HashSet<PointType> skippedResearch = new HashSet<PointType>();

	public void SetModel(Model m)
	{
		model = m;
	}

	public UnlockableManager()
	{
	}

	/// <summary>
	/// Stores the model and then grants every automatic unlock for the current rank. The model has
	/// to be set first, because the unlock checks read the rank and DLC tags from it.
	/// </summary>
	internal void OnCreate(Model m)
	{
		model = m;
		AutoUnlockStuff(true);
	}

	/// <summary>
	/// Adds each of the spec's unlock tags to unlockedSpecs. The build window is refreshed only
	/// when a tag was newly added, refreshing is allowed, and the game UI and build window both
	/// exist.
	/// </summary>
	public void UnlockTags(ObjectSpec spec, bool dontRefreshBuildWindow = false)
	{
		if (spec.unlockable != null && spec.unlockable.unlockTags != null)
		{
			foreach (string tag in spec.unlockable.unlockTags)
			{
				if (unlockedSpecs.Add(tag) && !dontRefreshBuildWindow &&
					SingletonPrefab<Backbone>.instance.gameUI != null && SingletonPrefab<Backbone>.instance.gameUI.buildWindow != null
					)
				{
					RefreshBuildWindowOnRenderThread();
				}
			}
		}
	}

	/// <summary>
	/// Reapplies every unlock implied by the current state. It is safe to call repeatedly because
	/// all it does is add to sets.
	/// </summary>
	public void AutoUnlockStuff(bool isDuringLoad = false)
	{
		// autounlocked based on what the actual rank number is
		foreach (ObjectSpec spec in GetUnlockedOrAvailableAtRank(model.playerData.resources.rankNumber, auto: true, orBelow: true))
		{
			// Auto-unlock specs need no research, so every one reachable at the current rank is
			// granted.
			UnlockSingleSpecInternal(spec, isDuringLoad);
		}

		// autounlocked based on what the unlockables are, that have been researched and is of tier rank number
		foreach (ObjectSpec spec in GetUnlockedOrAvailableAtRank(model.playerData.resources.rankNumber, auto: false, orBelow: true))
		{
			// Research specs whose GetModifiedId value is already in the set are unlocked again
			// under their plain id, which also unlocks their tags.
			if (unlockedSpecs.Contains(spec.GetModifiedId()))
			{
				UnlockSingleSpecInternal(spec, isDuringLoad);
			}
		}

		// Go through all unlocked specs since
		// they may have tags
		// that mean something is unlocked.
		HashSet<string> copyOfSetBecauseEditingIt = new HashSet<string>(unlockedSpecs);
		// Iterates over a copy because UnlockTags adds to unlockedSpecs, and changing a HashSet
		// while it is being enumerated throws.
		foreach (string specId in copyOfSetBecauseEditingIt)
		{
			if (SingletonPrefab<Backbone>.instance.store.allObjectSpecs.ContainsKey(specId))
			{
				ObjectSpec objectSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[specId];
				// isDuringLoad is passed on as dontRefreshBuildWindow, so no refresh is queued
				// while loading.
				UnlockTags(objectSpec, isDuringLoad);
			}
		}

		if (isDuringLoad && model.scenarioSetup != null)
		{
			if (model.scenarioSetup.equipmentAvailability == 1)
			{
				foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
				{
					// && binds tighter than ||, so auto-excluded specs pass here even when they
					// are listed in excludedSpecs.
					if (IsNotExcluded(spec) || spec.unlockable != null && spec.unlockable.autoExclude)
					{
						// Full equipment availability grants every auto-unlock spec with a nonzero
						// level and every Science research spec, whatever the rank.
						if (spec.unlockable.autoUnlock && spec.unlockable.GetAvailableLevel(model) != 0 || !spec.unlockable.autoUnlock && spec.unlockable.type == PointType.Science)
						{
							SetUnlocked(spec, isDuringLoad);
						}
					}
				}
			}

			if (model.scenarioSetup.fishAvailability == 2)
			{
				// A fish availability of 2 unlocks every animal that is ever available, plus all
				// auto-excluded ones.
				foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("animal"))
				{
					if (IsUnlockedAtSomePoint(spec) || spec.unlockable != null && spec.unlockable.autoExclude)
					{
						SetUnlocked(spec, isDuringLoad);
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds auto-excluded specs to excludedSpecs. Fish and Science specs are kept only when the
	/// setup's fish or equipment availability is at least 1, and specs of any other type are always
	/// excluded. A null setup excludes them all.
	/// </summary>
	void AutoExcludeStuff(ScenarioSetup setup)
	{
		foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
		{
			if (spec.unlockable != null && spec.unlockable.autoExclude)
			{
				if (spec.unlockable.type == PointType.Fish)
				{
					if (setup == null || setup.fishAvailability < 1)
					{
						excludedSpecs.Add(spec.id);
					}
				}
				else if (spec.unlockable.type == PointType.Science)
				{
					if (setup == null || setup.equipmentAvailability < 1)
					{
						excludedSpecs.Add(spec.id);
					}
				}
				else
				{
					excludedSpecs.Add(spec.id);
				}
			}
		}
	}

	// If auto is false, unlockables that need research are returned instead.
	internal List<ObjectSpec> GetUnlockedOrAvailableAtRank(int rankNumber, bool auto, bool orBelow, bool excludeAlreadyUnlocked = false)
	{
		List<ObjectSpec> availableSpecs = new List<ObjectSpec>();
		foreach (ObjectSpec objectSpec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
		{
			// Only specs with a nonzero level, that pass the DLC and exclusion checks, and that
			// match the requested autoUnlock flag are considered.
			if (IsNotExcluded(objectSpec) && objectSpec.unlockable.GetAvailableLevel(model) > 0 && auto == objectSpec.unlockable.autoUnlock
				)
			{
				if (!excludeAlreadyUnlocked || !unlockedSpecs.Contains(objectSpec.id))
				{
					// With rankNumber 2, orBelow returns levels 1 to 3, while exact mode returns
					// only level 3.
					if (orBelow ? objectSpec.unlockable.GetAvailableLevel(model) <= rankNumber + 1 : objectSpec.unlockable.GetAvailableLevel(model) == rankNumber + 1)
					{
						availableSpecs.Add(objectSpec);
					}
				}
			}
		}

		return availableSpecs;
	}

	public void Init(Model m)
	{
		model = m;
		UpdateUnlockableSpecs();
	}

	/// <summary>
	/// Adds reachable research specs that are not yet unlocked. Because the target is a HashSet,
	/// calling this again only picks up specs that have newly become reachable or were newly made
	/// available.
	/// </summary>
	public void UpdateUnlockableSpecs()
	{
		foreach (ObjectSpec objectSpec in GetUnlockedOrAvailableAtRank(model.playerData.resources.rankNumber, auto: false, orBelow: true))
		{
			if (!unlockedSpecs.Contains(objectSpec.id))
			{
				unlockableSpecs[objectSpec.unlockable.type].Add(objectSpec);
			}
		}
	}

	/// <summary>
	/// Unlocks the spec and takes it off the per-type pending list, which lets EverythingUnlocked
	/// become true.
	/// </summary>
	public void SetUnlocked(ObjectSpec spec, bool isDuringLoad = false)
	{
		UnlockSingleSpecInternal(spec, isDuringLoad);
		unlockableSpecs[spec.unlockable.type].Remove(spec);
	}

	public void SetUnlocked(string specId)
	{
		SetUnlocked(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[specId]);
	}

	/// <summary>
	/// Tags are added without refreshing each one, and a single refresh is queued at the end.
	/// During a load no refresh is queued at all.
	/// </summary>
	void UnlockSingleSpecInternal(ObjectSpec spec, bool isDuringLoad = false)
	{
		unlockedSpecs.Add(spec.id);
		UnlockTags(spec, dontRefreshBuildWindow: true);

		if (
			!isDuringLoad &&
			SingletonPrefab<Backbone>.instance.gameUI != null && SingletonPrefab<Backbone>.instance.gameUI.buildWindow != null
		)
		{
			RefreshBuildWindowOnRenderThread();
		}
	}

	/// <summary>
	/// Clearing lastSelectedButton is queued through RenderThread.Do rather than done directly on
	/// the caller's thread.
	/// </summary>
	static void RefreshBuildWindowOnRenderThread()
	{
		RenderThread.Do(() => {
			SingletonPrefab<Backbone>.instance.gameUI.buildWindow.lastSelectedButton = null;
		});
	}

	public bool IsUnlocked(ObjectSpec spec)
	{
		// Setting everythingUnlocked unlocks everything except specs whose DLC is missing.
		// Otherwise the spec must not be excluded and must match one of the three unlock routes.
		return everythingUnlocked && IsReqDLCPresent(spec) || 
			IsNotExcluded(spec) && (unlockedSpecs.Contains(spec.id) || unlockedSpecs.Contains(spec.unlockable.unlockedBy) || unlockedSpecs.ContainsOneOf(spec.unlockable.unlockedByMany));
	}

	// True if it can be unlocked right now (AND is not auto unlocked)
	bool IsUnlockable(ObjectSpec spec)
	{
		// Same rank test as GetUnlockedOrAvailableAtRank: rank 0 can reach level-1 specs.
		return IsNotExcluded(spec) && model.playerData.resources.rankNumber + 1 >= spec.unlockable.GetAvailableLevel(model) && !spec.unlockable.autoUnlock && spec.unlockable.GetAvailableLevel(model) > 0;
	}

	internal bool IsAvailable(ObjectSpec spec)
	{
		// Like IsUnlockable but ignores the player's rank.
		return IsNotExcluded(spec) && spec.unlockable.GetAvailableLevel(model) > 0 && !spec.unlockable.autoUnlock;
	}

	internal bool IsUnlockedAtSomePoint(ObjectSpec spec)
	{
		// Unlike IsAvailable, this includes auto-unlock specs.
		return IsNotExcluded(spec) && spec.unlockable.GetAvailableLevel(model) > 0;
	}

	internal bool IsNotExcluded(ObjectSpec spec)
	{
		// An excluded spec passes once its own id has been unlocked, so forced unlocks override
		// exclusion.
		return IsReqDLCPresent(spec) && spec.unlockable != null && (!excludedSpecs.Contains(spec.id) || unlockedSpecs.Contains(spec.id));
	}

	public bool IsAvailableOrExcluded(ObjectSpec spec)
	{
		// Ignores excludedSpecs entirely, so excluded specs still report true.
		return IsReqDLCPresent(spec) && spec.unlockable != null && spec.unlockable.GetAvailableLevel(model) > 0;
	}

	public bool IsNotUnlockedOrUnlockable(ObjectSpec spec)
	{
		// True only for specs that will become available at a later rank: with rankNumber 2, a
		// level 5 spec qualifies but a level 3 one does not.
		return IsAvailableOrExcluded(spec) && !IsUnlocked(spec) && (model.playerData.resources.rankNumber + 1 < spec.unlockable.GetAvailableLevel(model));
	}

	public bool IsExcludedAndNotUnlocked(ObjectSpec spec)
	{
		// Repeats IsUnlocked's three unlock routes but leaves out the everythingUnlocked override.
		return IsAvailableOrExcluded(spec) && excludedSpecs.Contains(spec.id) && !unlockedSpecs.Contains(spec.id) && 
			!unlockedSpecs.Contains(spec.unlockable.unlockedBy) && !unlockedSpecs.ContainsOneOf(spec.unlockable.unlockedByMany);
	}

	public bool IsExcludedCanBeUnlocked(ObjectSpec spec)
	{
		return IsAvailableOrExcluded(spec) && excludedSpecs.Contains(spec.id);
	}

	public bool IsUnlockedOrUnlockable(ObjectSpec spec)
	{
		return IsUnlockedAtSomePoint(spec) && (IsUnlocked(spec) || !(model.playerData.resources.rankNumber + 1 < spec.unlockable.GetAvailableLevel(model)));
	}

	public bool IsUnlockableNotUnlocked(ObjectSpec spec)
	{
		return IsUnlockable(spec) && !IsUnlocked(spec);
	}

	bool IsReqDLCPresent(ObjectSpec spec)
	{
		// A null dlcTag marks a base-game spec. Any other tag has to be present in model.dlcTags.
		return spec.dlcTag == null || model.dlcTags != null && model.dlcTags.Contains(spec.dlcTag);
	}

	internal int GetNumberUnlocked(string tag)
	{
		int count = 0;
		foreach (string unlockedSpecId in unlockedSpecs)
		{
			ObjectSpec unlockedSpec;
			// TryGetValue skips entries that are tags rather than spec ids.
			if (SingletonPrefab<Backbone>.instance.store.allObjectSpecs.TryGetValue(unlockedSpecId, out unlockedSpec) && unlockedSpec.HasTag(tag))
			{
				count++;
			}
		}
		return count;
	}

	internal void PointEarned(PointType type, bool forceUpdate)
	{
		if (!atLeastOneEarned.ContainsKey(type))
		{
			atLeastOneEarned[type] = true;
			// The key is the lowercased type name plus "Earned", so Science becomes
			// "scienceEarned". Setting it means the bar is shown only the first time any point of
			// that type is earned.
			if (!model.playerData.values.ContainsKey(type.ToString().ToLowerInvariant() + "Earned"))
			{
				model.playerData.values[type.ToString().ToLowerInvariant() + "Earned"] = 1;
				RenderThread.Do(() =>
				{
					SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[type].Show();
				});
			}
		}

		if (everythingUnlocked)
		{
			return;
		}

		// Stops once the pending list for this type is empty, so no research is chosen or prompted
		// for.
		if (EverythingUnlocked(type))
		{
			return;
		}

		if (currentResearch.ContainsKey(type))
		{
			// The spec is fetched before SetUnlocked runs, so the spec that just finished is the
			// one that gets unlocked.
			ObjectSpec spec = GetCurrentResearch(type);
			bool finished = FinishedCurrent(type);
			// The bar is redrawn at most once every ticksBetweenUpdatingResearchBars ticks, but
			// always when research finishes or an update is forced.
			if (nextProgressTick[type] < model.tickNumber || finished || forceUpdate)
			{
				nextProgressTick[type] = model.tickNumber + Parameters.values.ticksBetweenUpdatingResearchBars;
				RenderThread.Do(() =>
				{
					SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[type].SetProgress(GetCurrentProgress(type));
				});
			}
			if (finished)
			{
				SetUnlocked(spec);
				// currentResearch still names the finished spec, so the next SetCurrentResearch
				// call subtracts its cost and keeps the surplus.
				ChooseNewResearch(type);
			}
		}
		else if (!skippedResearch.Contains(type))
		{
			// No research is chosen yet and the prompt was not skipped, so the player is asked to
			// choose.
			ChooseNewResearch(type);
		}
	}

	internal void SetAvailable(string available)
	{
		excludedSpecs.Remove(available);
		UpdateUnlockableSpecs();
	}

	/// <summary>
	/// Clears the skip flag and, when the model is attached to the game UI and no research pause is
	/// already open for this type, adds a forced pause that opens the research window.
	/// </summary>
	void ChooseNewResearch(PointType type)
	{
		skippedResearch.Remove(type);
		if (model.assignedToGameUI && !model.dateAndTimeData.IsResearchForcePausedAlready(type))
		{
			model.dateAndTimeData.AddForcedPausedState(new ForcedPause { statementCode = "chooseResearchForcedPause", image = type.ToString().ToLowerInvariant(), ignoreColorBlock = true, researchWindow = type });
		}
	}

	internal List<ObjectSpec> GetUnlockablesAtRank(int rankNumber, PointType pointType)
	{
		// The list comes from ListPool rather than being created with new.
		List<ObjectSpec> unlockables = ListPool<ObjectSpec>.GetList();
		foreach (ObjectSpec objectSpec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
		{
			// Checks the level exactly against rankNumber + 1 and, unlike
			// GetUnlockedOrAvailableAtRank, skips the DLC and exclusion checks.
			if (objectSpec.unlockable != null && objectSpec.unlockable.type == pointType && objectSpec.unlockable.GetAvailableLevel(model) == rankNumber+1 && !objectSpec.unlockable.autoUnlock)
			{
				unlockables.Add(objectSpec);
			}
		}

		return unlockables;
	}

	internal void SetCurrentResearch(ObjectSpec spec)
	{
		PointType pointType = spec.unlockable.type;
		ObjectSpec currentOne = GetCurrentResearch(pointType);
		if (currentOne == null)
		{
			// Starting with no current spec sets points to 1.
			model.playerData.resources.points[pointType] = 1;
		}
		else if (IsUnlocked(currentOne))
		{
			// The previous spec finished, so its cost is deducted: with a cost of 100 and 130
			// points, the new research starts at 30.
			model.playerData.resources.points[pointType] -= currentOne.unlockable.GetCost(model);
		}
		else
		{
			// Switching away from unfinished research halves the progress, so 80 points become 40.
			model.playerData.resources.points[pointType] /= 2;
		}
		currentResearch[pointType] = spec.id;
		RenderThread.Do(() =>
			{
				SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[spec.unlockable.type].SetModel(spec);
				SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[spec.unlockable.type].SetProgress(GetCurrentProgress(spec.unlockable.type));
			});
	}

	internal void SetResearchingNothing(PointType pointType)
	{
		currentResearch.Remove(pointType);
		model.playerData.resources.points[pointType] = 0; // clear progress toward current spec
		RenderThread.Do(() => {
			SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[pointType].NothingResearching();
		});
	}

	/// <summary>
	/// If the stored id is no longer in the store, it is dropped and null is returned, so the
	/// caller behaves as if nothing were being researched.
	/// </summary>
	public ObjectSpec GetCurrentResearch(PointType type)
	{
		string specId;
		if (currentResearch.TryGetValue(type, out specId))
		{
			ObjectSpec spec;
			if (SingletonPrefab<Backbone>.instance.store.allObjectSpecs.TryGetValue(specId, out spec))
			{
				return spec;
			}
			else
			{
				currentResearch.Remove(type);
			}
		}
		return null;
	}

	internal float GetCurrentProgress(PointType pointType)
	{
		ObjectSpec spec = GetCurrentResearch(pointType);
		if (spec == null)
		{
			return 0;
		}
		else
		{
			// With 30 points and a cost of 100 this returns 0.3; any overshoot, such as 130, is
			// clamped to 1.
			return Mathf.Clamp01(model.playerData.resources.GetPoints(pointType) / (float)spec.unlockable.GetCost(model));
		}
	}

	internal bool FinishedCurrent(PointType pointType)
	{
		ObjectSpec spec = GetCurrentResearch(pointType);
		if (spec == null)
		{
			return false;
		}
		else
		{
			return model.playerData.resources.GetPoints(pointType) >= spec.unlockable.GetCost(model);
		}
	}

	public bool EverythingUnlocked(PointType type)
	{
		return unlockableSpecs[type].Count == 0;
	}

	/// <summary>
	/// Returns false if any pending spec has level rankNumber + 1.
	/// </summary>
	internal bool EverythingUnlockedAtRank(int rankNumber, PointType type)
	{
		foreach (ObjectSpec spec in unlockableSpecs[type])
		{
			if (spec.unlockable.GetAvailableLevel(model) - 1 == rankNumber)
			{
				return false;
			}
		}
		return true;
	}

	// There should really only ever be one thing unlocked of a given spec.
	public List<ObjectSpec> GetUnlockedSpecsById(string id)
	{
		// Returns an empty list, or a list holding only the spec whose id matches exactly.
		List<ObjectSpec> unlocked = new List<ObjectSpec>();

		foreach (string unlockedId in unlockedSpecs)
		{
			if (unlockedId == id)
			{
				unlocked.Add (SingletonPrefab<Backbone>.instance.store.allObjectSpecs[unlockedId]);
				return unlocked;
			}
		}

		return unlocked;
	}

	public List<ObjectSpec> GetUnlockedSpecsByTag(string tag)
	{
		List<ObjectSpec> unlocked = new List<ObjectSpec>();

		ObjectSpec spec;
		foreach (string unlockedSpecId in unlockedSpecs)
		{
			if (SingletonPrefab<Backbone>.instance.store.allObjectSpecs.TryGetValue(unlockedSpecId, out spec) && spec.HasTag(tag))
			{
				unlocked.Add(spec);
			}
		}

		return unlocked;
	}

	/// <summary>
	/// Sets the starting unlock state for a scenario. The order matters: animals are excluded
	/// first, AutoExcludeStuff runs next, then animals are unlocked, and equipment is unlocked
	/// last.
	/// </summary>
	internal void SetForSandbox(ScenarioSetup setup)
	{
		Debug.Log("setup.fishAvailability = " + setup.fishAvailability);

		AutoDictionary<int, List<ObjectSpec>> specsByLevel = new AutoDictionary<int, List<ObjectSpec>>();
		foreach (ObjectSpec objectSpec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("animal"))
		{
			if (IsUnlockedAtSomePoint(objectSpec))
			{
				// Animals are grouped by the zero-based rank at which they appear (level minus 1).
				specsByLevel[objectSpec.unlockable.GetAvailableLevel(model) - 1].Add(objectSpec);
			}
		}

		WeightedChoice<ObjectSpec> weightedChoice = new WeightedChoice<ObjectSpec>(model.RandomRange);

		if (setup.fishAvailability < 1)
		{
			int totalExcluded = 0;
			// Ranks 0 to 11 are processed. Each rank's weighted pool is filled, excluded from, and
			// then cleared before moving to the next.
			for (int level = 0; level < 12; level++)
			{
				// With fishAvailability 0, rank 1 and 10 animals, 0.12 * 10 = 1.2 rounds to 1
				// exclusion.
				int toExclude = Mathf.RoundToInt(GetExcludePercentage(level, setup.fishAvailability) * specsByLevel[level].Count);
				Debug.Log("Level = " + level + ", exclude = " + toExclude);
				foreach (ObjectSpec spec in specsByLevel[level])
				{
					weightedChoice.AddChoice(spec, Mathf.RoundToInt(Mathf.Pow(spec.animal.rarity + Parameters.values.animalExclusionRarityAddOn, Parameters.values.animalExclusionRarityPower)));
				}
				for (int i = 0; i < toExclude && specsByLevel[level].Count > 0; i++)
				{
					ObjectSpec chosen = weightedChoice.Choose();
					Debug.Log("excluding: " + chosen.id);
					weightedChoice.RemoveChoice(chosen);
					excludedSpecs.Add(chosen.id);
					// Excluded animals are also removed from specsByLevel, so the unlock step
					// below cannot pick them.
					specsByLevel[level].Remove(chosen);
					totalExcluded++;
				}
				weightedChoice.Clear();
			}
			Debug.Log("totalExcluded = " + totalExcluded);
		}

		AutoExcludeStuff(setup);

		if (setup.fishAvailability == 2)
		{
			foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("animal"))
			{
				if (IsUnlockedAtSomePoint(spec) || spec.unlockable != null && spec.unlockable.autoExclude)
				{
					SetUnlocked(spec, isDuringLoad: true);
				}
			}
		}
		else
		{
			// Builds one pool from every rank up to the current one. Auto-excluded animals are
			// left out because AutoExcludeStuff may just have excluded them.
			for (int rank = 0; rank <= model.playerData.resources.rankNumber; rank++)
			{
				foreach (ObjectSpec spec in specsByLevel[rank])
				{
					if (spec.unlockable == null || !spec.unlockable.autoExclude)
					{
						// 10000 is dummy number that will cancel out when dividing.
						weightedChoice.AddChoice(spec, 10000 / Mathf.RoundToInt(Mathf.Pow(spec.animal.rarity + Parameters.values.animalUnlockRarityAddOn, Parameters.values.animalUnlockRarityPower)));
					}
				}
			}

			// Half the pool, and at least 1: a pool of 6 gives 3. If the pool is empty, the loop
			// condition stops immediately.
			int toUnlock = Mathf.Max(1, Mathf.RoundToInt(GetUnlockPercentage(model.playerData.resources.rankNumber, setup.fishAvailability) * weightedChoice.Count));
			Debug.Log("Level = " + model.playerData.resources.rankNumber + ", unlock = " + toUnlock);
			for (int i = 0; i < toUnlock && weightedChoice.IsAnyChoices(); i++)
			{
				ObjectSpec chosen = weightedChoice.Choose();
				Debug.Log("Unlocking: " + chosen.id);
				weightedChoice.RemoveChoice(chosen);
				SetUnlocked(chosen, isDuringLoad: true);
			}
			weightedChoice.Clear();
		}

		if (setup.equipmentAvailability == 1)
		{
			foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
			{
				if (IsNotExcluded(spec) && spec.unlockable.autoUnlock && spec.unlockable.GetAvailableLevel(model) != 0)
				{
					SetUnlocked(spec, isDuringLoad: true);
				}
			}
		}
		else
		{
			AutoUnlockStuff(true);
		}

		// After the auto unlocks, Science research specs are granted: all of them at full
		// equipment availability, and otherwise only those from ranks below the current one (level
		// - 1 < rankNumber).
		if (setup.equipmentAvailability == 1)
		{
			foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
			{
				if (IsNotExcluded(spec) || spec.unlockable != null && spec.unlockable.autoExclude)
				{
					if (!spec.unlockable.autoUnlock && spec.unlockable.type == PointType.Science)
					{
						SetUnlocked(spec, isDuringLoad: true);
					}
				}
			}
		}
		else
		{
			foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
			{
				if (IsNotExcluded(spec) && !spec.unlockable.autoUnlock && spec.unlockable.type == PointType.Science && (spec.unlockable.GetAvailableLevel(model) - 1) < model.playerData.resources.rankNumber)
				{
					SetUnlocked(spec, isDuringLoad: true);
				}
			}
		}
	}

	float GetUnlockPercentage(int level, int availability)
	{
		// Returns 0.5 whatever the level and availability.
		return 0.5f;
	}

	float GetExcludePercentage(int level, int availability)
	{
		// Availability 0 uses the lighter table. Any other value uses the heavier one, so -1
		// excludes 35% at rank 1.
		if (availability == 0)
		{
			switch (level)
			{
				case 0: return 0.08f;
				case 1: return 0.12f;
				case 2: return 0.22f;
				default: return 0.33f;
			}
		}
		else
		{
			switch (level)
			{
				case 0: return 0.16f;
				case 1: return 0.35f;
				case 2: return 0.45f;
				default: return 0.66f;
			}
		}
	}

	internal ObjectSpec GetRandomExcludedAnimalFromRank(int rank, HashSet<ObjectSpec> exceptList, System.Func<ObjectSpec, bool> Criteria)
	{
		// The rank is clamped to 1 through 12, so candidates always have a level between 2 and 13.
		rank = Mathf.Clamp(rank, 1, 12);
		List<ObjectSpec> candidates = new List<ObjectSpec>();
		foreach (string excludedId in excludedSpecs)
		{
			// Only animals in excludedSpecs at exactly level rank + 1 are considered, further
			// filtered by exceptList and the optional Criteria.
			ObjectSpec spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[excludedId];
			if (spec.animal != null && spec.unlockable.GetAvailableLevel(model) == rank + 1)
			{
				if (exceptList == null || !exceptList.Contains(spec))
				{
					if (Criteria == null || Criteria(spec))
					{
						candidates.Add(spec);
					}
				}
			}
		}

		if (candidates.Count == 0)
		{
			return null;
		}
		else
		{
			return candidates[model.RandomRange(0, candidates.Count)];
		}
	}

	internal ObjectSpec GetRandomAvailableAnimal(int rank, HashSet<ObjectSpec> exceptList, System.Func<ObjectSpec, bool> Criteria, bool includeUnlocked, HashSet<ObjectSpec> includeList)
	{
		rank = Mathf.Clamp(rank, 1, 12);
		List<ObjectSpec> candidates = new List<ObjectSpec>();
		foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("animal"))
		{
			if (IsReqDLCPresent(spec) && spec.unlockable != null && spec.unlockable.GetAvailableLevel(model) == rank + 1)
			{
				// Excluded animals are accepted only if listed in includeList. Unlocked ones are
				// accepted only when includeUnlocked is set.
				if (!excludedSpecs.Contains(spec.id) || (includeList != null && includeList.Contains(spec)))
				{
					if (includeUnlocked || !unlockedSpecs.Contains(spec.id))
						if (exceptList == null || !exceptList.Contains(spec))
						{
							if (Criteria == null || Criteria(spec))
							{
								candidates.Add(spec);
							}
						}
				}
			}
		}

		if (candidates.Count == 0)
		{
			return null;
		}
		else
		{
			return candidates[model.RandomRange(0, candidates.Count)];
		}
	}

	internal void SkippedResearch(PointType pointType)
	{
		skippedResearch.Add(pointType);
	}

	internal void ClearSkippedResearch()
	{
		skippedResearch.Clear();
	}

	internal bool IsSkippedResearch(PointType type)
	{
		return skippedResearch.Contains(type);
	}
}
