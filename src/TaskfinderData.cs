/*
 * Holds a worker's current task and drives it. When the worker is idle after a move, or after a
 * new day's tasks are generated, it first makes sure any assigned accessory is held, then asks the
 * tasking system for a task. Once a task is assigned, it fetches the task's item from the nearest
 * reachable item box if needed, and then pathfinds to the task's object. TaskPointer persists only
 * the object UID and task id, and PostInit2 reattaches it to the live task after loading, dropping
 * it if the task no longer exists.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TaskfinderData : ObjectDataChild
{
	/// <summary>
	/// Serializable reference to a task; the live Task is JsonIgnored and rebuilt by Init from
	/// objectUID and taskId.
	/// </summary>
	public class TaskPointer {
		public int objectUID;
		public string taskId;
		[JsonIgnore]
		public Tasking.Task task;
		
		/// <summary>
		/// Leaves task null until Init resolves it.
		/// </summary>
		public TaskPointer() {}

		public TaskPointer(Tasking.Task task, ObjectData o) {
			this.objectUID = task.parent.uid;
			this.taskId = task.taskId;
			this.task = task;
			this.task.AssignTaskfinder(o);
		}

		/// <summary>
		/// Returns false and logs when either the object UID or the task id is not found; on
		/// success it re-registers o as the task's taskfinder.
		/// </summary>
		public bool Init(ObjectData o) {
			Dictionary<string, Tasking.Task> tasks;
			if(!o.model.tasking.tasksByObjectUIDAndTaskId.TryGetValue(objectUID, out tasks)) {
				Debug.LogWarning("TaskPointer.Init(). No task with object with UID = " + objectUID);
				return false;
			}
			if(!tasks.TryGetValue(taskId, out task)) {
				Debug.LogWarning("TaskPointer.Init(). No task with taskId " + taskId + " on object = " + objectUID);
				return false;
			}
			task.AssignTaskfinder(o);
			return true;
		}

		internal void Unassign() {
			task.Unassign(this);
		}
	}

	public TaskPointer currentTask;
	public int state;
	public int taskTimer;
	public string lastTaskTag;


	// Dynamics
	TaskfinderSpec spec;

	public override void RegisterCallbacks() {
		/**
		 * Event handlers
		 */
		o.RegisterDo (this, Events.Init, Init);
		o.RegisterDo (this, Events.PostInit2, PostInit2);
		o.RegisterDo (this, Events.AfterGeneratingNewDayTasks, AfterGeneratingNewDayTasks);
		o.RegisterDo (this, Events.FinishedMove, FinishedMove);
		o.RegisterDo (this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterGet<ObjectSpec, bool> (this, Events.WantsItem, WantsItem);
	}

	private void Init() {
		this.spec = o.GetSpec().taskfinder;
	}

	private void PostInit2() {
		// A pointer that cannot be resolved is dropped together with the pending path, and
		// listeners are told the status changed.
		if(currentTask != null && !currentTask.Init(o)) {
			currentTask = null;
			o.free.move.currentPathfind = null;
			o.Do(Events.TaskStatusChanged);
		}
	}

	private void AfterGeneratingNewDayTasks() {
		// Only in-world taskfinders that are idle look for work, reusing the idle branch of
		// FinishedMove.
		if(o.inGameWorld && currentTask == null) {
			FinishedMove();
		}
	}

	/// <summary>
	/// Runs after each move. An idle worker goes for its accessory or a new task; a worker with a
	/// task goes on to its item or its task.
	/// </summary>
	private void FinishedMove() {
		if(currentTask == null) {
			if(IsAssignedAccessoryEquippedGetIfNot()) {
				o.Do(Events.UpdateSpeed, 0.4f);
				o.model.tasking.GetTaskForTaskFinder(o);
			}
			return;
		}
		GetItemIfReq();
	}

	/// <summary>
	/// Returns true when no accessory is needed, it is already held, or no dispenser can be
	/// reached. It returns false only when a walk to a dispenser has started, and the next
	/// FinishedMove then retries.
	/// </summary>
	private bool IsAssignedAccessoryEquippedGetIfNot() {
		string accTag = o.Get<string>(Events.GetAssignedAccessory);
		if(accTag == null || ItemData.DoesHostHaveItem(o, accTag)) {
			return true;
		}
		List<ObjectData> accessories = new List<ObjectData>();
		var accDispensers = o.model.GetObjectsByTag("accessoryDispenser");
		foreach(ObjectData accdispenser in accDispensers) {
			if(ItemData.DoesHostHaveItem(accdispenser, accTag) && accdispenser.inGameWorld) {
				accessories.Add(accdispenser);
			}
		}
		// The list comes from a pool and is handed back once scanned, so it must not be used after
		// this line.
		accDispensers.ReturnToListPool();
		if(TryGetItem(accessories)) {
			return false;
		}
		return true;
	}

	internal void AssignTask(Tasking.Task task) {
		if(currentTask == null) {
			// Ignored while a task is already held.
			this.currentTask = new TaskPointer(task, o);
			lastTaskTag = currentTask.task.taskfinderTag;
			o.Do(Events.TaskStatusChanged);
			GetItemIfReq();
		}
	}

	private void GetItemIfReq() {
		// Needs an item it doesn't hold: it goes to a box, or gives up the task if no box is
		// reachable. Otherwise it goes straight to the task.
		if(currentTask.task.item != null && !ItemData.DoesHostHaveItemForTask(o, currentTask.task.item)) {
			List<ObjectData> itemBoxes = new List<ObjectData>();
			foreach(ObjectData io in o.model.CycleObjectsByHasSpec("itemBox")) {
				if(ItemData.DoesHostHaveItem(io, currentTask.task.item) && io.inGameWorld) {
					itemBoxes.Add(io);
				}
			}
			if(TryGetItem(itemBoxes)) {
				ItemData.ReturnItemOfClass(o, "taskItem");
			} else {
				TryUnassignTask();
			}
		} else {
			if(currentTask.task.item == null) { // return the item if it wasn't necessary. A task item is removed by the carrier when doing the actual task.
				ItemData.ReturnItemOfClass(o, "taskItem");
			}
			GotoTask();
		}	
	}

	/// <summary>
	/// Picks the shortest path over every access coord of every box, within maxStaffPathfindRange;
	/// on ties the first found is kept. A default coord is rejected. Returns true only if
	/// PathfindTo succeeds, with CollectItem as the arrival event.
	/// </summary>
	private bool TryGetItem(List<ObjectData> itemBoxes) {
		if(itemBoxes.Count > 0) {
			Coord pos = o.Get<Coord>(Events.GetPositionCoord);
			int height = o.Get<int>(Events.GetPositionHeight);
			float distance = 0;
			ObjectData bestItemBoxFound = null;
			CoordAccess bestCapacity = new CoordAccess();
			foreach (ObjectData itembox in itemBoxes) {
				foreach (CoordAccess ca in itembox.map.CycleAccessCoords()) {
					CoordPath path = o.model.pathfinding.GetPathBetween(pos, height, ca.coord, ca.height, PathFinding.Parameters.None, Parameters.values.maxStaffPathfindRange);
					if(path != null) {
						float tempDistance = path.GetDistance();
						if(bestItemBoxFound == null || tempDistance < distance) {
							distance = tempDistance;
							bestItemBoxFound = itembox;
							bestCapacity = ca;
						}
					}
				}
			}
			if(bestItemBoxFound != null && bestCapacity.coord != default(Coord)) {
				if(o.free.move.PathfindTo(new MoveData.Pathfind(bestCapacity, bestItemBoxFound, Events.CollectItem))) {
					o.Do(Events.UpdateSpeed, 1f);
					return true;
				}
			}
		}
		return false;
	}

	public void TryUnassignTask() {
		if(currentTask != null) {
			currentTask.Unassign();
		}
	}

	private void GotoTask() {
		ObjectData dest;
		// Objects that cannot stand on the floor and have a host are reached through that host.
		if(!currentTask.task.parent.hosting.CanBeHostedOnFloor() && currentTask.task.parent.hosting.hostObject != null) {
			dest = currentTask.task.parent.hosting.hostObject;
		} else {
			dest = currentTask.task.parent;
		}
		// Height is checked unless the destination reports that this access char ignores it.
		var caps = dest.map.GetAccessibleCoords(currentTask.task.accessChar, !dest.GetWithDefault(Events.GetTaskIgnoreHeight, currentTask.task.accessChar, false));
		if(o.free.move.PathfindTo(new MoveData.Pathfind(caps, dest, currentTask.task.eventId))) {
			o.Do(Events.UpdateSpeed, 1f);
		} else {
			// If this action was not accessible then abondon it
			TryUnassignTask();
		}
	}

	internal string[] GetTags() {
		return spec.tags;
	}

	internal void RemoveTask(Tasking.Task task) {
		// Clears only when the given task is the current one; currentTask must be non-null here.
		if(this.currentTask.task == task) {
			currentTask = null;
			o.free.move.currentPathfind = null;
			o.Do(Events.TaskStatusChanged);
		} else {
			Debug.LogWarning("Warning: Trying to remove task from taskfinder, but it's not the current task.");	
		}
	}


	private void RemovedFromGameWorld() {
		TryUnassignTask();
	}

	private bool WantsItem(ObjectSpec item) {
		// True only while the current task needs exactly this item id.
		if(currentTask != null && currentTask.task.item == item.id) {
			return true;
		}
		return false;
	}
}
