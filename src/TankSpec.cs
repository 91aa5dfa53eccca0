/*
 * Describes a tank's static properties, read from serialized fields, and serves them to the rest
 * of the game through handlers registered on the ObjectSpec in Load. Load also fills in defaults
 * for depth, render layers and access height, and adds a host tag. AfterAllLoad later derives
 * volume and air volume from the tile map. For multisize specs it also copies the largest size's
 * figures, so that stickers can show a range. The capacity getters return zero unless the matching
 * content is present in the model.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

/**
 * Tank spec
 */
public class TankSpec : AbstractObjectSpec 
{
	/// <summary>
	/// Multiplied by the count of 'w' map tiles in AfterAllLoad; also used to pick a default depth
	/// when depth is 0.
	/// </summary>
	public float volumePerTile; // Volume of a tile in [dm^3]
	/// <summary>
	/// Multiplied by the count of 'a' map tiles, and only when the air volume content is installed.
	/// </summary>
	public float airVolumePerTile;
	public bool sunken;
	/// <summary>
	/// Serialized in units of two heights: Load clamps it on the doubled scale, and GetAccessHeight
	/// doubles it again.
	/// </summary>
	public int accessHeight;
	public bool isKreisel; //	Does the tank require a kreisel?
	public bool isRounded;
	public bool isAbyssal;
	public int subtractVolumeXM; // When multisizing we sometimes want to make the tank smaller
	public int subtractVolumeXN;
	public bool isNoSceneryOK; // Set to true if the tank should pretend it's ok even if there's scenery in them. Should only be done on tanks whose scenery has been replaced by actual tank parts (i.e pride flag tanks)
	public int landCapacity;
	public int perchCapacity;
	/// <summary>
	/// A value of 0 means Load derives the depth from volumePerTile.
	/// </summary>
	public int depth;
	public int waterHeightAdjustment;
	public int bonusPrestigeWhileFeeding = 0;
	public bool fixedSubstrate;
	public int iceFloeLand; // A bonus amount of land space available if the air conditioner is in double ac state. Will always compliment the landCapacity if specified

	[JsonIgnore]
	public int volume;
	/// <summary>
	/// Volume of the largest multisize variant; it stays 0 for single-size tanks, which GetStickers
	/// reads as no range.
	/// </summary>
	int maxVolume;
	[JsonIgnore]
	public int airVolume;
	int maxAirVolume;

	// Keep a reference to the spec
	private ObjectSpec spec;

	/**
	 * Load this spec
	 */
	public override void Load(ObjectSpec spec) {
		// AfterAllLoad runs later and reads the spec stored just below, so it depends on Load
		// having run first.
		spec.RegisterDo (this, EventsSpec.AfterAllLoad, AfterAllLoad);
		spec.RegisterGet<Model, List<StickerData>> (this, EventsSpec.GetStickers, GetStickers);
		spec.RegisterGet<int>(this, EventsSpec.GetAccessHeight, GetAccessHeight);
		spec.RegisterDo<StringBuilder>(this, EventsSpec.AddContext, AddContext);
		spec.RegisterGet<int>(this, EventsSpec.GetVolume, GetVolume);
		spec.RegisterGet<int>(this, EventsSpec.GetMaxVolume, GetMaxVolume);

		this.spec = spec;

		// Takes the depth of the first volume threshold that is at least volumePerTile; e.g. with
		// thresholds 100 and 200 and volumePerTile 150, the second entry's depth is used. If no
		// threshold fits, depth stays 0.
		if(depth == 0) {
			for (int i = 0; i < Parameters.values.tankDepthList.Length; ++i) {
				if(volumePerTile <= Parameters.values.tankVolumeList[i]) {
					depth = Parameters.values.tankDepthList[i];
					break;					
				}
			}			
		}

		// Fills layers only when none are set. Reachable tanks get 0 and 1, plus -1 for tile
		// hiders; low tile hiders get 0 and -1. This check uses the raw accessHeight, because
		// clamping happens after it.
		if(spec.immobile != null && spec.immobile.layers == null) {
			if(accessHeight >= 2 || spec.map != null && spec.map.GetMaxWalkHeight() >= 2) {
				spec.immobile.layers = new List<int>() {0, 1};
				if(spec.immobile.IsTileHider()) {
					spec.immobile.layers.Add(-1);
				}
			} else if(spec.immobile.IsTileHider()) {
				spec.immobile.layers = new List<int>() {0, -1};
			}
		}

		// Clamps on the doubled scale and halves the result with integer division, so an odd
		// clamped value rounds down.
		accessHeight = SectorMap.ClampHeight(accessHeight*2)/2;

		// Only tanks without a fixed substrate advertise the supportsCustomSubstrate host tag.
		if(!fixedSubstrate) {
			spec.hosting.hostTags.Add("supportsCustomSubstrate");
		}
	}

	private int GetVolume() {
		return this.volume;	
	}

	private int GetMaxVolume() {
		return this.maxVolume;	
	}

	/// <summary>
	/// The kreisel and rounded tags depend only on the flags; every other tag also needs its
	/// content installed.
	/// </summary>
	public override void UpdateSearchTags(ObjectSpec spec) {
		if(isKreisel) {
			spec.AddSearchTag(SS.Get("kreiselTank"));
		}
		if(isRounded) {
			spec.AddSearchTag(SS.Get("roundedTank"));
		}
		if(ModInfo.IsLandDLCInstalled()) {
			if(landCapacity > 0 || iceFloeLand > 0) {
				spec.AddSearchTag(SS.Get("searchLand"));
			}
		}
		if(ModInfo.IsPerchDLCInstalled() && perchCapacity > 0) {
			spec.AddSearchTag(SS.Get("searchPerch"));
		}
		if(ModInfo.IsAbyssalInstalled() && isAbyssal) {
			spec.AddSearchTag(SS.Get("abyssalSearch"));
		}
		if(ModInfo.IsAirVolumeInstalled() && airVolumePerTile > 0) {
			spec.AddSearchTag(SS.Get("airVolumeSearch"));
		}
	}

	public void AfterAllLoad() {
		// Calculate the volume
		this.volume = Mathf.CeilToInt(spec.map.Count('w') * volumePerTile) - subtractVolumeXM * MultisizeSpec.GetMFromId(spec.id) - subtractVolumeXN * MultisizeSpec.GetNFromId(spec.id);
		// Otherwise airVolume stays 0, which hides the air sticker and the air part of AddContext.
		if(ModInfo.IsAirVolumeInstalled()) {
			this.airVolume = Mathf.CeilToInt(spec.map.Count('a') * airVolumePerTile);
		}

		// For single-size specs, maxVolume and maxAirVolume stay 0.
		if(spec.multisize != null) {
			ObjectSpec maxSpec = spec.multisize.GetMaxSpec();
			maxVolume = maxSpec.tank.volume;
			maxAirVolume = maxSpec.tank.airVolume;
			// Only the original multisize spec with air volume gets the airVolumeTag unlock tag;
			// the set is created on first use.
			if(spec == spec.multisize.originalMultiSpec && airVolume > 0) {
				if(spec.unlockable.unlockTags == null) {
					spec.unlockable.unlockTags = new HashSet<string>();
				}
				spec.unlockable.unlockTags.Add("airVolumeTag");
			}
		}
	}

	/**
	 * Create the data needed by this spec
	 */
	public override void CreateData(ObjectData o) {
		if (o.tank == null) {
			o.tank = new TankData();
		}
	}

	/**
	 * Called when stickers are requested
	 */
	private List<StickerData> GetStickers(Model m) {
		var list = new List<StickerData>();

		// Always add volume sticker
		if(maxVolume != 0 && maxVolume != volume) {
			list.Add(new StickerData("volume", this.volume + "-" + maxVolume, SS.Get("volumeSticker"), 10));
		} else {
			list.Add(new StickerData("volume", this.volume, SS.Get("volumeSticker"), 10));
		}
		
		// Only add others when required
		if(!AnimalStats.IsCareRequirementsDisabled()) {
			if (m.IsAirVolumePresent() && this.airVolume > 0) {
				if(maxAirVolume != 0 && maxAirVolume != airVolume) {
					list.Add(new StickerData("airVolume", this.airVolume + "-" + maxAirVolume, SS.Get("airVolumeSticker"), 10));
				} else {
					list.Add(new StickerData("airVolume", this.airVolume, SS.Get("airVolumeSticker"), 10));
				}
			}			
			list.Add(new StickerData("midwater", depth, SS.Get("deepTankSticker", depth), 12));
			if (isKreisel) {
				list.Add(new StickerData("needsKreisel", null, SS.Get("kreiselTankSticker"), 13));
			}
			if (isRounded) {
				list.Add(new StickerData("needsRounded", null, SS.Get("roundedTankSticker"), 14));
			}
			if(bonusPrestigeWhileFeeding != 0) {
				list.Add(new StickerData("prestige", bonusPrestigeWhileFeeding, SS.Get("bonusPrestigeWhileFeedingSticker"), 15));
			}
		}
		
		// No tank object is passed here, so the double AC check gets null.
		int lC = GetLandCapacity(m, null);
		if(lC > 0 || iceFloeLand > 0) {
			list.Add(new StickerData("land", iceFloeLand > 0 ? "{0}-{1}".Insert(lC, lC + iceFloeLand) : lC.ToString(), SS.Get("landCapacitySticker") + (iceFloeLand > 0 ? SS.Get("iceLandStickerAddOn", iceFloeLand) : string.Empty), 11));
		}
		
		int pC = GetPerchCapacity(m);
		if(pC > 0) {
			list.Add(new StickerData("perch", pC, SS.Get("perchCapacitySticker"), 11.5f));
		}
		if(m.IsAbyssalPresent() && isAbyssal) {
			list.Add(new StickerData("abyssal", null, SS.Get("abyssalSticker"), 14));
		}

		return list;
	}

	/**
	 * Called when the access height is queried
	 */
	public int GetAccessHeight() {
		// Converts the stored half-scale value back to map heights, e.g. a stored 3 gives 6.
		return this.accessHeight * 2;
	}

	private void AddContext(StringBuilder sb) {
		// Air volume is shown next to water volume only when it was computed as nonzero.
		if(this.airVolume != 0) {
			sb.Append("  - <sprite name=\"volume\"> {0} <sprite name=\"airVolume\"> {1}".Insert(volume, airVolume));
		} else {
			sb.Append("  - <sprite name=\"volume\"> " + volume);
		}
	}

	public int GetLandCapacity(Model m, ObjectData tankObject) {
		if(m.IsLandPresent()) {
			int lC = this.landCapacity;
			// Ice floe land is added only when the tank object is in double AC state.
			if(iceFloeLand != 0 && SystemManagerAir.IsDoubleAC(tankObject)) {
				lC += iceFloeLand;
			}
			return lC;
		}
		return 0;
	}

	public int GetPerchCapacity(Model m) {
		if(m.IsPerchPresent()) {
			return this.perchCapacity;
		}
		return 0;
	}
}
