/*
 * Keeps every open task indexed two ways, by taskfinder tag and by parent object uid plus task id,
 * and spreads the costly work across many Update calls. Each Update call does a bounded slice: it
 * assigns task bubbles that were waiting for their parent to reach the game UI, runs new-day task
 * generation for one object, refreshes accessibility for one task, and advances each pending
 * assignment job by one step. GetTaskForTaskFinder gathers the unassigned tasks that fit a
 * taskfinder's tags and zone into a TaskAssignJob. That job builds one TaskComparer per tick and
 * pathfinds one access coordinate per tick, then sorts the comparers and assigns the best
 * reachable task. Jobs for zoned staff run first, and unzoned jobs advance only when no zoned job
 * remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Tasking
{
	public const string Feeding = "feeding";
	public const string Fixing = "fixing";
	public const string Talking = "talking";
	public const string Cleaning = "cleaning";
	public const string GiftShop = "giftShop";

	/// <summary>
	/// Both indexes hold the same tasks: RegisterTask adds a task to both and UnregisterTask
	/// removes it from both.
	/// </summary>
	public AutoDictionary<string,HashSet<Task>> tasksByTag = new AutoDictionary<string,HashSet<Task>>();
	public AutoDictionary<int,Dictionary<string,Task>> tasksByObjectUIDAndTaskId = new AutoDictionary<int,Dictionary<string,Task>>();
	/// <summary>
	/// Ticked ahead of taskAssignJobs; the unzoned set only advances in an Update call where this
	/// set is empty.
	/// </summary>
	public HashSet<TaskAssignJob> zonedTaskAssignJobs = new HashSet<TaskAssignJob>();
	public HashSet<TaskAssignJob> taskAssignJobs = new HashSet<TaskAssignJob>();
	/// <summary>
	/// Taskfinders with a job in flight; GetTaskForTaskFinder creates no second job for one until
	/// Update removes it here when its job finishes.
	/// </summary>
	public HashSet<ObjectData> alreadySearchingFor = new HashSet<ObjectData>();

	/// <summary>
	/// Raised and lowered by RegisterTask and UnregisterTask, and read only to size the candidate
	/// list in GetTaskForTaskFinder.
	/// </summary>
	private int totalTasks;
	public Model m;
	/// <summary>
	/// Tasks registered while their parent was not yet in the game UI; Update assigns their bubble
	/// once the parent is, or drops them if the task has died.
	/// </summary>
	private HashSet<Task> checkAddedToScene = new HashSet<Task>();

	/// <summary>
	/// Set when UpdateTaskAccessibility is called during a pass, so that another full pass starts
	/// when the current one ends.
	/// </summary>
	private bool updateTasksAgain;
	private bool updateTasks;
	private int updateTaskCounter;
	/// <summary>
	/// A snapshot taken by SetupTaskUpdate; tasks removed during a pass stay in it and UpdateTask
	/// skips them.
	/// </summary>
	private List<Task> collectionToIterate;

	/// <summary>
	/// Objects registered for GenerateNewDayTask, handled one per Update call; while this list is
	/// non-empty, GetTaskForTaskFinder starts no new jobs.
	/// </summary>
	private List<ObjectData> generateNewDayTasks = new List<ObjectData>();
	private int generateNewDayTasksIndex;

	public Tasking(Model m)
	{
		this.m = m;
		m.dateAndTimeData.OnOpenDoors += OnOpenDoors;
		m.dateAndTimeData.OnPreDaySummary += OnPreDaySummary;
	}

	public void Update()
	{
		if(m.assignedToGameUI)
		{
			// Loops over a copy because entries are removed from checkAddedToScene inside the
			// loop, and changing a HashSet while enumerating it throws.
			foreach(Task t in new HashSet<Task>(checkAddedToScene))
			{
				if(!t.isAlive)
				{
					checkAddedToScene.Remove(t);
				}
				else if(t.parent.assignedToGameUI)
				{
					SingletonPrefab<Backbone>.instance.worldUI.taskBubbleManager.Assign(t);
					checkAddedToScene.Remove(t);
				}
			}
		}
		else
		{
			// Pending entries are dropped while the model is off the game UI; AssignToGameScene
			// assigns a bubble for every registered task.
			checkAddedToScene.Clear();
		}

		// Update all the tasks
		if(generateNewDayTasks.Count > 0)
		{
			GenerateNewDayTaskCycle();
		}

		try
		{
			// Updates one task per call. With 3 tasks, calls 1 to 3 update a task each; call 4
			// either starts a new pass from a fresh snapshot, if another was requested, or clears
			// updateTasks.
			if(updateTasks)
			{
				if(updateTaskCounter < collectionToIterate.Count)
				{
					UpdateTask(collectionToIterate[updateTaskCounter]);
					updateTaskCounter++;
				}
				else if(updateTasksAgain)
				{
					updateTasksAgain = false;
					SetupTaskUpdate();
				}
				else
				{
					updateTasks = false;
				}
			}
		}
		catch(Exception e)
		{
			Debug.LogException(new Exception("Error with new task update code", e)); 
		}

		// Assign the tasks
		try
		{
			// Finished jobs are collected first and removed after both loops, since removing from
			// a set while enumerating it throws; the set is created only when a job finishes.
			HashSet<TaskAssignJob> finishedJobs = null;
			foreach(TaskAssignJob job in zonedTaskAssignJobs)
			{
				if(job.DoTick(m))
				{
					if( finishedJobs == null) finishedJobs = new HashSet<TaskAssignJob>();
					finishedJobs.Add(job);
				}
			}


			// Unzoned jobs wait until every zoned job has finished.
			if(zonedTaskAssignJobs.Count == 0)
			{
				foreach(TaskAssignJob job in taskAssignJobs)
				{
					if(job.DoTick(m))
					{
						if( finishedJobs == null) finishedJobs = new HashSet<TaskAssignJob>();
						finishedJobs.Add(job);
					}
				}
			}

			if(finishedJobs != null)
			{
				foreach(TaskAssignJob finishedJob in finishedJobs)
				{
					// Clearing the taskfinder here lets GetTaskForTaskFinder start a new job for
					// it.
					alreadySearchingFor.Remove(finishedJob.taskfinderObject);
					zonedTaskAssignJobs.Remove(finishedJob);
					taskAssignJobs.Remove(finishedJob);
				}
			}
		}
		catch(Exception e)
		{
			Debug.LogException(new Exception("Error with new task assignment code", e)); 
		}
	}

	/// <summary>
	/// Flattens the tasks of all tags into one list, so the pass walks a fixed order by index.
	/// </summary>
	private void SetupTaskUpdate()
	{
		updateTasks = true;
		updateTaskCounter = 0;
		collectionToIterate = new List<Task>();
		foreach(HashSet<Task> tasks in tasksByTag.Values)
		{
			foreach(Task t in tasks)
			{
				collectionToIterate.Add(t);
			}
		}
	}

	private void UpdateTask(Task task)
	{
		// Skips a task that has been removed, or whose parent has died, since it was put in the
		// snapshot.
		if(task.isAlive && task.parent.isAlive)
		{
			task.UpdateThings();
		}
	}

	private void OnPreDaySummary()
	{
	}

	private void OnOpenDoors()
	{
	}

	public void AssignToGameScene() 
	{
		foreach(Dictionary<string,Task> tasks in tasksByObjectUIDAndTaskId.Values)
		{
			foreach(Task task in tasks.Values)
			{
				SingletonPrefab<Backbone>.instance.worldUI.taskBubbleManager.Assign(task);
			}
		}
	}

	public void UnassignToGameScene() 
	{
		foreach(Dictionary<string,Task> tasks in tasksByObjectUIDAndTaskId.Values)
		{
			foreach(Task task in tasks.Values)
			{
				SingletonPrefab<Backbone>.instance.worldUI.taskBubbleManager.Unassign(task);
			}
		}
	}
	
	/// <summary>
	/// A task counts as already registered when an equal task exists (same parent, id, tag, event
	/// and item, per Task.Equals); then the registered task keeps the higher skillNumber, so an
	/// existing 2 and a new 5 give 5.
	/// </summary>
	public void RegisterTask(Task task)
	{
		if(!tasksByTag[task.taskfinderTag].Contains(task))
		{
			// Computes access coordinates and item and access state before any taskfinder can see
			// the task.
			task.UpdateThings();
			tasksByTag[task.taskfinderTag].Add(task);
			tasksByObjectUIDAndTaskId[task.parent.uid][task.taskId] = task;
			totalTasks++;

			// The bubble is shown now if the parent is already in the UI; otherwise Update shows
			// it later through checkAddedToScene.
			if(m.assignedToGameUI)
			{
				if(task.parent.assignedToGameUI)
				{
					SingletonPrefab<Backbone>.instance.worldUI.taskBubbleManager.Assign(task);
				}
				else
				{
					checkAddedToScene.Add(task);
				}
			}
		}
		else
		{
			Task existingTask = tasksByObjectUIDAndTaskId[task.parent.uid][task.taskId];
			existingTask.skillNumber = Mathf.Max(task.skillNumber, existingTask.skillNumber);
		}
	}

	/// <summary>
	/// Takes a snapshot of the objects registered for GenerateNewDayTask; Update then calls
	/// GenerateNewDayTaskCycle once per call. Entries left over from an unfinished run are dropped
	/// with a warning.
	/// </summary>
	internal void GenerateNewDayTasks()
	{
		generateNewDayTasksIndex = 0;
		if(generateNewDayTasks.Count > 0)
		{
			Debug.LogWarning("Warning: generateNewDayTasks list was not empty at start of new day.");
			generateNewDayTasks.Clear();
		}
		generateNewDayTasks.AddRange(m.CycleObjects().Where(obj => obj.IsRegisteredForEvent(Events.GenerateNewDayTask)));
	}

	/// <summary>
	/// Handles one object per call. With 2 objects, calls 1 and 2 each generate one object's tasks,
	/// and call 3 clears the list, which ends IsGeneratingNewDayTasks, and sends
	/// AfterGeneratingNewDayTasks to every registered object at once. Update only calls this while
	/// the list is non-empty, so with no registered objects the after-phase does not run.
	/// </summary>
	private void GenerateNewDayTaskCycle()
	{
		if(generateNewDayTasksIndex >= generateNewDayTasks.Count)
		{
			generateNewDayTasks.Clear();
			generateNewDayTasksIndex = 0;

			List<ObjectData> afterObjects = ListPool<ObjectData>.GetList();
			afterObjects.AddRange(m.CycleObjects().Where(obj => obj.IsRegisteredForEvent(Events.AfterGeneratingNewDayTasks)));
			foreach(ObjectData afterObject in afterObjects)
			{
				// Each object's failure is logged on its own, so the remaining objects still get
				// the event.
				try
				{
					afterObject.Do(Events.AfterGeneratingNewDayTasks);
				}
				catch(Exception e)
				{
					if(afterObject == null)
					{
						Debug.LogException(new Exception("Error doing AfterGeneratingNewDayTasks for object: null", e));
					}
					else
					{
						Debug.LogException(new Exception("Error doing AfterGeneratingNewDayTasks for object: {0}".Insert(afterObject.name), e));
					}
				}
			}
			afterObjects.ReturnToListPool();
			return;
		}

		ObjectData current = null;
		try
		{
			current = generateNewDayTasks[generateNewDayTasksIndex];
			current.Do(Events.GenerateNewDayTask);
		}
		catch(Exception e)
		{
			if(current == null)
			{
				Debug.LogException(new Exception("Error doing GenerateNewDayTask for object: null", e));
			}
			else
			{
				Debug.LogException(new Exception("Error doing GenerateNewDayTask for object: {0}".Insert(current.name), e));
			}
		}
		// Advances even when the object threw, so a failing object is skipped and not retried.
		generateNewDayTasksIndex++;
	}

	private bool IsGeneratingNewDayTasks()
	{
		return generateNewDayTasks.Count > 0;
	}

	/// <summary>
	/// Reached through Task.Remove, which has already released any taskfinder; Recycle hands the
	/// task's access list back to the pool.
	/// </summary>
	private void UnregisterTask(Task task)
	{
		task.Recycle();
		tasksByTag[task.taskfinderTag].Remove(task);
		tasksByObjectUIDAndTaskId[task.parent.uid].Remove(task.taskId);
		totalTasks--;

		if(m.assignedToGameUI)
		{
			SingletonPrefab<Backbone>.instance.worldUI.taskBubbleManager.Unassign(task);
		}
	}

	public void RemoveAllTasksAssociatedWithObject(ObjectData o)
	{
		// Loops over a copy because each Remove unregisters its task from this same dictionary.
		foreach(Task task in new List<Task>(tasksByObjectUIDAndTaskId[o.uid].Values))
		{
			task.Remove();
		}
	}

	public void MarkTaskComplete(ObjectData parent, string taskId)
	{
		Task task = GetTask(parent, taskId);
		if(task != null)
		{
			task.Remove();
		}
	}

	/// <summary>
	/// Does nothing while new-day tasks are being generated. It collects unassigned tasks for each
	/// tag whose priority for o is at least 1; staff only get tasks whose parent is in their zone,
	/// while a taskfinder without staff has no zone filter. A job is created only if there is a
	/// candidate and o has no job in flight.
	/// </summary>
	public void GetTaskForTaskFinder(ObjectData o)
	{
		if(IsGeneratingNewDayTasks()) return;

		List<Task> applicableTasks = new List<Task>(totalTasks / 2);
		foreach(string tag in o.taskfinder.GetTags())
		{
			if(o.Get<string,int>(Events.GetTaskPriority, tag) >= 1)
			{
				foreach(Task t in tasksByTag[tag])
				{
					if(t.NobodyAssigned() && (o.staff == null || o.staff.GetZone().Contains(t.parent)))
					{
						applicableTasks.Add(t);
					}
				}
			}
		}

		if(applicableTasks.Count > 0 && !alreadySearchingFor.Contains(o))
		{
			if(o.staff != null && o.staff.IsZoned())
			{
				zonedTaskAssignJobs.Add(new TaskAssignJob(o, applicableTasks));
			}
			else
			{
				taskAssignJobs.Add(new TaskAssignJob(o, applicableTasks));
			}
			alreadySearchingFor.Add(o);
		}
	}

	/// <summary>
	/// If a pass is running, asks for another pass after it; otherwise starts one now.
	/// </summary>
	internal void UpdateTaskAccessibility()
	{
		if(updateTasks)
		{
			updateTasksAgain = true;
		}
		else
		{
			SetupTaskUpdate();
		}
	}

	/// <summary>
	/// Returns null when the parent has no task with that id.
	/// </summary>
	public Task GetTask(ObjectData parent, string taskId)
	{
		Task task = null;
		tasksByObjectUIDAndTaskId[parent.uid].TryGetValue(taskId, out task);
		return task;
	}

	/// <summary>
	/// Orders comparers by hasAccess, then task priority, then object priority, and finally by
	/// distanceAway ascending, so the nearest task wins among equals.
	/// </summary>
	static System.Comparison<TaskComparer> standardSort = (a,b) =>
	{
		int c = a.hasAccess.CompareToTrueFirst(b.hasAccess);
		if(c != 0) return c;
		int d = a.GetTaskPriority().CompareToHighestFirst(b.GetTaskPriority());
		if(d != 0) return d;
		int e = a.GetObjectPriority().CompareToHighestFirst(b.GetObjectPriority());
		if(e != 0) return e;
		return a.distanceAway.CompareTo(b.distanceAway);
	};
	
	/// <summary>
	/// Equality uses parent, taskId, tag, eventId and item; skillNumber, scale and the assignment
	/// state are left out, so RegisterTask can match a new instance to an existing task.
	/// </summary>
	public class Task
	{
		/// <summary>
		/// Written only by CheckAtLeastOneStaffAccesses and read by IsPrevented.
		/// </summary>
		private bool accessible;
		public string taskId { get; private set; }
		public string taskfinderTag { get; private set; }
		public ObjectData parent { get; private set; }
		public ObjectData currentTaskfinder { get; private set; }
		public string eventId { get; private set; }
		public string item { get; private set; }
		public bool isAlive { get; private set; }
		public List<CoordAccess> accessCoords { get; private set; }
		public float scale{ get; private set; }
		public int skillNumber {get; set;}
		public bool isPrioritised {get; set;}
		public char accessChar {get; set;}
		public string prevented;

		private bool itemCannotBeAccessed;
		private bool itemNotInAquarium;

		public Task(ObjectData parent, string taskId, string taskfinderTag, string eventId, string item = null, int skillNumber = 0, float scale = 1f, char accessChar = 'c')
		{
			this.parent = parent;
			this.taskId = taskId;
			this.taskfinderTag = taskfinderTag;
			this.eventId = eventId;
			this.item = item;
			this.scale = scale;
			this.skillNumber = skillNumber;
			this.accessChar = accessChar;

			isAlive = true;
		}

		public override string ToString()
		{
			return "Task tag: {0}, id:{1}, parent:{2}, eventId:{3}, item:{4}".Insert(taskfinderTag, taskId, parent.name, eventId, item);
		}

		public int GetObjectPriority()
		{
			if(!isPrioritised) return 0;
			return 1;
		}

        public override bool Equals(object obj)
        {
            Task other = obj as Task;
            if(other == null) return false;
            return this.parent == other.parent && this.taskId == other.taskId && this.taskfinderTag == other.taskfinderTag && this.eventId == other.eventId && this.item == other.item;
        }

        /// <summary>
        /// Mixes the same fields Equals compares; a null item multiplies by -57 instead of adding a
        /// hash, so tasks that differ only in having an item hash apart.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + parent.uid;
            hash = hash * 23 + taskId.GetHashCode();
            hash = hash * 23 + taskfinderTag.GetHashCode();
            hash = hash * 23 + eventId.GetHashCode();
            if(item == null)
            {
                hash = hash * -57;
            }
            else
            {
                hash = hash * 23 + item.GetHashCode();
            }
            return hash;
        }

		/// <summary>
		/// The first taskfinder keeps the task; any later attempt only logs a warning.
		/// </summary>
		internal void AssignTaskfinder(ObjectData o)
		{
			if(currentTaskfinder == null)
			{
				currentTaskfinder = o;
			}
			else
			{
				Debug.LogWarning("Warning: Tried to assign task {0} to {1} but it was already assigned to {2}.".Insert(this, o.name, currentTaskfinder.name));
			}
		}

		/// <summary>
		/// Clears the assignment only when the taskfinder's current task matches this pointer, so
		/// an outdated pointer cannot release a task held by a newer assignment.
		/// </summary>
		internal void Unassign(TaskfinderData.TaskPointer taskPointer)
		{
			if(currentTaskfinder.taskfinder.currentTask == taskPointer)
			{
				currentTaskfinder.taskfinder.RemoveTask(this);
				currentTaskfinder = null;
			}
			else
			{
				Debug.LogWarning("Warning: Tried to unassign task {0} but it was assigned to a different taskfinder {1}.".Insert(this, currentTaskfinder.name));
			}
		}

		public bool NobodyAssigned()
		{
			return currentTaskfinder == null;
		}

		/// <summary>
		/// Returns a localized reason or null. Item reasons come first: missing from the aquarium
		/// is reported before cannot be accessed, and both come before a general inaccessibility.
		/// </summary>
		public string IsPrevented()
		{
			if(item != null)
			{
				if(itemNotInAquarium)
				{
					return SS.Get("itemUnavailable", SS.Get(taskfinderTag), SS.Get(item));
				}
				else if(itemCannotBeAccessed)
				{
					return SS.Get("itemCannotBeAccessed", SS.Get(taskfinderTag), SS.Get(item));
				}
			}

			if(!accessible) return SS.Get("taskIsInaccessible");
			else return null;
		}

		public string GetNameOfTaskfinder()
		{
			if(currentTaskfinder == null) return null;
			return currentTaskfinder.name;
		}

		/// <summary>
		/// Releases the taskfinder before unregistering, then marks the task dead, so Update, jobs
		/// and comparers holding it skip it.
		/// </summary>
		internal void Remove()
		{
			if(currentTaskfinder != null)
			{
				currentTaskfinder.taskfinder.RemoveTask(this);
				currentTaskfinder = null;
			}
			parent.model.tasking.UnregisterTask(this);
			isAlive = false;
		}

		internal float GetProgress()
		{
			if(currentTaskfinder == null) return 0f;
			return currentTaskfinder.Get<float>(Events.GetTaskProgress);
		}

		/// <summary>
		/// Reuses one pooled list. Coordinates come from the parent's map, or from its host's map
		/// when the parent sits on a host and cannot be hosted on the floor. The height flag is the
		/// inverse of GetTaskIgnoreHeight, which defaults to false, so height is checked unless an
		/// object opts out.
		/// </summary>
		private void UpdateAccessibleCoords()
		{
			if(accessCoords == null)
			{
				accessCoords = ListPool<CoordAccess>.GetList();
			}
			else
			{
				accessCoords.Clear();
			}

			if(parent.hosting.CanBeHostedOnFloor() || parent.hosting.hostObject == null)
			{
				accessCoords.AddRange(parent.map.CycleAccessibleCoords(accessChar, !parent.GetWithDefault<char,bool>(Events.GetTaskIgnoreHeight, accessChar, false)));
			}
			else
			{
				ObjectData host = parent.hosting.hostObject;
				accessCoords.AddRange(host.map.CycleAccessibleCoords(accessChar, !host.GetWithDefault<char,bool>(Events.GetTaskIgnoreHeight, accessChar, false)));
			}
		}

		/// <summary>
		/// Both flags start true and are cleared as evidence is found. With no access coordinates,
		/// it only checks whether any in-world box holds the item, and itemCannotBeAccessed stays
		/// true.
		/// </summary>
		private void CheckItemAvailable()
		{
			if(item != null)
			{
				itemNotInAquarium = true;
				itemCannotBeAccessed = true;

				IEnumerable<ObjectData> boxes = parent.model.CycleObjectsByHasSpec("itemBox");

				if(accessCoords == null || accessCoords.Count == 0) // Special case for objects without any access coords - check all boxes in the aquarium
				{
					foreach(ObjectData box in boxes)
					{
						if(!box.inGameWorld) continue;

						if(ItemData.DoesHostHaveItem(box, item))
						{
							itemNotInAquarium = false;
							break;
						}
					}
				}
				else if(accessCoords != null)
				{
					// Stops at the first coordinate from which a box holding the item is
					// reachable. itemNotInAquarium is cleared by any box with the item, even one
					// that is not reachable; the inner break leaves the box loop and the check
					// below leaves the coordinate loop.
					foreach(CoordAccess coordAccess in accessCoords)
					{
						foreach(ObjectData box in boxes)
						{
							if(!box.inGameWorld) continue;

							if(ItemData.DoesHostHaveItem(box, item))
							{
								itemNotInAquarium = false;
								if(box.Get<Coord,int,bool>(Events.IsAccessibleFrom, coordAccess.coord, coordAccess.height))
								{
									itemCannotBeAccessed = false;
									break;
								}
							}
						}
						if(!itemCannotBeAccessed)
						{
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the first in-world taskfinder as a sample and tries a path to each access
		/// coordinate until one succeeds. With no taskfinder in the world the task counts as
		/// accessible; with a taskfinder but no coordinates it stays inaccessible.
		/// </summary>
		private void CheckAtLeastOneStaffAccesses()
		{
			accessible = false;
			ObjectData o = parent.model.CycleObjects().FirstOrDefault(o1 => o1.taskfinder != null && o1.inGameWorld);
			if(o != null)
			{
				Coord taskfinderCoord = o.Get<Coord>(Events.GetPositionCoord);
				int taskfinderHeight = o.Get<int>(Events.GetPositionHeight);
				if(accessCoords != null)
				for(int i = 0; i < accessCoords.Count; i++)
				{
					CoordAccess coordAccess = accessCoords[i];
					CoordPath path = parent.model.pathfinding.GetPathBetween(taskfinderCoord, taskfinderHeight, coordAccess.coord, coordAccess.height, PathFinding.Parameters.None, Parameters.values.maxStaffPathfindRange);
					if(path != null)
					{
						accessible = true;
						break;
					}
				}
			}
			else
			{
				accessible = true;
			}
		}

		public bool IsItemNotAccessibleFromTask()
		{
			return itemNotInAquarium || itemCannotBeAccessed;
		}

		/// <summary>
		/// Order matters: both checks read the accessCoords that UpdateAccessibleCoords rebuilds
		/// first.
		/// </summary>
		internal void UpdateThings()
		{
			UpdateAccessibleCoords();
			CheckItemAvailable();
			CheckAtLeastOneStaffAccesses();
		}

		public void Recycle()
		{
			accessCoords.ReturnToListPool();
		}
	}

	/// <summary>
	/// Scores one task for one taskfinder. The constructor reads cheap data, DoPathfind tries one
	/// access coordinate per call, and Finish adjusts the final distance.
	/// </summary>
	public class TaskComparer
	{
		public bool hasAccess;
		public float distanceAway;
		public Task task;
		public bool hasItem;
		public string lastTaskTag;
		public int taskPriority;
		public int objectPriority;
		public bool itemAccessibleForThisStaff;

		private Coord coordOfTaskFinder;
		private int heightOfTaskFinder;
		private int pathfindCounter;

		public TaskComparer(Task t, ObjectData o)
		{
			task = t;
			distanceAway = float.MaxValue;
			hasAccess = false;

			// Since && binds tighter than ||, a task with no item is always accessible here;
			// otherwise the task must reach its item and the taskfinder must be allowed to use it.
			itemAccessibleForThisStaff = t.item == null || !t.IsItemNotAccessibleFromTask() && o.Get<string,bool>(Events.IsAllowedToUseItem, t.item);
			hasItem = t.item == null || ItemData.DoesHostHaveItemForTask(o, t.item);

			// Both early returns leave taskPriority at 0, which makes TaskAssignJob discard this
			// comparer without pathfinding.
			if(!itemAccessibleForThisStaff && !hasItem)
			{
				return;
			}

			if(!o.Get<string,int,bool>(Events.IsAllowedToDoSkillNumber, t.taskfinderTag, t.skillNumber))
			{
				taskPriority = 0;
				return;
			}

			lastTaskTag = o.taskfinder.lastTaskTag;
			taskPriority = o.Get<Dictionary<string,int>>(Events.GetTaskPriorities)[t.taskfinderTag];
			objectPriority = t.GetObjectPriority();
			coordOfTaskFinder = o.Get<Coord>(Events.GetPositionCoord);
			heightOfTaskFinder = o.Get<int>(Events.GetPositionHeight);
		}

		/// <summary>
		/// Tries one access coordinate per call and keeps the shortest distance found. With 3
		/// coordinates it returns false, false, then true; with none it returns true at once. An
		/// exception also returns true, so the job moves on with whatever access was found so far.
		/// </summary>
		public bool DoPathfind(Model m)
		{
			try
			{
				if(task.accessCoords == null || task.accessCoords.Count <= pathfindCounter) return true;
				CoordAccess coordAccess = task.accessCoords[pathfindCounter];
				CoordPath path = m.pathfinding.GetPathBetween(coordOfTaskFinder, heightOfTaskFinder, coordAccess.coord, coordAccess.height, PathFinding.Parameters.None, Parameters.values.maxStaffPathfindRange);
				if(path != null)
				{
					hasAccess = true;
					distanceAway = Mathf.Min(path.GetDistance(), distanceAway);
				}

				pathfindCounter++;

				if(pathfindCounter >= task.accessCoords.Count) return true;
				else return false;
			}
			catch(Exception e)
			{
				Debug.LogException(new Exception("Error in Tasking.DoTick.DoPathfind but we'll just skip this task and move on", e));
				return true;
			}
		}

		public int GetTaskPriority()
		{
			return taskPriority;
		}

		public int GetObjectPriority()
		{
			return objectPriority;
		}

		internal string GetRequiredItem()
		{
			return task.item;
		}

		internal string GetTaskTag()
		{
			return task.taskfinderTag;
		}

        public override string ToString()
        {
            return task.ToString() + ", has access = {0}, proximity = {1}, last task tag = {2}".Insert(hasAccess, distanceAway, lastTaskTag);
        }

		/// <summary>
		/// Applies only when the taskfinder already holds the item and a path was found. With a
		/// distance of 10, an add-on of 2 and a multiplier of 0.5, the result is (10 + 2) × 0.5 =
		/// 6, and a lower distance sorts earlier.
		/// </summary>
		internal void Finish()
		{
			if(hasItem && distanceAway < float.MaxValue)
			{
				distanceAway = (distanceAway + Parameters.values.taskfinderHasItemTaskDistanceAddOn) * Parameters.values.taskfinderHasItemTaskDistanceMultiplier;
			}
		}
	}

	/// <summary>
	/// Returns true from DoTick once finished. Each tick either takes the next task and runs its
	/// first pathfind step, continues pathfinding the current comparer, or, once every task has
	/// been taken, sorts the comparers and assigns one.
	/// </summary>
	public class TaskAssignJob
	{
		private List<TaskComparer> taskComparers;
		private List<Task> applicableTasks;
		private int taskCounter;
		private int comparerCounter;
		private Task task;
		public ObjectData taskfinderObject;

		public TaskAssignJob(ObjectData taskfinder, List<Task> applicableTasks)
		{
			this.applicableTasks = applicableTasks;
			taskfinderObject = taskfinder;
			taskComparers = new List<TaskComparer>(applicableTasks.Count);
		}

		public bool DoTick(Model m)
		{
			try
			{
				// comparerCounter catches up with the comparer count only after the newest
				// comparer has finished pathfinding, so comparers are pathfinded one at a time.
				if(taskComparers.Count <= comparerCounter)
				{
					if(taskCounter < applicableTasks.Count)
					{
						task = applicableTasks[taskCounter];
						taskCounter++;

						TaskComparer taskComparer = new TaskComparer(task, taskfinderObject);
						// Comparers with zero priority, or with no way to get the item, are
						// dropped before any pathfinding.
						if(taskComparer.taskPriority > 0 && (taskComparer.itemAccessibleForThisStaff || taskComparer.hasItem))
						{
							taskComparers.Add(taskComparer);
							if(taskComparer.DoPathfind(m))
							{
								taskComparer.Finish();
								comparerCounter++;
							}
						}
						return false;
					}
					else // Run end of task processing once all the tasks have been looped over
					{
						// Sort by access and if there's multiple with no access, sort by distance, then assign to the closest and continue.
						// this will ensure that when a better path on a new floor cycle is found for a task in the closest category of tasks that 
						// it won't keep getting the task simply by being a higher priority and therefore need no pathfinding. Also if a better
						// task is found, it will still be assigned.
						taskComparers.Sort(standardSort);

						// The taskfinder may have died during the ticks, and tasks may have died
						// or been taken by others, so each candidate is checked again before it is
						// assigned.
						if(taskfinderObject.isAlive)
						{
							for(int i = 0; i < taskComparers.Count; i++)
							{
								TaskComparer tc = taskComparers[i];
								if(tc.task.isAlive && tc.hasAccess && tc.task.NobodyAssigned())
								{
									taskfinderObject.taskfinder.AssignTask(tc.task);
									break;
								}
							}
						}
						return true;
					}
				}

				TaskComparer taskComparer2 = taskComparers[comparerCounter];
				if(taskComparer2.DoPathfind(m))
				{
					taskComparer2.Finish();
					comparerCounter++;
				}
				return false;
			}
			catch(Exception e)
			{
				Debug.LogException(new Exception("Error in Tasking.DoTick, but we carry on past this particular assignment so other staff can carry on.", e));
			}
			// After an exception the job counts as finished, so Update removes it and the
			// taskfinder can search again.
			return true;
		}
	}
}
