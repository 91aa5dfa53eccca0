/*
 * Holds the settings of a walk-in facility and creates its WalkInsideData. When the spec loads, an
 * attraction without a character gets the default 'c', and a sticker getter is registered that
 * shows a prestige sticker only when prestige is above zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class WalkInsideSpec : AbstractObjectSpec {
	public int insideTime;
	public GuestData.Moodlet fixesMoodlet;
	public Coord walkToCoord;
	public string soundId;
	public int prestige = 0;

	public override void Load(ObjectSpec spec) {
		if (spec.attraction != null) {
			if (spec.attraction.attractionChar == '\0') {
				spec.attraction.attractionChar = 'c';
			}
		}

		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
	}

	public override void CreateData(ObjectData o) {
		// An existing data object, such as one restored from a save, is kept.
		if (o.walkInside == null) {
			o.walkInside = new WalkInsideData();
		}
	}

	public List<StickerData> GetStickers(Model m) {
		List<StickerData> v = new List<StickerData>();

		if (prestige > 0) {
			v.Add(new StickerData("prestige", prestige, SS.Get("generalFacilityPrestigeSticker")));
		}

		return v;
	}
}
