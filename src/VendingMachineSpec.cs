/*
 * Configures a vending machine from its item box. Load takes the box's first item as the sold
 * item, copies that item's boost moodlet, defaults the attraction char to 'c' and clamps the
 * access height. It also registers a sticker showing the shelf price, the item cost and the margin
 * between them.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

/**
 * The vendingMachine spec
 */
public class VendingMachineSpec : AbstractObjectSpec 
{
	public ResourceData.MoneyType moneyType = ResourceData.MoneyType.FoodAndDrinkSales;

	// Serialised fields
	public int buyTime;
	public int foodValue;
	public int capacity;
	public int accessHeight;

	[JsonIgnore]
	public ObjectSpec itemSpec;
	[JsonIgnore]
	public GuestData.Moodlet fixesMoodlet = GuestData.Moodlet.None;

	public override void Load(ObjectSpec spec) {
		if(!spec.HasSpec("itemBox")) {
			Debug.LogWarning("Warning: Vending machine has no itemBox spec");
		}
		// Only the first item is sold; any others are reported and ignored.
		if(spec.itemBox.items.Count > 1) {
			Debug.LogWarning("Warning: Vending machine should not have more than 1 item in. Ignoring all but first.");
		}
		itemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[spec.itemBox.items[0]];
		fixesMoodlet = itemSpec.item.boostMoodlet;
		if(spec.attraction != null && spec.attraction.attractionChar == '\0') {
			spec.attraction.attractionChar = 'c';
		}
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
		// Same half-scale clamp as the tank access height.
		accessHeight = SectorMap.ClampHeight(accessHeight*2)/2;
	}

	/**
	 * Create the data needed by this spec
	 */
	public override void CreateData(ObjectData o) {
		if (o.vendingMachine == null) {
			o.vendingMachine = new VendingMachineData();
		}
	}

	/**
	 * Called when stickers are requested
	 */
	private List<StickerData> GetStickers(Model m) {
		int itemCost = m.costData.GetCost(itemSpec, default(ObjectData));
		// E.g. an item cost of 10 with a margin parameter of 0.5 gives a shelf price of 15 and a
		// margin of 5. This matches the price seeded in VendingMachineData.Create, not a price the
		// player has since set.
		int shelfCost = Mathf.FloorToInt((1+Parameters.values.giftShopRRPMargin) * itemCost);
		int margin = shelfCost - itemCost;
		var list = new List<StickerData>();
		// Items with a consumptionTime of 0 also get the sale-limit text.
		list.Add(new StickerData("money", margin, SS.Get("vendingMachineSticker", SS.Get("money", shelfCost), SS.Get("money", itemCost), SS.Get("money", margin))  + (itemSpec.item.consumptionTime == 0 ? SS.Get("giftShopSaleLimit") : string.Empty), 15));
		return list;
	}
}
