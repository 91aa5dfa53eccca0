/*
 * Runs a vending machine's sales. A guest who wants the stocked item may be attracted to it; on
 * viewing, the guest either refuses when the price margin is too high, or starts a purchase timer.
 * The timer advances by game speed each update, and when it reaches buyTime the item goes to the
 * buyer and the sale price is paid in. The sale price is stored in playerData.values under the
 * spec id, shared by every machine of that spec, and is seeded on creation. Daily counters roll
 * over on NewDay.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VendingMachineData : ObjectDataChild
{
	// Statics
	private class LowerFirstSorter : IComparer<int> {
		public int Compare(int a, int b) {
			return a.CompareTo(b);
		}
	}
	
	// Persistent data
	public int buyerUID;
	public int todaySales;
	public int yesterdaySales;

	// Dynamic data
	private VendingMachineSpec spec;
	private int costOfItem;
	/// <summary>
	/// -1 means no sale is in progress; any other value is the elapsed time, and it blocks a second
	/// buyer in AttractionViewedBy.
	/// </summary>
	public int timer = -1;

	public override void RegisterCallbacks() {
		o.RegisterDo (this, Events.Init, Init);
		o.RegisterDo (this, Events.Create, Create);
		o.RegisterGet<ObjectData, bool> (this, Events.IsAttractedByMe, IsAttractedByMe);
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
		o.RegisterDo (this, Events.NewDay, NewDay);
		o.OnUpdate += Update;
		o.model.AddUpdateObject(o);
		o.RegisterDo (this, Events.RemovedFromGameWorld, RemovedFromGameWorld);

		this.spec = o.GetSpec().vendingMachine;	
	}

	private void Init() {
		costOfItem = o.model.costData.GetCost(spec.itemSpec, default(ObjectData));
	}

	private void Create() {
		if(!o.model.playerData.values.ContainsKey(o.specId)) {
			// Seeds the price only once per spec; e.g. an item cost of 10 with a margin parameter
			// of 0.5 gives floor(15) = 15.
			o.model.playerData.values[o.specId] = Mathf.FloorToInt((1+Parameters.values.giftShopRRPMargin) * o.model.costData.GetCost(spec.itemSpec, default(ObjectData)));
		}
	}

	private void Update() {
		if(timer != -1) {
			timer += ModelThread.GetGameSpeed();
			if(timer >= spec.buyTime) {
				BuyItem();
			}
		}
	}

	private bool IsAttractedByMe(ObjectData viewingObject) {
		if(viewingObject.guest != null && ItemData.DoesHostHaveItem(o, spec.itemSpec.id) && viewingObject.GetAny<ObjectSpec>(Events.WantsItem, spec.itemSpec)) {
			// A giftShopValue of 0 means the guest is always attracted; otherwise it is the
			// percent chance of attraction.
			if(spec.itemSpec.item.giftShopValue == 0 || o.model.RandomRange(0, 100) < spec.itemSpec.item.giftShopValue) {
				return !o.GetWithDefault(Events.IsBrokenDown, false);
			}
		}
		return false;
	}
	
	private void AttractionViewedBy(ObjectData viewingObject) {
		if(!ItemData.DoesHostHaveItem(o, spec.itemSpec.id) || o.GetWithDefault(Events.IsBrokenDown, false) || timer != -1) {
			return;
		}
		float margin = CalculateMargin();
		// The margin is price over cost minus one, e.g. price 15 and cost 10 give 0.5.
		if(margin >= Parameters.values.giftShopMaxMargin) {
			viewingObject.guest.NotPayingThatMuchFor(spec.itemSpec.id);
		} else {
			viewingObject.guest.ExpensiveOrCheap(margin, SS.Get(spec.itemSpec.id));
			timer = 0;
			buyerUID = viewingObject.uid;
			viewingObject.guest.SetViewing(spec.buyTime);
		}
	}

	private float CalculateMargin() {
		return o.model.playerData.values[o.specId] / (float)o.model.costData.GetCost(spec.itemSpec, default(ObjectData)) - 1;
	}

	private void BuyItem() {
		o.Do(Events.CollectItem, o.model.GetObjectByUID(buyerUID));
		o.model.playerData.resources.ChangeMoneyAt(o.model.playerData.values[o.specId], o.Get<Vector3>(Events.GetPosition), spec.moneyType);
		o.Do(Events.PlaySound, "create");
		timer = -1;
		buyerUID = 0;
		todaySales++;
		o.model.playerData.values["sold_"+spec.itemSpec.id]++;
		o.model.playerData.values["sold_daily_"+spec.itemSpec.id]++;
	}

	private void NewDay() {
		yesterdaySales = todaySales;
		todaySales = 0;
		o.model.playerData.values["sold_daily_"+spec.itemSpec.id] = 0;
	}

	internal string GetCostString() {
		return SS.Get("costOfItem", costOfItem);
	}

	internal string GetProfitString() {
		return SS.Get("profitPerItem", o.model.playerData.values[o.specId] - costOfItem);
	}

	internal string GetProfitPerDayString() {
		// Uses the higher of yesterday's and today's sales.
		return SS.Get("profitPerDay", (o.model.playerData.values[o.specId] - costOfItem) * Mathf.Max(yesterdaySales, todaySales));
	}

	private void RemovedFromGameWorld() {
		// A sale that is cut short releases its buyer from viewing.
		if(buyerUID != 0 && timer != -1) {
			timer = -1;
			o.model.GetObjectByUID(buyerUID).guest.SetViewing(0);
		}
	}
}
