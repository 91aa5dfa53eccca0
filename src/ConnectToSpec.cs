/*
 * Holds per-type connector settings: target tag, link limit, range, label, and sticker icon and
 * tooltip key. CreateData attaches a ConnectToData to an object that has none, and Load registers
 * the sticker getter.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[RequiredByChild(typeof(ConnectToData))]
public class ConnectToSpec : AbstractObjectSpec
{
	public string connectToTag;
	public string connectToTooltip;
	public string connectLabel;
	public string icon;
	public int range;
	public int limit;
	
	public override void Load(ObjectSpec spec)
	{
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
	}
	
	public override void CreateData(ObjectData o)
	{
		if (o.connectTo == null) { o.connectTo = new ConnectToData(); }
	}

	public List<StickerData> GetStickers(Model arg1)
	{
		List<StickerData> stickers = new List<StickerData>();
		// Builds two stickers: range under a fixed key, and the link limit under the spec's icon.
		// Each passes its value into the localized text.
		stickers.Add(new StickerData("range", range, SS.Get("rangeSticker", range), 10f));
		stickers.Add(new StickerData(icon, limit, SS.Get(connectToTooltip, limit), 11f));
        return stickers;
	}
}
