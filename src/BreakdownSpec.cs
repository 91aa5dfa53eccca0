/*
 * Breakdown settings: reliability, repair difficulty and the fix item. Load tags the spec with its
 * fixing skill, defaults the fix item to "15_toolbox", and resolves that item's spec.
 * BreakdownData uses the resolved spec to decide whether a repair uses up the item. The stickers
 * match BreakdownData's, but they take the model as an argument.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class BreakdownSpec : AbstractObjectSpec {
	public int reliability; //-1 = never
	public int difficulty = 0;
	public string fixItem = null;
	
	[JsonIgnore]
	public ObjectSpec fixItemSpec;

	public override void Load(ObjectSpec spec) {
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
		int skillNumber = GetSkillNumber();
		if (skillNumber > 0) {
			// For example, a difficulty that maps to skill 2 adds the tag "fixing_skill_2". Skill
			// 0 adds no tag.
			spec.tags.Add("fixing_skill_" + skillNumber);
		}
		if(fixItem == null) {
			fixItem = "15_toolbox";
		}
		// Runs after the default is applied, so the lookup key is never null.
		fixItemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[fixItem];
	}

	public override void CreateData(ObjectData o) {
		if(o.breakdown == null) o.breakdown = new BreakdownData();
	}

	public override void UpdateSearchTags (ObjectSpec spec) {
		spec.AddSearchTag(SS.Get("equipment").ToLowerInvariant());
		if (spec.breakdown.GetSkillNumber() > 0) {
			spec.AddSearchTag(SS.Get("skillRequired"));
		}
	}

	private List<StickerData> GetStickers(Model m) {
		List<StickerData> stickers = new List<StickerData>();
		if (!ChemistrySpec.IsEquipmentBreakdownDisabled()) {
			int skill = GetSkillNumber();
			string skillString = string.Empty;
			if (skill != 0) {
				skillString = "\n\n" + SS.Get("skill_{0}Sticker".Insert(skill), SS.Get("fixingSkill"));
			}
			if (reliability != 0) {
				var justDays = SS.Get("justDays", (ChemistryData.AverageTicksToBreakdown(reliability, m) / DateAndTimeData.TicksInDay).ToString("0"), SS.Get("days"));
				stickers.Add(StickerData.Model(justDays, SS.Get("reliabilitySticker", justDays, SS.Get(fixItem)) + skillString, fixItem, 30, skill));
			}
		}
		return stickers;
	}

    internal int GetSkillNumber() { 
        // The skill number comes only from difficulty, through ChemistrySpec.
        return ChemistrySpec.GetSkillNumberFromDifficulty(this.difficulty);
	}
}
