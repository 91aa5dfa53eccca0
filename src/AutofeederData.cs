/*
 * Keeps an autofeeder's chosen food type and its stock, feeds the animals hosted on the same host
 * object from that stock, and charges money whenever the stock is topped up. TryFeed runs when the
 * host changes, after a repair and on each new day, and Refill runs after home time. SetFoodType
 * clears the object's tasks. The first food choice after creation refills and feeds at once, while
 * later changes empty the stock until the next refill. Stickers and the sell factor are read from
 * the same state.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class AutofeederData : ObjectDataChild {
	/// <summary>
	/// Create sets this to true and the first SetFoodType clears it. While it is true, that call
	/// refills at once and GetSellFactor returns 1.
	/// </summary>
	public bool nextRefillInstant;

	public string foodType;
	/// <summary>
	/// Units of food left. Refill raises it to capacity, TryFeed lowers it, and a later food change
	/// sets it to zero.
	/// </summary>
	public int contents;
	
	AutofeederSpec spec;

	public override void RegisterCallbacks () {
		o.RegisterDo(this, Events.Create, Create);
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo(this, Events.HostUpdated, HostUpdated);
		o.RegisterDo(this, Events.JustFixed, JustFixed);
		o.RegisterGet(this, Events.GetStickers, GetStickers);

		o.RegisterDo(this, Events.PostHomeTime, PostHomeTime);
		o.RegisterDo(this, Events.NewDay, NewDay);

		o.RegisterGet(this, Events.GetSellFactor, GetSellFactor);
		o.RegisterGet(this, Events.GetBubbleAddHeight, GetBubbleAddHeight);
		o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);

		spec = o.GetSpec().autofeeder;
	}

	private void Create() {
		this.nextRefillInstant = true;
	}

	private void HostUpdated() {
		TryFeed();
	}

	private void JustFixed() {
		TryFeed();
	}

	private void PostLoad() {
		// Drops a saved food type that the spec no longer allows, such as one now in excludeItems.
		if (!CanHaveItem(foodType)) foodType = null;
	}

	private void PostHomeTime() {
		Refill();
	}

	private void NewDay() {
		TryFeed();
	}

    // Note: don't cache animal list, as ANIMAL_DRAW_X stacking hosting order will be messed up when animals move around causing flickering.
    private void TryFeed() {
		if (AnimalStats.IsCareRequirementsDisabled())
			return;
		// Feeding needs a food chosen, some stock, a host object, and the feeder not broken down.
		if (foodType != null && contents != 0 && o.hosting.hostObject != null && !o.Get<bool>(Events.IsBrokenDown)) {
			int fedCount = 0;
			List<ObjectData> scavengers = new List<ObjectData>();
			// Stays true only if no due animal was skipped for skill or left short. Only then is
			// the host's food task marked complete.
			bool consumed = true;
			foreach (ObjectData animal in o.hosting.hostObject.hosting.GetObjectsHostedOnMe()) {
				if (animal.animal != null) {
					// In supplement mode, each animal that requires a supplement and is due
					// (daysUntilNextSupplement at or below zero) takes one unit.
					if (foodType == "supplement") {
						if (animal.animal.RequiresSupplement() && animal.animal.daysUntilNextSupplement <= 0) {
							// Animals whose skill number is above the spec's maxSkillNumber are
							// not fed here, and the task stays open.
							if (animal.animal.GetSkillNumber() > spec.maxSkillNumber) {
								consumed = false;
							} else {
								if (contents < 1) {
									contents = 0;
									consumed = false;
									break;
								} else {
									animal.animal.SetFedSupplement();
									contents--;
								}
							}
						}
					} else if (!animal.animal.fed) {
						// Unfed scavengers are not fed from the stock here. They are collected and
						// handled after the loop.
						if (animal.Get<AnimalStats>(Events.GetAnimalStats).scavenger != null) {
							scavengers.Add(animal);
						} else if (animal.animal.GetFoodType() == foodType) {
							if (animal.animal.GetSkillNumber() > spec.maxSkillNumber) {
								consumed = false;
							} else {
								int foodToConsume = animal.animal.GetFoodAmount();
								// A short stock gives a partial meal and stops the pass. For
								// example, with contents 3 and a need of 5, the animal gets
								// SetFed(3), contents becomes 0, and the loop ends.
								if (contents < foodToConsume) {
									animal.animal.SetFed(contents);
									contents = 0;
									consumed = false;
									break;
								} else {
									animal.animal.SetFed(foodToConsume);
									animal.Do(Events.FeedAtLocation);
									contents -= foodToConsume;
									fedCount++;
								}
							}
						}
					}
				}
			}
			// Scavengers get a full ration without using stock, but only if at least one animal
			// was fully fed in this pass.
			if (fedCount > 0) {
				foreach (ObjectData s in scavengers) {
					s.animal.SetFed(s.animal.GetFoodAmount());
				}
			}
			if (consumed) {
				o.model.tasking.MarkTaskComplete(o.hosting.hostObject, AnimalData.GetFoodTask(foodType));
			}
		}
	}

	private List<StickerData> GetStickers() {
		List<StickerData> stickers = new List<StickerData>();
		if (foodType != null) {
			ObjectSpec itemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[foodType];
			stickers.Add(GetSticker(itemSpec));
		}
		// Shown when the feeder can't serve every skill level. The value passed is one above the
		// highest skill it serves.
		if (spec.maxSkillNumber < 3) {
			stickers.Add(new StickerData("no_skilled_fish", null, SS.Get("noSkilledFeedingSticker"), 20, spec.maxSkillNumber + 1));
		}
		if (!CanHaveItem("supplement")) {
			stickers.Add(new StickerData("no_supplement", null, SS.Get("noSupplementFeedingSticker"), 21));
		}
		return stickers;
	}

	private StickerData GetSticker(ObjectSpec itemSpec) {
		int capacity = GetCapacity(itemSpec);
		bool broken = o.Get<bool>(Events.IsBrokenDown);
		
		// Reads as "contents/capacity", for example "4/10", and is coloured with the negative
		// colour when broken down.
		string text = broken ? (contents + "/" + capacity).ColoriseText(AnimalStats.negColor) : contents + "/" + capacity;
		
		return StickerData.Model(text, 
			SS.Get("itemBoxConsumableSticker", capacity, SS.Get(itemSpec.id), Utility.GetMoneyString(Mathf.RoundToInt(capacity * ModelThread.model.costData.GetFractionalCost(itemSpec))))
			+ (broken ? SS.Get("autofeederBrokenDown").ColoriseText(AnimalStats.negColor) : string.Empty), itemSpec.id);
	}

	public void SetFoodType(string type) {
		if (foodType != type) {
			// Tasks are cleared before "nothing" is mapped to null, so they are cleared even when
			// the resulting type is unchanged.
			o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
			if (type == "nothing") type = null;
			if (foodType != type) {
				foodType = type;
				// The visual object is fetched here and its update is queued on the render thread.
				var cachedVO = o.GetVisualObject();
				RenderThread.Do(() => { UpdateVisuals(cachedVO); });
			}
			// After the first choice, a change of food throws away the stock. It is bought again
			// at the next PostHomeTime refill.
			if (nextRefillInstant) {
				Refill();
				TryFeed();
				nextRefillInstant = false;
			} else {
				contents = 0;
			}
		}
	} 

	void Refill() {
		if (foodType != null) {
			ObjectSpec itemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[foodType];
			// Tops up only the missing units and charges for them. For example, with capacity 10
			// and contents 4, it adds 6 and charges RoundToInt(-cost × 6).
			int addCount = GetCapacity(itemSpec) - contents;
			contents += addCount;
			o.model.playerData.resources.ChangeMoneyAt(Mathf.RoundToInt(-o.model.costData.GetFractionalCost(itemSpec) * addCount), o.Get<Vector3>(Events.GetPosition), itemSpec.item.resourceType);
		}
	}

	private int GetCapacity(ObjectSpec itemSpec) {
		// For example, howManyInPack 20 and capacityMultiplier 1.5 give a capacity of 30.
		return Mathf.RoundToInt(itemSpec.item.howManyInPack * spec.capacityMultiplier);
	}

	private float GetSellFactor() {
		// The sell factor is 1 before the first food choice, 0.75 afterwards, and 0.5 while broken
		// down.
		if (!nextRefillInstant)
			return o.Get<bool>(Events.IsBrokenDown) ? .5f : .75f;
		return 1;
	}

	private float GetBubbleAddHeight() {
		return -.6f;
	}

	private void EditVisualObject(VisualObject vo) {
		UpdateVisuals(vo);
	}

	void UpdateVisuals(VisualObject vo) {
		if (vo != null) {
			// A null food clears the dynamic property. Otherwise the food type is appended to the
			// fixed prefix.
			vo.SetDynamicProperties(0, null, foodType == null ? null : "88_auto_feeder_" + foodType);
		}
	}

	internal bool CanHaveItem(string item) {
		return spec.CanHaveItem(item);
	}
}
