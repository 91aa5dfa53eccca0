/*
 * Serves a compressor's range and tank limit at spec level, for stickers, range and connect
 * queries made without a placed object, and attaches a CompressorData to objects that lack one.
 */
using System.Collections.Generic;

public class CompressorSpec : AbstractObjectSpec {
	public int range;
	public int tankLimit;

	public override void Load(ObjectSpec spec) {
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
		spec.RegisterGet<int>(this, EventsSpec.GetPumpRange, GetCompressorRange);
		spec.RegisterGet<ObjectData, bool>(this, EventsSpec.CanConnectTo, CanConnectTo);
	}
	
	public override void CreateData(ObjectData o) {
		if (o.compressor == null) {
			o.compressor = new CompressorData();
		}
	}

	private List<StickerData> GetStickers(Model m) {
		List<StickerData> stickers = new List<StickerData>();
		stickers.Add(new StickerData("range", range, SS.Get("rangeSticker", range), 10));
		stickers.Add(new StickerData("tankLimit", tankLimit, SS.Get("tankLimitSticker", tankLimit), 11));
		return stickers;
	}

	private int GetCompressorRange() {
		return range;
	}

	private bool CanConnectTo(ObjectData o) {
		// Unlike the placed compressor's check, ignores the tank limit and existing links, since a
		// spec has no connection list.
		return o.tank != null && o.tank.GetAirVolume() > 0;
	}
}
