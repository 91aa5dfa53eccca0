/*
 * Spec-level aquascaping data loaded with an ObjectSpec. Load registers spec getters, creates
 * empty stats if none were given, adds an abyssal restriction to plants when needed, and loads
 * stats with a value built from footprint size, unlock level and decoration bonus. CreateData
 * gives each object an AquascapingData unless it already has one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AquascapingSpec : AbstractObjectSpec
{
	public AnimalStats stats;

	public SerializableVector3 interactionPosition;

	public int interactionAngle;

	public int decorationBonus;

	public string uniqueThoughtCode;

	private ObjectSpec spec;

	public override void Load(ObjectSpec spec)
	{
		this.spec = spec;
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
		spec.RegisterGet(this, EventsSpec.GetAnimalStats, GetAnimalStats);
		spec.RegisterGet(this, EventsSpec.GetAnimalStatsFullyGrown, GetAnimalStats);
		spec.RegisterGet(this, EventsSpec.PrestigeEnjoyChance, PrestigeEnjoyChance);
		spec.RegisterGet(this, EventsSpec.GetThoughtCategory, GetThoughtCategory);
		if (uniqueThoughtCode != null)
		{
			spec.RegisterGet(this, EventsSpec.GetUniqueThoughtCode, GetUniqueThoughtCode);
		}
		if (stats == null)
		{
			stats = new AnimalStats();
		}
		// With abyssal installed, a plant that has neither needsAbyssal nor canGoInAbyssal set
		// gets CannotGoInAbyssal.
		if (ModInfo.IsAbyssalInstalled() && stats.needsAbyssal == null && stats.canGoInAbyssal == null && stats.isPlant != null)
		{
			stats.cannotGoInAbyssal = new AnimalStats.CannotGoInAbyssal();
		}
		int want;
		if (spec.multisize != null)
		{
			// Multi-size specs take the unlock level from the original multi-spec; no unlockable
			// gives 0.
			want = ((spec.multisize.originalMultiSpec.unlockable != null) ? spec.multisize.originalMultiSpec.unlockable.availableLevel : 0);
		}
		else
		{
			want = ((spec.unlockable == null) ? 0 : spec.unlockable.availableLevel);
		}
		// Example: size 10, level 3 and decorationBonus 2 give 10 + 3 + 2*2 = 17.
		stats.Load(spec, GetEquivalentSize() + want + decorationBonus * 2, true);
	}

	public override void UpdateSearchTags(ObjectSpec spec)
	{
		GetAnimalStats().UpdateSearchTags(spec);
	}

	public override void CreateData(ObjectData o)
	{
		if (o.aquascaping == null)
		{
			o.aquascaping = new AquascapingData();
		}
	}

	private List<StickerData> GetStickers(Model m)
	{
		// The null object asks for spec-level stickers, as shown before placement.
		return stats.GetStickers(null, spec);
	}

	private AnimalStats GetAnimalStats()
	{
		return stats;
	}

	public int PrestigeEnjoyChance()
	{
		GetAnimalStats();
		return PrestigeCalculator.GetPrestigeChance(GetEquivalentSize(), 1, false, true);
	}

	public int GetEquivalentSize()
	{
		if (spec.map == null)
		{
			return 0;
		}
		// Each 'x' or '.' cell in the map counts 5: four such cells give 20. No map gives 0.
		return Mathf.RoundToInt((spec.map.Count('x') + spec.map.Count('.')) * 5f);
	}

	private string GetUniqueThoughtCode()
	{
		return uniqueThoughtCode;
	}

	private string GetThoughtCategory()
	{
		if (spec.tank != null)
		{
			return "Tank";
		}
		return "Decoration";
	}
}
