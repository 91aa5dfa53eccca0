/*
 * Holds the chemistry numbers for an equipment type, read from object data, and serves spec-level
 * views of them: stickers, search tags, context icons and a fix-skill tier. PreLoad adds a
 * salinity spec based on skimming or acid. Load then sets the fix-item default, resolves its spec
 * and clamps acid. ChemistryData reads these fields for live values. GetAcid and
 * GetAirConditioning return 0 unless the matching content is installed or present in the given
 * model.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChemistrySpec : AbstractObjectSpec {
	public int mechanical;
	public int skimming;
	public int nitrateReacting;
	public int uvSterilising;
	public int heating;
	public int chilling;
	public int light;
	public int reliability;
	public int difficulty;
	public int airConditioning;
	public int acid;
	public float blockedAccessReducesEfficiency;
	public string fixItem;
	/// <summary>
	/// Not read from data; Load resolves it from fixItem.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public ObjectSpec fixItemSpec;

	private ObjectSpec spec;
	/// <summary>
	/// A null model or scenario setup leaves the comparison false, so breakdowns count as enabled.
	/// </summary>
	public static bool IsEquipmentBreakdownDisabled() {
		return ModelThread.model?.scenarioSetup?.equipmentBreakdowns == -1;
	}

	public override void PreLoad(ObjectSpec spec) {
		// Runs before Load, so any acid zeroed here is already 0 when Load clamps it.
		AddSalinityIfReq(spec);
	}

	public override void Load(ObjectSpec spec) {
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
		spec.RegisterDo<System.Text.StringBuilder>(this, EventsSpec.AddContext, AddContext);
		int requiredSkill = GetSkillNumber();
		if (requiredSkill > 0) {
			// Example: difficulty 70 gives skill 2 and the tag "fixing_skill_2".
			spec.tags.Add("fixing_skill_" + requiredSkill);
		}
		if (fixItem == null) {
			fixItem = "15_toolbox";
		}
		fixItemSpec = Backbone.instance.store.allObjectSpecs[fixItem];
		// Negative acid values are raised to 0.
		acid = Mathf.Max(0, acid);
		this.spec = spec;
	}
	
	public override void UpdateSearchTags(ObjectSpec spec) {
		FilterSearchTag(spec, "basicFiltering", mechanical);
		FilterSearchTag(spec, "skimming", skimming);
		FilterSearchTag(spec, "nitrateReacting", nitrateReacting);
		FilterSearchTag(spec, "uvSterilising", uvSterilising);
		FilterSearchTag(spec, "heating", heating);
		FilterSearchTag(spec, "chilling", chilling);
		FilterSearchTag(spec, "airConditioningSearch", airConditioning);
		FilterSearchTag(spec, "providesLightSearch", light);
		// Positive only for difficulty above 30, the same threshold as skill tier 1.
		FilterSearchTag(spec, "skillRequired", difficulty - 30);
		if (reliability.IsBetween(0, 100)) {
			spec.AddSearchTag(SS.Get("equipment").ToLowerInvariant());
		}
		// A null model makes GetAcid check the installed DLC instead of the current game.
		FilterSearchTag(spec, "searchacid", GetAcid(null));
	}

	public override void CreateData(ObjectData o) {
		if (o.chemistry == null) {
			o.chemistry = new ChemistryData();
		}
	}
	
	private List<StickerData> GetStickers(Model m) {
		List<StickerData> stickers = new List<StickerData>();
		FilterSticker(stickers, "mechanical", mechanical, 7);
		FilterSticker(stickers, "skimming", skimming, 8);
		FilterSticker(stickers, "nitrateReacting", nitrateReacting, 9);
		FilterSticker(stickers, "uvSterilising", uvSterilising, 10);
		// Without a model the raw values are shown; with one, heating and cooling are scaled by
		// the game's multipliers.
		FilterSticker(stickers, "heating", m == null ? heating : Mathf.RoundToInt(heating * m.gameParameters.heatingMultiplier), 11);
		FilterSticker(stickers, "chilling", m == null ? chilling : Mathf.RoundToInt(chilling * m.gameParameters.chillingMultiplier), 12);
		FilterSticker(stickers, "airConditioning", m == null ? GetAirConditioning(m) : Mathf.RoundToInt(GetAirConditioning(m) * m.gameParameters.chillingMultiplier), 13);
		if (light != 0) {
			stickers.Add(new StickerData("light", light, SS.Get("provideLightSticker"), 13f));
		}
		if (!IsEquipmentBreakdownDisabled() && reliability != 0) {
			string daysToBreakdown = SS.Get("justDays", (ChemistryData.AverageTicksToBreakdown(reliability, m) / DateAndTimeData.TicksInDay).ToString("0"), SS.Get("days"));
			int requiredSkill = GetSkillNumber();
			string skillMessage = string.Empty;
			if (requiredSkill != 0) {
				skillMessage = "\n\n" + SS.Get("skill_{0}Sticker".Insert(requiredSkill), SS.Get("fixingSkill"));
			}
			stickers.Add(StickerData.Model(daysToBreakdown, SS.Get("reliabilitySticker", daysToBreakdown, SS.Get(fixItem)) + skillMessage, fixItem, 30f, requiredSkill));
		}
		FilterSticker(stickers, "acid", GetAcid(m), 14);
		if (blockedAccessReducesEfficiency != 0f) {
			stickers.Add(new StickerData("blockedAccessReducesEfficiency", null, SS.Get("blockedAccessReducesEfficiencyIcon"), 15f));
		}
		return stickers;
	}

	public static int GetSkillNumberFromDifficulty(int difficulty) {
		// Strict comparisons: 0..30 gives 0, 31..60 gives 1, 61..90 gives 2 and 91 or more gives
		// 3.
		if (difficulty > 90) {
			return 3;
		}
		if (difficulty > 60) {
			return 2;
		}
		if (difficulty > 30) {
			return 1;
		}
		return 0;
	}

	public static void FilterSticker(List<StickerData> list, string type, int value, int order) {
		if (value != 0) {
			list.Add(new StickerData(type, value, SS.Get(type + "Sticker"), order));
		}
	}

	public static void FilterSearchTag(ObjectSpec spec, string type, int value) {
		// Only positive values add a tag, while stickers and context icons take any nonzero value.
		if (value > 0) {
			spec.AddSearchTag(SS.Get(type));
		}
	}
	
	private void AddContext(System.Text.StringBuilder sb) {
		sb.Append(ContextIcon("mechanical", mechanical));
		sb.Append(ContextIcon("skimming", skimming));
		sb.Append(ContextIcon("biological", nitrateReacting));
		sb.Append(ContextIcon("uvSterilising", uvSterilising));
		sb.Append(ContextIcon("heating", heating));
		sb.Append(ContextIcon("chilling", chilling));
		sb.Append(ContextIcon("light", light));
		sb.Append(ContextIcon("acid", GetAcid(ModelThread.model)));
		sb.Append(ContextIcon("airConditioning", GetAirConditioning(ModelThread.model)));
	}
	

	public static string ContextIcon(string type, int value) {
		if (value != 0) {
			// Example: ("heating", 5) gives "  - <sprite name=\"heating\"> 5".
			return "  - <sprite name=\"" + type + "\"> " + value;
		}
		return string.Empty;
	}

	internal int GetSkillNumber() {
		return GetSkillNumberFromDifficulty(difficulty);
	}

	public int GetAcid(Model m) {
		// With no model, acid depends on the DLC being installed; with a model it also needs the
		// DLC present in that game and pH enabled.
		if (m == null) {
			if (ModInfo.IsDLCInstalled(ModInfo.DLCTagFreshwaterFrenzy)) {
				return acid;
			}
		} else if (m.IsDLCPresent(ModInfo.DLCTagFreshwaterFrenzy) && !m.gameParameters.phDisabled) {
			return acid;
		}
		return 0;
	}

	public int GetAlkaline(Model m) {
		return 0;
	}

	public int GetAirConditioning(Model m) {
		if (m == null) {
			if (ModInfo.IsAirConditioningInstalled()) {
				return airConditioning;
			}
		} else {
			if (m.IsAirConditioningPresent()) {
				return airConditioning;
			}
		}
		return 0;
	}

	internal void AddSalinityIfReq(ObjectSpec spec) {
		// Only when no salinity spec exists: skimming makes the item saltwater-capable and wipes
		// acid, otherwise acid makes it freshwater-capable.
		if (spec.salinity == null) {
			if (skimming != 0) {
				spec.salinity = new SalinitySpec();
				spec.salinity.canGoInSaltwater = true;
				acid = 0;
			} else if (acid != 0) {
				spec.salinity = new SalinitySpec();
				spec.salinity.canGoInFreshwater = true;
			}
		}
	}
}
