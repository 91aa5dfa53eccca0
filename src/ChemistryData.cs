/*
 * Tracks when one piece of equipment breaks down, as an absolute tick number, and scales the
 * outputs in its chemistry spec by breakdown and by blocked access. Callbacks registered on the
 * owning object drive it. Create, and AddedToGameWorld for message-created objects, pick a random
 * breakdown tick. Load turns a saved relative count into that tick. A throttled Update polls for
 * breakdown and registers a fix task. TaskFinished reschedules the breakdown and refreshes the
 * host's water and air system nodes. The Get methods, stickers and sell factor all read breakdown
 * state through BrokenDown and GetBrokenFactor.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChemistryData : ObjectDataChild {
	/// <summary>
	/// Relative tick count read only by Load, which converts it into breakdownOnTick and then
	/// zeroes it.
	/// </summary>
	public int ticksToBreakdown;
	/// <summary>
	/// Absolute tick at which the equipment counts as broken; 0 means no breakdown is scheduled,
	/// and BrokenDown then stays false.
	/// </summary>
	public int breakdownOnTick;
	private ChemistrySpec spec;
	/// <summary>
	/// Tick of the last breakdown poll in Update, used to run the poll only once every
	/// GraphicsOptions.checkEveryXTicks.
	/// </summary>
	private int lastUpdatedSystemNodeOn;

	public override void RegisterCallbacks() {
		o.RegisterDo(this, Events.Create, Create);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.Load, Load);
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo<ObjectData>(this, Events.FixEquipment, FixEquipment);
		o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, TaskFinished);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);
		o.RegisterGet<bool, bool, bool>(this, Events.AffectsSystemChemistry, AffectsSystemChemistry);
		o.RegisterGet<float>(this, Events.GetSellFactor, GetSellFactor);
		spec = o.GetSpec().chemistry;
		// Equipment whose reliability is outside 0..100, or any equipment while breakdowns are
		// disabled, is never added to per-tick updates and so never polls for breakdown.
		if (spec.reliability.IsBetween(0, 100) && !ChemistrySpec.IsEquipmentBreakdownDisabled()) {
			o.OnUpdate += Update;
			o.model.AddUpdateObject(o);
		}
	}

	/// <summary>
	/// Goes negative once the breakdown tick has passed, and its size is how long the equipment has
	/// been broken; e.g. breakdownOnTick 1000 at tick 1200 gives -200.
	/// </summary>
	private int ticksToBreakdownCalculated {
		get {
			return breakdownOnTick - o.model.tickNumber;
		}
	}

	private void Create() {
		SetTicksToBreakdown();
	}

	private void AddedToGameWorld() {
		// Only objects flagged isFromMessage reschedule here; others keep the tick set by Create
		// or Load.
		if (o.isFromMessage) {
			SetTicksToBreakdown();
		}
		UpdateTask();
	}

	private void Load() {
		// Example: at tick 5000 with a saved ticksToBreakdown of 300, breakdownOnTick becomes
		// 5300; zeroing stops a later Load from applying it again.
		if (ticksToBreakdown != 0) {
			breakdownOnTick = o.model.tickNumber + ticksToBreakdown;
			ticksToBreakdown = 0;
		}
		// Back-dates the last poll by a random amount up to the interval, so loaded objects reach
		// their first poll on different ticks instead of all on the same one.
		lastUpdatedSystemNodeOn = o.model.tickNumber - o.model.RandomRange(0, GraphicsOptions.checkEveryXTicks);
	}

	private void PostLoad() {
		if (o.inGameWorld) {
			UpdateTask();
		}
	}

	private void Update() {
		// Node updates are sent to the host object, so unhosted equipment is skipped entirely.
		if (!o.inGameWorld || o.hosting.hostObject == null) {
			return;
		}
		// only check if broken every timer interval to save on a lot of checking each update
		if (spec.reliability.IsBetween(0, 100) && o.model.tickNumber - lastUpdatedSystemNodeOn >= GraphicsOptions.checkEveryXTicks) {
			lastUpdatedSystemNodeOn = o.model.tickNumber;
			// Once broken, each poll registers the fix task again and refreshes the water and/or
			// air node of the host.
			if (BrokenDown()) {
				UpdateTask(true);
				if (AffectsSystemChemistry(true, false)) {
					o.model.systemManager.UpdateSystemNode(o.hosting.hostObject);
				}
				if (AffectsSystemChemistry(false, true)) {
					o.model.systemManagerAir.UpdateSystemNodeAir(o.hosting.hostObject);
				}
			}
		}
	}

	/// <summary>
	/// Update passes true after it has already called BrokenDown, so the check is not repeated.
	/// </summary>
	private void UpdateTask(bool alreadyCheckedBroken = false) {
		if ((alreadyCheckedBroken || BrokenDown()) && o.inGameWorld) {
			o.model.tasking.RegisterTask(new Tasking.Task(o, Events.FixEquipment, "fixing", Events.FixEquipment, spec.fixItem, spec.GetSkillNumber(), 1f, 'c'));
		}
	}

	/// <summary>
	/// Like the other Get methods, scales the spec value by GetBrokenFactor and rounds to an int.
	/// </summary>
	internal int GetMechanical() {
		return Mathf.RoundToInt(spec.mechanical * GetBrokenFactor());
	}

	internal int GetSkimming() {
		return Mathf.RoundToInt(spec.skimming * GetBrokenFactor());
	}

	internal int GetNitrateReacting() {
		return Mathf.RoundToInt(spec.nitrateReacting * GetBrokenFactor());
	}

	internal int GetUVSterilising() {
		return Mathf.RoundToInt(spec.uvSterilising * GetBrokenFactor());
	}

	private void FixEquipment(ObjectData taskfinder) {
		// Starts the fix animation on the worker with duration 350, the spec's difficulty and its
		// fix item.
		taskfinder.Do(Events.StartTask, FBXSpec.FixAnimation, 350, spec.difficulty, "fixing", spec.fixItem);
	}

	private void TaskFinished(string taskId, ObjectData taskfinder) {
		// A new breakdown tick ends the broken state at once, and the node refresh that follows
		// lets the host's system pick up the restored output.
		SetTicksToBreakdown();
		if (o.hosting.hostObject != null) {
			if (AffectsSystemChemistry(true, false)) {
				o.model.systemManager.UpdateSystemNode(o.hosting.hostObject);
			}
			if (AffectsSystemChemistry(false, true)) {
				o.model.systemManagerAir.UpdateSystemNodeAir(o.hosting.hostObject);
			}
		}

		// One fix item is taken from the worker unless that item type is marked nonConsumable.
		if (!spec.fixItemSpec.item.nonConsumable) {
			ItemData.ConsumeItemOfTypeOnHost(taskfinder, taskfinder.taskfinder.currentTask.task.item, 1);
		}
		o.model.tasking.MarkTaskComplete(o, taskId);
	}

	private void SetTicksToBreakdown() {
		breakdownOnTick = GetBreakdownOnTick(spec.reliability, o.model);
	}

	public static int GetBreakdownOnTick(int reliability, Model model) {
		// Returns a tick between half and all of the average breakdown time from now; returns 0
		// outside 0..100, which BrokenDown treats as never breaking.
		if (reliability.IsBetween(0, 100)) {
			return model.tickNumber + Mathf.RoundToInt(AverageTicksToBreakdown(reliability, model) * model.RandomRange(0.5f, 1f));
		}
		return 0;
	}

	public static int AverageTicksToBreakdown(int reliability, Model model) {
		float factor = GetReliabilityFactor(reliability);
		return Mathf.RoundToInt(model.gameParameters.GetMaxBreakTicks() * factor);
	}

	public static float GetReliabilityFactor(int reliability) {
		// Example: reliability 90 gives 10/10 = 1.0, 50 gives 0.2, 95 gives 2.0, so higher
		// reliability scales up GetMaxBreakTicks.
		return 10f / (100 - reliability);
	}

	private float GetBrokenFactor() {
		// Access factor plus a penalty clamped between GetMaxBreakModifier and 0; the penalty
		// grows linearly once the broken time exceeds GetTicksBeforeBreakAffects. Example: broken
		// 300 ticks, grace 100, full break 400, modifier -0.5 gives -0.5*200/400 = -0.25, so with
		// no access reduction the factor is 0.75.
		return GetAccessBlockedReductionFactor() + (BrokenDown() ? Mathf.Clamp(o.model.gameParameters.GetBrokenModifier() * Mathf.Max(0, -ticksToBreakdownCalculated - o.model.gameParameters.GetTicksBeforeBreakAffects()) / o.model.gameParameters.GetTicksToFullBreak(), o.model.gameParameters.GetMaxBreakModifier(), 0f) : 0f);
	}

	public bool BrokenDown() {
		return !ChemistrySpec.IsEquipmentBreakdownDisabled() && breakdownOnTick != 0 && ticksToBreakdownCalculated < 0;
	}

	public bool BrokenAndAffected() {
		// Stricter than BrokenDown: true only after the grace period, which is when
		// GetBrokenFactor starts to reduce output.
		return !ChemistrySpec.IsEquipmentBreakdownDisabled() && breakdownOnTick != 0 && ticksToBreakdownCalculated < -o.model.gameParameters.GetTicksBeforeBreakAffects();
	}

	internal int GetHeating() {
		return Mathf.RoundToInt(spec.heating * GetBrokenFactor() * o.model.gameParameters.heatingMultiplier);
	}

	internal int GetChilling() {
		return Mathf.RoundToInt(spec.chilling * GetBrokenFactor() * o.model.gameParameters.chillingMultiplier);
	}

	internal int GetAirConditioning() {
		return Mathf.RoundToInt(spec.GetAirConditioning(o.model) * GetBrokenFactor() * o.model.gameParameters.chillingMultiplier);
	}

	internal int GetAcid() {
		return Mathf.RoundToInt(spec.GetAcid(o.model) * GetBrokenFactor());
	}

	private void RemovedFromGameWorld() {
		o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
	}

	/// <summary>
	/// Builds stickers from the broken- and access-scaled values, so a broken or blocked unit shows
	/// reduced numbers.
	/// </summary>
	private List<StickerData> GetStickers() {
		List<StickerData> stickers = new List<StickerData>();
		FilterSticker(stickers, "mechanical", GetMechanical(), 7);
		FilterSticker(stickers, "skimming", GetSkimming(), 8);
		FilterSticker(stickers, "nitrateReacting", GetNitrateReacting(), 9);
		FilterSticker(stickers, "uvSterilising", GetUVSterilising(), 10);
		FilterSticker(stickers, "heating", GetHeating(), 11);
		FilterSticker(stickers, "chilling", GetChilling(), 12);
		FilterSticker(stickers, "airConditioning", GetAirConditioning(), 15);
		if (GetLight() != 0) {
			stickers.Add(new StickerData("light", GetLight(), SS.Get("provideLightSticker"), 13));
		}
		if (!ChemistrySpec.IsEquipmentBreakdownDisabled() && spec.reliability != 0) {
			// The shown day count is the average breakdown time divided by
			// DateAndTimeData.TicksInDay, not the randomly scheduled tick.
			string daysToBreakdown = SS.Get("justDays", (ChemistryData.AverageTicksToBreakdown(spec.reliability, o.model) / DateAndTimeData.TicksInDay).ToString("0"), SS.Get("days"));
			int requiredSkill = spec.GetSkillNumber();
			string skillMessage = string.Empty;
			if (requiredSkill != 0) {
				skillMessage = "\n\n" + SS.Get("skill_{0}Sticker".Insert(requiredSkill), SS.Get("fixingSkill"));
			}
			stickers.Add(StickerData.Model(daysToBreakdown, SS.Get("reliabilitySticker", daysToBreakdown, SS.Get(spec.fixItem)) + skillMessage, spec.fixItem, 30f, requiredSkill));
		}
		if (spec.blockedAccessReducesEfficiency != 0f) {
			stickers.Add(new StickerData("blockedAccessReducesEfficiency", null, SS.Get("blockedAccessReducesEfficiencyIcon"), 15f));
		}
		FilterSticker(stickers, "acid", GetAcid(), 14);
		return stickers;
	}

	private bool AffectsSystemChemistry(bool checkWater, bool checkAir) {
		// Uses raw spec values, so equipment counts as affecting a system even while broken or
		// when its output would be gated off.
		if (checkWater) {
			if (spec.mechanical != 0 || spec.skimming != 0 || spec.nitrateReacting != 0 || spec.uvSterilising != 0 || spec.light != 0 || spec.heating != 0 || spec.chilling != 0 || spec.acid != 0) {
				return true;
			}
		}
		if (checkAir) {
			if (spec.airConditioning != 0) {
				return true;
			}
		}
		return false;
	}

	internal int GetLight() {
		return Mathf.RoundToInt(spec.light * GetBrokenFactor());
	}

	public void FilterSticker(List<StickerData> list, string type, int value, int order) {
		if (value != 0) {
			// When both apply, the blocked-access label wins over the broken label; both show
			// GetBrokenFactor as a percentage.
			if (GetAccessBlockedReductionFactor() < 1f) {
				list.Add(new StickerData(type, value.ToString().ColoriseText(AnimalStats.negColor), SS.Get(type + "Sticker") + "\n" + SS.Get("blockedAccessReducesEfficiencyTooltip", Mathf.RoundToInt(GetBrokenFactor() * 100).ToString()).ColoriseText(AnimalStats.negColor), order));
			} else if (BrokenDown()) {
				list.Add(new StickerData(type, value.ToString().ColoriseText(AnimalStats.negColor), SS.Get(type + "Sticker") + "\n" + SS.Get("brokenDown", Mathf.RoundToInt(GetBrokenFactor() * 100).ToString(), SS.Get(spec.fixItem)).ColoriseText(AnimalStats.negColor), order));
			} else {
				list.Add(new StickerData(type, value, SS.Get(type + "Sticker"), order));
			}
		}
	}

	private float GetSellFactor() {
		// A broken unit sells for 75% of the usual amount.
		return BrokenDown() ? 0.75f : 1.0f;
	}

	internal float GetAccessBlockedReductionFactor() {
		// A spec value of 0 switches the access check off, so the factor is always 1.
		if (spec.blockedAccessReducesEfficiency == 0f) {
			return 1f;
		}
		HashSet<CoordAccess> inaccessible = o.map.GetAccessCoords();
		int accessDisabled = inaccessible.Count;
		// The pooled set is returned right after counting and must not be used after this line.
		inaccessible.ReturnToHashSetPool();
		int numCoords = o.GetSpec().map.mapCoords[0]['c'].Count;
		// Example: 4 access coords with 1 in the returned set and blockedAccessReducesEfficiency
		// 0.5 gives percentDisabled 0.75 and a factor of 1 - 0.375 = 0.625.
		float percentDisabled = 1f - (float)accessDisabled / numCoords;
		return 1f - percentDisabled * spec.blockedAccessReducesEfficiency;
	}
}
