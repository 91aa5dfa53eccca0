/*
 * Counts how often an object is viewed and, once the count reaches the spec's usesBeforeDirty,
 * registers a cleaning task and pushes a dirtiness fraction to the object and its visual. The
 * Clean event starts the task on the worker, and TaskFinished resets the count, clears the
 * dirtiness and marks the task complete. Loading and entering the world re-run the threshold
 * check, so a saved dirty count gets its task back.
 */
using System.Collections.Generic;
using UnityEngine;

public class NeedsCleaningData : ObjectDataChild
{
	public int viewCount;
	private NeedsCleaningSpec spec;

	public override void RegisterCallbacks ()
	{
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterDo<ObjectData>(this, Events.Clean, Clean);
		o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, TaskFinished);
		o.RegisterDo<VisualObject> (this, Events.EditVisualObject, EditVisualObject);
		o.RegisterGet<List<StickerData>> (this, Events.GetStickers, GetStickers);

		spec = o.GetSpec().needsCleaning;
	}

	void PostLoad()
	{
		CheckDirty();
	}

	void AddedToGameWorld()
	{
		CheckDirty();
	}

	void AttractionViewedBy(ObjectData viewingObject)
	{
		viewCount++;
		CheckDirty();
		// A guest viewer gets a negative thought only once the count exceeds usesBeforeDirty times
		// the game's too-dirty multiplier; non-guest viewers only add to the count.
		if (viewCount > spec.usesBeforeDirty * o.model.gameParameters.GetTooDirtyMultiplier() && viewingObject.guest != null)
		{
			viewingObject.guest.AddThought(-1, SS.Get("isDisgusting", new [] {o.name}), "Facility", o.GetCountsAsSpec().GetModifiedId());
		}
	}

	void CheckDirty()
	{
		if (viewCount >= spec.usesBeforeDirty)
		{
			o.model.tasking.RegisterTask(new Tasking.Task(o, Events.Clean, "cleaning", Events.Clean, "27_sponge", ChemistrySpec.GetSkillNumberFromDifficulty(spec.cleaningDifficulty), 1f, 'c'));
			UpdateDirtyness();
		}
	}

	void Clean(ObjectData taskfinder)
	{
		o.Do(Events.BeingCleaned, true);
		taskfinder.Do(Events.StartTask, FBXSpec.CleanAnimation, 600, spec.cleaningDifficulty, "cleaning", "27_sponge");
	}

	void TaskFinished(string taskId, ObjectData taskfinder)
	{
		o.Do(Events.BeingCleaned, false);
		viewCount = 0;
		UpdateDirtyness();
		o.model.tasking.MarkTaskComplete(o, taskId);
	}

	void RemovedFromGameWorld()
	{
		o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
	}

	void EditVisualObject (VisualObject vo)
	{
		vo.SetDirtyness(GetDirtyness());
	}

	private void UpdateDirtyness()
	{
		o.Do(Events.SetDirtyness, GetDirtyness());
	}

	/// <summary>
	/// Rises from near 0 at the threshold to 1 at twice the threshold; with usesBeforeDirty 4, a
	/// count of 4 gives 0.00025 and a count of 8 gives 1.
	/// </summary>
	private float GetDirtyness()
	{
		// Add 0.001f so it doesn't jump through the whole range of decals at once on the last usage.
		return Mathf.Clamp01((viewCount - spec.usesBeforeDirty + 0.001f) / spec.usesBeforeDirty);
	}

	private List<StickerData> GetStickers()
	{
		return spec.GetStickers(o.model);
	}
}
