/*
 * Holds autofeeder settings: a capacity multiplier, optional exclude and include-only item sets,
 * and the highest animal skill number it serves. It creates AutofeederData, which calls
 * CanHaveItem and builds matching stickers for each object.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class AutofeederSpec : AbstractObjectSpec {
	public float capacityMultiplier;

	public HashSet<string> excludeItems;
	public HashSet<string> includeOnlyItems;

	public int maxSkillNumber;

	public override void Load (ObjectSpec spec) {
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
	}

	public override void CreateData (ObjectData o) {
		if(o.autofeeder == null) o.autofeeder = new AutofeederData();
	}

	/// <summary>
	/// Exclusion is checked first, then the include-only set. A null set places no limit, so with
	/// both null every item is allowed.
	/// </summary>
	internal bool CanHaveItem(string item) {
		if (excludeItems != null && excludeItems.Contains(item))
			return false;
		if (includeOnlyItems != null && !includeOnlyItems.Contains(item))
			return false;
		return true;
	}
	
	private List<StickerData> GetStickers (Model m) {
		List<StickerData> stickers = new List<StickerData>();
		// Same skill and supplement stickers as AutofeederData shows per object, built without any
		// object state.
		if (maxSkillNumber < 3) {
			stickers.Add(new StickerData("no_skilled_fish", null, SS.Get("noSkilledFeedingSticker"), 20, maxSkillNumber + 1));
		}
		if (!CanHaveItem("supplement")) {
			stickers.Add(new StickerData("no_supplement", null, SS.Get("noSupplementFeedingSticker"), 21));
		}

		return stickers;
	}
}
