/*
 * Describes when and for how much an object unlocks. The unlock level is availableLevel adjusted
 * by each present DLC, and the cost comes from game parameters at that level, scaled by
 * unlockCostMultiplier.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class UnlockableSpec : AbstractObjectSpec
{
	public class AdjustLevelWithDLC {
		public string dlc;
		public int adjustLevel;
	}

	public PointType type;
	public string unlockedBy;
	public HashSet<string> unlockedByMany;
	public HashSet<string> unlockTags;
	public int availableLevel;
	public HashSet<AdjustLevelWithDLC> adjustLevelWithDLC;
	public bool autoUnlock;
	public bool autoExclude;
	public string sandboxObjectiveTag;
	public int unlockCostMultiplier;

	public override void CreateData (ObjectData o)
	{
		if (o.unlockable == null) {
			o.unlockable = new UnlockableData ();
		}
	}

	internal int GetCost(Model m) {
		// A multiplier of 0 counts as 1; e.g. a base cost of 500 with multiplier 3 gives 1500.
		return m.gameParameters.GetUnlockCost(GetAvailableLevel(m), type) * (unlockCostMultiplier == 0 ? 1 : unlockCostMultiplier);
	}

	internal void AddUnlockTag(string v) {
		if(unlockTags == null) {
			unlockTags = new HashSet<string>();
		}
		unlockTags.Add(v);
	}

	public int GetAvailableLevel(Model m) {
		// Without a model the DLC adjustments are skipped and the raw level is returned.
		if(m == null) {
			return availableLevel;
		}
		int level = availableLevel;
		// Adjustments add up, e.g. level 5 with present DLCs adjusting by -1 and +3 gives 7.
		if(adjustLevelWithDLC != null) {
			foreach (var element in adjustLevelWithDLC) {
				if(m.IsDLCPresent(element.dlc)) {
					level += element.adjustLevel;
				}
			}
		}
		return level;
	}

	public override void UpdateSearchTags(ObjectSpec spec) {
		spec.AddSearchTag(SS.Get("rank", GetAvailableLevel(ModelThread.model)));
	}
}
