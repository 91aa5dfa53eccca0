/*
 * Seat settings: the moodlet reset, seat coordinates, sit time, animation, prestige and reset
 * multiplier. Load defaults the animation to "sit" and a multiplier of zero to 1. It keeps only
 * the seats the map marks 'x' and sets the attraction character to 'c' when unset. A prestige
 * sticker is shown when prestige is positive.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class SeatSpec : AbstractObjectSpec {
	public GuestData.Moodlet moodlet = GuestData.Moodlet.energy;
	public Coord[] seats;
	public int sitTime;
	public string sitAnimation;
	public int prestige;
	public float moodResetMultiplier;

	public SerializableVector3 seatPositionOffset;

	public override void Load(ObjectSpec spec) {
		if (sitAnimation == null)
			sitAnimation = "sit";
		if (moodResetMultiplier == 0)
			moodResetMultiplier = 1f;

		// Seats the map doesn't mark 'x' are dropped here. SeatData sizes all its per-seat arrays
		// from this filtered length.
		this.seats = seats.Where(c => spec.map.IsCoord(c, 'x')).ToArray();

		if (spec.attraction != null && spec.attraction.attractionChar == default(char)) {
			spec.attraction.attractionChar = 'c';
		}
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
	}

	public List<StickerData> GetStickers(Model m) {
		List<StickerData> stickers = new List<StickerData>();

		if (prestige > 0) {
			stickers.Add(new StickerData("prestige", prestige, SS.Get("generalFacilityPrestigeSticker"), 1f));
		}
		return stickers;
	}

	public override void CreateData(ObjectData o) { if(o.seat == null) o.seat = new SeatData(); }
}
