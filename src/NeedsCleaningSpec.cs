/*
 * Holds how many uses an object takes before it needs cleaning and how hard cleaning is, creates
 * the per-object NeedsCleaningData, and turns the difficulty into a skill level used for tags,
 * search tags and the info sticker.
 */
using System.Collections.Generic;
using UnityEngine;

public class NeedsCleaningSpec : AbstractObjectSpec
{
	public int cleaningDifficulty = 20;
	public int usesBeforeDirty;

	public override void Load(ObjectSpec spec)
	{
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
		int skill = ChemistrySpec.GetSkillNumberFromDifficulty(cleaningDifficulty);
		if (skill > 0)
		{
			spec.tags.Add("cleaning_skill_" + skill);
		}
	}

	public override void CreateData(ObjectData o)
	{
		// Existing data is kept, so calling this again does not reset the view count.
		if (o.needsCleaning == null)
		{
			o.needsCleaning = new NeedsCleaningData();
		}
	}

	public override void UpdateSearchTags (ObjectSpec spec)
	{
		spec.AddSearchTag(SS.Get("needsCleaningSearch"));
		if (ChemistrySpec.GetSkillNumberFromDifficulty(cleaningDifficulty) > 0)
		{
			spec.AddSearchTag(SS.Get("skillRequired"));
		}
	}

	public List<StickerData> GetStickers(Model m)
	{
		string cleanItemName = "27_sponge";
		List<StickerData> stickers = new List<StickerData>();
		int skill = ChemistrySpec.GetSkillNumberFromDifficulty(cleaningDifficulty);
		string skillText = string.Empty;
		// A skill of 0 adds no skill line, matching the skill checks in Load and UpdateSearchTags.
		if (skill != 0)
		{
			skillText = "\n\n" + SS.Get("skill_{0}Sticker".Insert(skill), SS.Get("cleaningSkill"));
		}
		stickers.Add(StickerData.Model(usesBeforeDirty.ToString(), SS.Get("needsCleaningSticker", usesBeforeDirty, SS.Get(cleanItemName)) + skillText
			, cleanItemName, 1, skill));
		return stickers;
	}
}
