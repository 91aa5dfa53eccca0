/*
 * Bin settings: the viewing time and a bin sticker. Load also gives the object's attraction part
 * the character 'c' when its attraction character is unset.
 */
using System.Collections.Generic;

public class BinSpec : AbstractObjectSpec {
	public int binTime;

	public override void Load(ObjectSpec spec) {
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);

		// Only the default char is replaced, so a configured character is kept.
		if (spec.attraction != null && spec.attraction.attractionChar == default(char)) {
			spec.attraction.attractionChar = 'c';
		}
	}
	public override void CreateData(ObjectData o) { if(o.bin == null) o.bin = new BinData(); }

	private List<StickerData> GetStickers(Model m) {
        List<StickerData> stickers = new List<StickerData>();
        stickers.Add(new StickerData("binIcon", null, SS.Get("binSticker")));
        return stickers;
    }
}
