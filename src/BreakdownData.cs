/*
 * Tracks when a piece of equipment breaks down, as an absolute model tick, and turns a breakdown
 * into a fixing task. The tick is drawn from the spec's reliability on creation, on load when
 * unset, on arrival by message, and again after each repair. A throttled Update re-registers the
 * task while the object is hosted or can sit on a floor. Removal from the world drops the object's
 * tasks.
 */
using UnityEngine;
using System.Collections.Generic;

public class BreakdownData : ObjectDataChild {
	public int breakdownOnTick;
	private BreakdownSpec spec;
	private int nextCheck;

	public override void RegisterCallbacks() {
		o.RegisterDo(this, Events.Create, Create);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo<ObjectData>(this, Events.FixEquipment, FixEquipment);
		o.RegisterGet(this, Events.GetStickers, GetStickers);
		o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, TaskFinished);
		o.RegisterGet(this, Events.IsBrokenDown, IsBrokenDown);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		spec = o.GetSpec().breakdown;
		// Only reliabilities within 0 to 100, with breakdowns enabled, get a periodic update.
		// Others, such as -1, never re-register the task from Update.
		if (spec.reliability.IsBetween(0, 100) && !ChemistrySpec.IsEquipmentBreakdownDisabled()) {
			o.OnUpdate += Update;
			o.model.AddUpdateObject(o);
		}
	}

	/// <summary>
	/// Negative once the model has passed the breakdown tick.
	/// </summary>
	private int ticksToBreakdownCalculated { get { return breakdownOnTick - o.model.tickNumber; } }

	void Create() {
		SetTicksToBreakdown();
	}

	private void AddedToGameWorld() {
		if (o.isFromMessage) SetTicksToBreakdown();
		UpdateTask();
	}

	private void PostLoad() {
		// Zero means no tick has been drawn yet. IsBrokenDown treats zero as not broken.
		if (breakdownOnTick == 0) {
			SetTicksToBreakdown();
		}
		if (o.inGameWorld) {
			UpdateTask();
		}
	}

	// Update is only called importantly if you're placed on a surface (aqua, greenhouse) or on a host (robot, hydroponics, etc.)
	private void Update() {
		if (!o.inGameWorld || (!o.hosting.CanBeHostedOnFloor() && o.hosting.hostObject == null) || nextCheck > o.model.tickNumber)
			return;
		// Checks only every checkEveryXTicksLong ticks.
		nextCheck = o.model.tickNumber + GraphicsOptions.checkEveryXTicksLong;
		UpdateTask();
	}

	public bool IsBrokenDown() {
		return !ChemistrySpec.IsEquipmentBreakdownDisabled()
			&& breakdownOnTick != 0 && ticksToBreakdownCalculated < 0;
	}

	private void UpdateTask() {
		if (IsBrokenDown() && o.inGameWorld) {
			o.model.tasking.RegisterTask(new Tasking.Task(o, Events.FixEquipment,
			"fixing", Events.FixEquipment, spec.fixItem, spec.GetSkillNumber()));
		}
	}

	private void FixEquipment(ObjectData taskfinder) {
		taskfinder.Do(Events.StartTask, FBXSpec.FixAnimation, 350, spec.difficulty, "fixing", spec.fixItem);
	}

	private void TaskFinished(string taskId, ObjectData taskfinder) {
		// Draws a new breakdown tick first, then closes the task and raises JustFixed, which lets
		// an autofeeder feed again.
		SetTicksToBreakdown();
		o.model.tasking.MarkTaskComplete(o, taskId);
		o.Do(Events.JustFixed);
		// The item consumed is the one named by the fixer's current task, unless the fix item is
		// non-consumable.
		if (!spec.fixItemSpec.item.nonConsumable) {
			ItemData.ConsumeItemOfTypeOnHost(taskfinder, taskfinder.taskfinder.currentTask.task.item, 1);
		}
	}

	private void SetTicksToBreakdown() {
		breakdownOnTick = ChemistryData.GetBreakdownOnTick(spec.reliability, o.model);
	}

	private List<StickerData> GetStickers() {
		List<StickerData> stickers = new List<StickerData>();
		if (!ChemistrySpec.IsEquipmentBreakdownDisabled()) {
			int skill = spec.GetSkillNumber();
			string skillString = string.Empty;
			if (skill != 0) {
				skillString = "\n\n" + SS.Get("skill_{0}Sticker".Insert(skill), SS.Get("fixingSkill"));
			}
			if (spec.reliability != 0) {
				// Average ticks to a breakdown divided by TicksInDay, formatted with no decimals.
				var justDays = SS.Get("justDays", (ChemistryData.AverageTicksToBreakdown(spec.reliability, o.model) / DateAndTimeData.TicksInDay).ToString("0"), SS.Get("days"));
				stickers.Add(StickerData.Model(justDays, SS.Get("reliabilitySticker", justDays, SS.Get(spec.fixItem)) + skillString, spec.fixItem, 30, skill));
			}
		}
		return stickers;
	}

	private void RemovedFromGameWorld() {
		o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
	}
}
