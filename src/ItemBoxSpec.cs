using UnityEngine;
using System.Collections; using System.Collections.Generic;
using Newtonsoft.Json;
using System;

/// <summary>
/// Spec for an object that holds items. Each entry in items is an object spec id; PostLoad drops
/// any entry whose spec has no item part.
/// </summary>
public class ItemBoxSpec : AbstractObjectSpec {

	public List<string> items;
	public int capacity = 1;
	public bool showItem = false;
	public string refillItem = null; // If this is set then the itembox can't be restocked straightaway - you must manually refill it yourself (e.g. Mouse Box)
    public bool unlimited = false; // if this is set then the item box is unlimited purchase (e.g. gift shop)
	public float[][] itemPositions = null; // if this is set then the item positions are fixed into the specified positions
	public bool dontRefill = false; // won't show as needing refilling in search
	public bool hideStickers = false; // Used for items that should have a sticker, but we don't want to show it in this particular case
	public bool arrivesEmpty = false; 

	public int accessHeight = 0;
    public int refillDifficulty = 20;

    public override void Load(ObjectSpec spec)
    {
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
		// A set refillItem always forces dontRefill on, so data cannot turn manual-refill boxes
		// back into restockable ones.
		if (!dontRefill && refillItem != null) { // For now we assume if you've set a refillItem you really  haven't set up the box
			dontRefill = true; // By default people can't come and just refill these which is kind of the point of them!
		}
		// The skill tag is added only when the skill number is above 0; a skill number of 2 gives
		// the tag "giftShop_skill_2".
		if (refillDifficulty != 0) {
			int search = ChemistrySpec.GetSkillNumberFromDifficulty (refillDifficulty);
			if (search > 0) {
				spec.tags.Add ("giftShop_skill_" + search);
			}
		}
    }

    public override void CreateData(ObjectData o)
    {
        if (o.itemBox == null) {
            o.itemBox = new ItemBoxData();
        }
    }
    public override void PostLoad(ObjectSpec spec)
    {
		// Stepping i back after RemoveAt rechecks the entry that shifted into the removed slot, so
		// two bad entries in a row are both dropped.
		for (int i = 0; i < items.Count; i++) {
			if (Backbone.instance.store.allObjectSpecs[items[i]].item == null) {
				Debug.LogError("Error: item box " + spec.id + " contains an object that has no item spec.");
				items.RemoveAt (i);
				i--;
			}
		}
    }

    /// <summary>
    /// Sums each listed item's value once, not scaled by capacity. An empty list gives 0.
    /// </summary>
    internal float GetItemValue()
    {
        float result = 0.0f;
        foreach (ItemSpec i in items.ConvertAll(x => Backbone.instance.store.allObjectSpecs[x].item)) {
            result += i.itemValue;
        }
        return result;
    }
    public bool ContainsItem(string item) {
        return items.Contains(item);
    }

    /// <summary>
    /// Returns null rather than an empty list when stickers are hidden. Box items are numbered 1,
    /// 2, ... in list order; stickers from an item itself follow its own and take no order number.
    /// </summary>
    private List<StickerData> GetStickers(Model m) {
        if (hideStickers) {
            return null;
        }

        List<StickerData> stickers = new List<StickerData>();
        int order = 1;
        foreach (string s in items) {
            ObjectSpec item = Backbone.instance.store.allObjectSpecs[s];
            stickers.Add(GetSticker(item, order));
            order++;
			List<StickerData> others = item.Get<Model, List<StickerData>>(EventsSpec.GetStickers, m);
			if (others != null) {
				stickers.AddRange(others);
			}
        }
		if (arrivesEmpty) {
			stickers.Add(new StickerData("empty", null, SS.Get("arrivesEmptySticker"), 20f, 0));
		}

        return stickers;
    }

    private StickerData GetSticker(ObjectSpec itemSpec, int order) {
        // An unlimited box shows the price of one item. A consumable box shows capacity times
        // cost, rounded after multiplying: capacity 3 at cost 2.4 shows 7.
        if (unlimited) {
			return new StickerData(capacity, SS.Get("itemBoxUnlimitedSticker", SS.Get(itemSpec.id), Utility.GetMoneyString(Mathf.RoundToInt(ModelThread.model.costData.GetFractionalCost(itemSpec)), 1.0f)), itemSpec.id, order, 0);
        } else {
            if (refillItem != null) {
                // This is a special one, herb box, mouse box etc. with a seperate refill item as well as the items.
				int refillSkillNumber = ChemistrySpec.GetSkillNumberFromDifficulty(refillDifficulty);
				// The skill line is appended only when a skill is actually needed.
				string skillNeedString = string.Empty;
				if (refillSkillNumber != 0) {
					skillNeedString = "\n\n" + SS.Get("skill_" + refillSkillNumber + "Sticker", SS.Get("giftShopSkill"));
				}
				return new StickerData(capacity, SS.Get("itemBoxManualRefillSticker", capacity, SS.Get(itemSpec.id), SS.Get(refillItem)) + skillNeedString, itemSpec.id, order, refillSkillNumber);
            }
            return new StickerData(capacity, SS.Get(itemSpec.item.nonConsumable ? "itemBoxNonConsumableSticker" : "itemBoxConsumableSticker", capacity, SS.Get(itemSpec.id), Utility.GetMoneyString(Mathf.RoundToInt(capacity * ModelThread.model.costData.GetFractionalCost(itemSpec)), 1.0f)), itemSpec.id, order, 0);
        }
    }

    /// <summary>
    /// True for an empty items list.
    /// </summary>
    internal bool IsNonConsumable()
    {
        foreach (string item in items)
        {
            if (!Backbone.instance.store.allObjectSpecs[item].item.nonConsumable) {
                return false;
            }
        }
        return true;
    }

	public override void UpdateSearchTags (ObjectSpec spec) {
		// Same threshold as the skill tag in Load, so the tag and the search text stay in step.
		if (ChemistrySpec.GetSkillNumberFromDifficulty(refillDifficulty) > 0) {
			spec.AddSearchTag(SS.Get("skillRequired"));
		}
	}
}
