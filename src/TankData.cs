/*
 * Gives a tank object its behaviour by registering event handlers and query callbacks on o, then
 * answering them from the cached tank spec and from the water and air system pools the tank
 * belongs to. Hosted animals drive most of the work: attaching, detaching, loading and each new
 * day register or remove tank-level feeding, supplement and observation tasks. When a staff member
 * arrives, Feed and Observe turn that task into per-difficulty work times, and TaskFinished then
 * marks animals fed or observed and consumes the carried items. Init adds placement checks to the
 * hosting checks, and each one returns a localised refusal string or null. The sticker builder
 * reads the same pool values that the heated, chilled, filtered and lit tests compare against pool
 * volume.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Every handler acts on o and its hosted children, and most tank figures come from spec, which is
/// read from o's spec at registration and again on Create.
/// </summary>
public class TankData : ObjectDataChild
{
    /// <summary>
    /// Binds events to the private methods below; the getters registered here read spec, which is
    /// why spec is assigned at the end of registration.
    /// </summary>
    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.RegisterDo(this, Events.GenerateNewDayTask, GenerateNewDayTask);
        o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMeOrChild, ObjectAttachedToMeOrChild);
        o.RegisterDo<ObjectData>(this, Events.ObjectDetachedFromMeOrChild, ObjectDetachedFromMeOrChild);
        o.RegisterDo<ObjectData>(this, Events.Feed, Feed);
        o.RegisterDo<ObjectData>(this, Events.Observe, Observe);
        o.RegisterDo<string, ObjectData> (this, Events.TaskFinished, TaskFinished);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo<VisualObject>(this, Events.PostEditVisualObject, PostEditVisualObject);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);
        o.RegisterDo(this, Events.Remove, Remove);
        o.RegisterGet<int>(this, Events.GetVolume, GetVolume);
        o.RegisterGet<int>(this, Events.GetAirVolume, GetAirVolume);
        o.RegisterGet<int>(this, Events.GetAccessHeight, GetAccessHeight);
        o.RegisterGet<int>(this, Events.GetWaterHeightAdjustment, GetWaterHeightAdjustment);
        // Observation tasks are registered with access code 'v', so this answer lets them ignore
        // height; every other code keeps the height check.
        o.RegisterGet<char, bool>(this, Events.GetTaskIgnoreHeight, GetTaskIgnoreHeight);

        o.RegisterDo<List<PrestigeData>, ObjectData>(this, Events.AddPrestigeData, AddPrestigeData);

        // Cached here so getters such as GetVolume work even when they are queried before Create
        // runs.
        spec = o.GetSpec().tank;
    }

    private void Create()
    {
        spec = o.GetSpec().tank;
        
        // Every tank joins the water system. It gets an air node only when its spec has a positive
        // air volume, so the air pool lookups below allow for a null result.
        o.model.systemManager.CreateSystemNode(o);
        if (GetAirVolume() > 0)
        {
            o.model.systemManagerAir.CreateSystemNodeAir(o);
        }
    }

    void Init()
    {
        // Each check receives the child spec, the existing object when an animal is growing, and
        // the placement offset, and it can veto hosting by returning a message.
        o.hosting.OtherHostingChecks += CheckFull;
        // With care requirements disabled, tank depth is not enforced for deep-water animals.
        if (!AnimalStats.IsCareRequirementsDisabled())
        {
            o.hosting.OtherHostingChecks += CheckDeepTankOnly;
        }

        //Aquarium tank objects
        o.hosting.OtherHostingChecks += CheckOneCornerMounted;
        o.hosting.OtherHostingChecks += CheckCannotGoUnderwater;

        // Checks tied to optional content are added only when the model reports that content
        // present, so without it they never run.
        if (o.model.IsLandPresent())
            o.hosting.OtherHostingChecks += CheckLandFull;

        if (o.model.IsPerchPresent())
            o.hosting.OtherHostingChecks += CheckPerchFull;

        if (o.model.IsFreshwaterPresent())
            o.hosting.OtherHostingChecks += CheckSalinity;

		if (o.model.IsAbyssalPresent())
			o.hosting.OtherHostingChecks += CheckAbyssal;

        o.hosting.OtherHostingChecks += CheckFloatingCover;
    }

    void PostLoad()
    {
        // Fed and observation state is not kept as tasks across a load, so tasks are rebuilt from
        // the hosted animals.
        AddAllFeedingTasks();
    }

    void GenerateNewDayTask()
    {
        // Animals become hungry or due again each day, so the day's tasks are registered afresh.
        AddAllFeedingTasks();
    }

    void AddedToGameWorld()
    {        
        // Tasks are added first, because AddAllFeedingTasks does nothing until o is in the game
        // world.
        AddAllFeedingTasks();
        // RemovedFromGameWorld recorded the uids of the pumps, compressors and poster linked to
        // this tank when it was picked up. Each one that still exists and can connect is
        // reconnected here, and the list is cleared so a later placement does not reconnect them
        // again.
        if (nodesThatWereConnectedToUsBeforePickup.Count > 0)
        {
            try
            {
                foreach (int uid in nodesThatWereConnectedToUsBeforePickup)
                {
                    ObjectData node = o.model.GetObjectByUID(uid);
                    if (node != null && PipeConnectorTool.CanConnect(node, o))
                    {
                        node.Do(Events.ConnectTo, o);
                    }
                }
            }
            catch (System.Exception e)
            {
            }
            nodesThatWereConnectedToUsBeforePickup.Clear();
        }
    }

    /// <summary>
    /// Stores uids rather than objects, so anything deleted while the tank was carried is skipped
    /// by the null lookup in AddedToGameWorld.
    /// </summary>
    private List<int> nodesThatWereConnectedToUsBeforePickup = new List<int>();
    
    void ObjectAttachedToMeOrChild(ObjectData child)
    {
        // A new child may be a hungry group-fed animal, need a supplement, or be due observation.
        TryAddingFeedingTaskForChild(child);
        // The query is asked twice, with flag pairs (true, false) and then (false, true). The
        // first answer refreshes the water node and the second the air node, so one child can
        // update either system or both.
        if (child.Get<bool, bool, bool>(Events.AffectsSystemChemistry, true, false))
            o.model.systemManager.UpdateSystemNode(o);
        if (child.Get<bool, bool, bool>(Events.AffectsSystemChemistry, false, true))
            o.model.systemManagerAir.UpdateSystemNodeAir(o);
    }

    void ObjectDetachedFromMeOrChild(ObjectData child)
    {
        // Only group-fed animals own tank-level tasks. Each TryRemove call keeps its task while
        // another hosted animal still needs it.
        if (child.animal != null && child.animal.IsGroupFed())
        {
            TryRemoveFeedingTask(child.animal.GetFoodTask());
            TryRemoveSupplementTask();
            TryRemoveObservationTask();
        }
        if (child.Get<bool, bool, bool>(Events.AffectsSystemChemistry, true, false))
            o.model.systemManager.UpdateSystemNode(o);
        if (child.Get<bool, bool, bool>(Events.AffectsSystemChemistry, false, true))
            o.model.systemManagerAir.UpdateSystemNodeAir(o);
    }

    /// <summary>
    /// Plans a feeding visit without changing any animal: the carried food becomes work times per
    /// difficulty, and the feeding itself is applied later in TaskFinished.
    /// </summary>
    void Feed(ObjectData taskfinder)
    {
        if (taskfinder.taskfinder.currentTask == null)
        {
            UnityEngine.Debug.LogWarning("Warning: Taskfinder is feeding, but apparently has no task. This is not normal.");
            return;
        }
        string foodType = taskfinder.taskfinder.currentTask.task.item;
        int heldAmount = ItemData.GetItemCountOnHost(taskfinder, foodType);
        if (heldAmount <= 0)
        {
            // A staff member with none of the task's item cannot feed, so the task is released for
            // reassignment.
            UnityEngine.Debug.LogWarning("Warning: not holding any of task item. {0} holding {1} {2}. Trying to unassign.".Insert(taskfinder.name, foodType, heldAmount));
            taskfinder.taskfinder.TryUnassignTask();
            return;
        }

        AutoPrimitiveDictionary<int, int> timesByDifficulty = new AutoPrimitiveDictionary<int, int>();
        // Animals are visited in ascending integer health, so the least healthy are served first
        // when food runs short.
        IEnumerable<ObjectData> list = o.hosting.GetObjectsHostedOnMe().Where(ch => ch.animal != null).OrderBy(ch => ch.animal.GetIntHealth());
        foreach (ObjectData child in list)
        {
            if (child.animal != null)
            {
                if (foodType == "supplement")
                {
                    // Each animal due a supplement costs one unit and adds 180 to the bucket at
                    // its difficulty times 1.5. Mathf.RoundToInt rounds halves to the even
                    // integer, so difficulty 3 gives 4.5 and bucket 4, while difficulty 1 gives
                    // 1.5 and bucket 2.
                    if (child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement <= 0)
                    {
                        if (heldAmount < 1)
                            break;
                        timesByDifficulty[Mathf.RoundToInt(child.animal.GetDifficulty() * 1.5f)] += 180;
                        --heldAmount;
                    }
                }
                else if (!child.animal.fed && child.animal.GetFoodType() == foodType)
                {
                    // Each unfed animal eating this food adds 18 per unit to its difficulty
                    // bucket. With 10 held and three animals needing 4 each, the first two add 72
                    // each, leaving 2. The third needs at least that much, so it adds 36 and the
                    // loop stops.
                    int reqAmount = child.animal.GetFoodAmount();
                    if (heldAmount <= reqAmount)
                    {
                        timesByDifficulty[child.animal.GetDifficulty()] += heldAmount * 18;
                        break;
                    }
                    timesByDifficulty[child.animal.GetDifficulty()] += reqAmount * 18;
                    heldAmount -= reqAmount;
                }
            }
        }
        // No animal could use the carried food, so the task is stale and is released rather than
        // started.
        if (timesByDifficulty.Count == 0)
        {
            UnityEngine.Debug.LogWarning("Warning: timesByDifficulty is empty. {0} holding {1} {2}. Trying to unassign.".Insert(taskfinder.name, foodType, heldAmount));
            taskfinder.taskfinder.TryUnassignTask();
            return;
        }

        // The flag stays set until TaskFinished, and during that time AddPrestigeData can award
        // the spec's feeding bonus to watching guests.
        if (spec.bonusPrestigeWhileFeeding > 0)
            currentlyFeeding = true;
        // The "feeding" string and the food type are passed along with the buckets.
        // StartTaskSeparateDifficulties runs the work, and TaskFinished later receives the task
        // id.
        taskfinder.Do(Events.StartTaskSeparateDifficulties, FBXSpec.FeedAnimation, timesByDifficulty, "feeding", foodType);
    }

    void Observe(ObjectData taskfinder)
    {
        if (taskfinder.taskfinder.currentTask == null)
        {
            UnityEngine.Debug.LogWarning("Warning: Taskfinder is observing, but apparently has no task. This is not normal.");
            return;
        }

        // Each animal due observation adds 250 to the bucket given by the difficulty table,
        // indexed by its observation skill number and rounded.
        AutoPrimitiveDictionary<int, int> timesByDifficulty = new AutoPrimitiveDictionary<int, int>();
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null)
            {
                AnimalStats stats = child.animal.GetAnimalStats();
                if (stats.reqObservation != null && child.animal.daysUntilNextObservation <= 0)
                {
					timesByDifficulty[Mathf.RoundToInt(Parameters.values.difficultyByFeedSkill[stats.reqObservation.skillNumber])] += 250;
                }
            }
        }
        // No hosted animal is due observation, so the task is released instead of started.
        if (timesByDifficulty.Count == 0)
        {
            taskfinder.taskfinder.TryUnassignTask();
            return;
        }
        // The observation item is passed as the item. TaskFinished compares the task id against
        // that same value to choose its observation branch.
        taskfinder.Do(Events.StartTaskSeparateDifficulties, FBXSpec.ObserveAnimation, timesByDifficulty, "feeding", AnimalStats.ReqObservation.item);
    }

    void TaskFinished(string taskId, ObjectData taskfinder)
    {
        // For observation, every hosted animal that is due is marked observed, whatever the staff
        // member carries, and the task is then completed.
        if (taskId == AnimalStats.ReqObservation.item)
        {
            foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
            {
                if (child.animal != null && child.animal.GetAnimalStats().reqObservation != null && child.animal.daysUntilNextObservation <= 0)
                {
                    child.animal.SetObserved();
                }
            }
            o.model.tasking.MarkTaskComplete(o, taskId);
            return;
        }

        // For feeding, animals are visited in the same least-healthy-first order as in Feed. Now
        // they are actually marked fed, and only the amount handed out is consumed.
        string foodType = taskfinder.taskfinder.currentTask.task.item;
        int heldAmount = ItemData.GetItemCountOnHost(taskfinder, foodType);
        int consumedAmt = 0;

        int times = 0;
        // Cleared when food runs out before every due animal is served. The task is then left
        // registered, so someone returns with more.
        bool taskFinished = true;

        var scavengers = new List<ObjectData>();

        IEnumerable<ObjectData> list = o.hosting.GetObjectsHostedOnMe().Where(ch => ch.animal != null).OrderBy(ch => ch.animal.GetIntHealth());
        foreach (ObjectData child in list)
        {
            if (child.animal != null)
            {
                if (foodType == "supplement")
                {
                    // Each supplement costs one unit. When none is left, the remaining due animals
                    // keep the task open.
                    if (child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement <= 0)
                    {
                        if (heldAmount < 1)
                        {
                            heldAmount = 0;
                            taskFinished = false;
                            break;
                        }
                            
                        child.animal.SetFedSupplement();
                        --heldAmount;

                        ++consumedAmt;
                    }
                }
                else if (!child.animal.fed)
                {
                    // Unfed scavengers are set aside and not fed from the carried food.
                    if (child.Get<AnimalStats>(Events.GetAnimalStats).scavenger != null)
                    {
                        scavengers.Add(child);
                    }
                    else if (child.animal.GetFoodType() == foodType)
                    {
                        int reqAmount = child.animal.GetFoodAmount();
                        // A short ration partially feeds the animal with what remains and stops.
                        // With 5 held and two animals needing 3 each, the first gets 3 and the
                        // second SetFed(2), so 5 is consumed and the task stays open.
                        if (heldAmount < reqAmount)
                        {
                            child.animal.SetFed(heldAmount);
                            consumedAmt += heldAmount;
                            heldAmount = 0;
                            taskFinished = false;
                            break;
                        }
                        child.animal.SetFed(reqAmount);
                        // Only an animal given a full ration gets the FeedAtLocation event.
                        child.Do(Events.FeedAtLocation);
                        heldAmount -= reqAmount;

                        ++ times;
                        consumedAmt += reqAmount;
                    }
                }
            }
        }
        // Scavengers eat their full amount without using carried food, but only when at least one
        // animal got a full ration in this pass.
        if (times > 0)
        {
            foreach (ObjectData scav in scavengers)
            {
                scav.animal.SetFed(scav.animal.GetFoodAmount());
            }
        }
        // Only consumedAmt is removed, so any surplus stays with the staff member.
        ItemData.ConsumeItemOfTypeOnHost(taskfinder, foodType, consumedAmt);
        // Ends the watching-bonus window that Feed opened.
        if (spec.bonusPrestigeWhileFeeding > 0)
            currentlyFeeding = false;
        if (taskFinished)
            o.model.tasking.MarkTaskComplete(o, taskId);
    }

    public int GetVolume()
    {
        // Capacity compared against the summed sizeForCapacity of hosted animals in
        // HasSpaceForAdditionalGrowth.
        return spec.volume;
    }

    public int GetAirVolume()
    {
        // A positive value makes Create add an air system node.
        return spec.airVolume;
    }

    void AddAllFeedingTasks()
    {
        // A tank that is not in the game world gets no tasks; AddedToGameWorld calls this again
        // once it is placed.
        if (o.inGameWorld)
        {
            foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
            {
                TryAddingFeedingTaskForChild(child);
            }
        }
    }

    /// <summary>
    /// Zero growth is always accepted, even if the tank is already over capacity. Otherwise the
    /// current total plus v must not exceed volume: with volume 100 and animals totalling 95, v = 5
    /// fits and v = 6 does not.
    /// </summary>
    internal bool HasSpaceForAdditionalGrowth(int v)
    {
        if (v == 0) return true;
        return GetSizeOfAllChildren() + v <= GetVolume();
    }

	/// <summary>
	/// Same rule against land capacity, which the spec works out from the model and the tank.
	/// </summary>
	internal bool HasLandForAdditionalGrowth(int v)
	{
		if (v == 0) return true;
		return GetLandUsageOfAllChildren() + v <= spec.GetLandCapacity(o.model, o);
	}

    /// <summary>
    /// Same rule against the spec's perch capacity for the model.
    /// </summary>
    internal bool HasPerchForAdditionalGrowth(int v)
    {
        if (v == 0) return true;
        return GetPerchUsageOfAllChildren() + v <= spec.GetPerchCapacity(o.model);
    }

    /// <summary>
    /// Counts animals only; other hosted objects add no size.
    /// </summary>
    int GetSizeOfAllChildren()
    {
        int size = 0;
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null)
            {
                size += child.animal.sizeForCapacity;
            }
        }
        return size;
    }

    /// <summary>
    /// Unlike the size total, this counts every hosted child whose stats have occupiesLand, whether
    /// or not it is an animal.
    /// </summary>
    public int GetLandUsageOfAllChildren()
    {
        return o.hosting.GetObjectsHostedOnMe().Sum(child => child.GetFromStats(stats => stats.occupiesLand != null ? stats.occupiesLand.value : 0));
    }

    int GetPerchUsageOfAllChildren()
    {
        return o.hosting.GetObjectsHostedOnMe().Sum(child => child.GetFromStats(stats => stats.occupiesPerch != null ? stats.occupiesPerch.value : 0));
    }

    void TryAddingFeedingTaskForChild(ObjectData child)
    {
        // With care requirements disabled, no feeding, supplement or observation task is ever
        // registered.
        if (AnimalStats.IsCareRequirementsDisabled()) return;
        // Group-fed animals share one tank task keyed by their food task id, and its item is the
        // food type that Feed later looks up on the staff member.
        if (child.animal != null && child.animal.IsGroupFed() && !child.animal.fed &&  child.animal.GetAnimalStats().eats != null)
        {
            o.model.tasking.RegisterTask(new Tasking.Task(o, child.animal.GetFoodTask(), "feeding", Events.Feed, child.animal.GetFoodType(), child.animal.GetSkillNumber(), 1f, 'c'));
        }
        // All supplement needs in the tank share the single "supplement" task id, which is also
        // the item Feed checks.
        if (child.animal != null && child.animal.IsGroupFed() && child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement <= 0)
        {
            o.model.tasking.RegisterTask(new Tasking.Task(o, "supplement", "feeding", Events.Feed, "supplement", child.animal.GetSkillNumber(), 1f, 'c'));
        }
        // Observation needs its optional content present. It is keyed and itemised by the
        // observation item and uses access code 'v'.
        if (o.model.IsObservationPresent() && child.animal != null && child.animal.GetAnimalStats().reqObservation != null && child.animal.daysUntilNextObservation <= 0)
        {
            o.model.tasking.RegisterTask(new Tasking.Task(o, AnimalStats.ReqObservation.item, "feeding", Events.Observe, AnimalStats.ReqObservation.item, child.animal.GetAnimalStats().reqObservation.skillNumber, 1f, 'v'));
        }


    }

    /// <summary>
    /// The shared supplement task is removed only when no hosted group-fed animal is still due one.
    /// </summary>
    public void TryRemoveSupplementTask()
    {
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null && child.animal.IsGroupFed() && child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement <= 0)
            {
                return;
            }
        }
        Tasking.Task emptyTask = o.model.tasking.GetTask(o, "supplement");
        if (emptyTask != null)
        {
            Debug.Log("Removed task: " + emptyTask);
            emptyTask.Remove();
        }
    }

    /// <summary>
    /// The mirror of the observation registration: no task exists without the content, and the task
    /// is kept while any animal is due.
    /// </summary>
    public void TryRemoveObservationTask()
    {
        if (!o.model.IsObservationPresent())
            return;
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null && child.animal.GetAnimalStats().reqObservation != null && child.animal.daysUntilNextObservation <= 0)
            {
                return;
            }
        }
        Tasking.Task emptyTask = o.model.tasking.GetTask(o, AnimalStats.ReqObservation.item);
        if (emptyTask != null)
        {
            Debug.Log("Removed task: " + emptyTask);
            emptyTask.Remove();
        }
    }

    /// <summary>
    /// foodType is compared with GetFoodTask, the id the feeding task was registered under, so the
    /// task survives while another unfed group-fed animal uses it.
    /// </summary>
    public void TryRemoveFeedingTask(string foodType)
    {
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null && child.animal.IsGroupFed() && child.animal.GetFoodTask() == foodType && !child.animal.fed)
            {
                return;
            }
        }
        Tasking.Task emptyTask = o.model.tasking.GetTask(o, foodType);
        if (emptyTask != null)
        {
            Debug.Log("Removed task: " + emptyTask);
            emptyTask.Remove();
        }
    }

    /// <summary>
    /// True as soon as any guest that is not hosted on another object can path to an accessible 'c'
    /// coordinate of a hosted child with both immobile and chemistry parts. The path must avoid
    /// staff areas and stay within the staff pathfinding range. The worst case is guests times such
    /// children times coordinates path searches.
    /// </summary>
    internal bool GuestCanAccess()
    {
        foreach (ObjectData guest in o.model.CycleObjectsByHasSpec("guest"))
        {
            if (guest.hosting.hostObject != null)
            {
                continue;
            }
            foreach (ObjectData potCritter in o.hosting.GetObjectsHostedOnMe())
            {
                if (potCritter.immobile == null)
                {
                    continue;
                }
                if (potCritter.chemistry == null)
                {
                    continue;
                }
                foreach (CoordAccess pathTo in potCritter.map.CycleAccessibleCoords('c', true))
                {
                    if (o.model.pathfinding.GetPathBetween(guest.Get<Coord>(Events.GetPositionCoord), guest.Get<int>(Events.GetPositionHeight), pathTo.coord, pathTo.height, PathFinding.Parameters.AvoidStaffAreas, Parameters.values.maxStaffPathfindRange) != null)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// When existingObject is set, an animal is growing and its current sizeForCapacity is tested.
    /// Otherwise a newcomer's starting size from its spec is tested. With node volume 50 and
    /// biosize 45, size 5 passes and size 6 gives the full message. Objects that are not animals
    /// always pass.
    /// </summary>
    string CheckFull(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        SystemNode node = o.model.systemManager.GetNode(o);
        int modifiedSize;
        if (existingObject != null) //growing
        {
            if (existingObject.animal == null)
                return null;
            modifiedSize = existingObject.animal.sizeForCapacity;
        }
        else //moving in or out
        {
            if (childSpec.animal == null)
                return null;
            modifiedSize = childSpec.animal.startingSizeForCapacity;
        }
        if (node.volume < modifiedSize + node.biosize)
            return SS.Get("tankIsFull");
        return null;
    }

    /// <summary>
    /// Objects without a salinity rule always pass.
    /// </summary>
    string CheckSalinity(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        if (childSpec.salinity == null)
            return null;

        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        string poolType = pool.waterType;

        // The second argument is false in this call.
        if (childSpec.salinity.CanGoIn(poolType, false))
            return null;

        // A refusal comes only when some occupant exclusively needs the current water type,
        // because that type then cannot be changed for the newcomer. The message key falls back to
        // "saltwater" when the pool has no water type.
        if (pool.ContainsAnyWhichExclusivelyNeedWaterType(poolType))
            return SS.Get("tankSalinityCheck" + (poolType ?? "saltwater"));

        return null; //we're assuming that if you exclusively need a different water type, you'll be able to change the water.
    }

    /// <summary>
    /// Floating-cover and surface-breaking animals are refused at offsets whose tank map code, read
    /// at the tank's current angle, is one of the surface-blocking codes.
    /// </summary>
    string CheckFloatingCover(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        var stats = childSpec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
        if (stats != null && (stats.isFloatingCover != null || stats.breaksSurface != null))
        {
            if (o.GetSpec().map.IsCoordAnyOfTheseCodes(offset, o.Get<int>(Events.GetAngle), MapSpec.BlocksSurfaceBreakers))
            {
                return SS.Get("invalidLocation");
            }
        }
        return null;
    }

    /// <summary>
    /// The animal's depth rule judges the tank depth, also given the growing object and the spec.
    /// </summary>
    string CheckDeepTankOnly(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        var stats = childSpec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
        if (stats != null && stats.deepTankOnly != null && !stats.deepTankOnly.IsQualifyingDepth(spec.depth, existingObject, childSpec))
        {
            return SS.Get("deepTankOnly");
        }
        return null;
    }

    /// <summary>
    /// A tank holds at most one corner-mounted child, so a second one is refused.
    /// </summary>
    string CheckOneCornerMounted(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        if (childSpec.cornerMounted != null)
        {
            if (o.hosting.GetObjectsHostedOnMe().FirstOrDefault(child => child.cornerMounted != null) != null)
            {
                return SS.Get("alreadyHasCornerMountedEquipment");
            }
        }
        return null;
    }

    void RemovedFromGameWorld()
    {
        // Tasks go first because the tank cannot be serviced while it is out of the world.
        o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
        try
        {
            // The pool memberships are read before RemoveLines and the disconnect calls below.
            // After those calls the pumps, compressors and poster linked to this tank could no
            // longer be found for AddedToGameWorld to reconnect.
            nodesThatWereConnectedToUsBeforePickup.Clear();
            SystemPool pool1 = o.model.systemManager.GetPoolByNodeObject(o);
            if (pool1 != null)
            {
                foreach (SystemNode node in pool1.nodeObjects)
                {
                    if (node.mainObject.pump != null)
                    {
                        nodesThatWereConnectedToUsBeforePickup.Add(node.mainObject.uid);
                    }
                }
            }
            SystemPoolAir pool2 = o.model.systemManagerAir.GetPoolByNodeObject(o);
            if (pool2 != null)
            {
                foreach (SystemNodeAir node in pool2.nodeObjects)
                {
                    if (node.mainObject.compressor != null)
                    {
                        nodesThatWereConnectedToUsBeforePickup.Add(node.mainObject.uid);
                    }
                }
            }
            int poster;
            // A poster uid of zero is treated as no poster.
            if (PosterData.GetPosterByTank(o.model).TryGetValue(o.uid, out poster) && poster != 0)
            {
                ObjectData node = o.model.GetObjectByUID(poster);
                if (node != null)
                {
                    nodesThatWereConnectedToUsBeforePickup.Add(poster);
                }
            }
        }
        catch (System.Exception e)
        {
        }
        o.model.systemManager.RemoveLines(o);
        o.model.systemManager.SystemNodeDisconnectedFromEverything(o);

        o.model.systemManagerAir.RemoveLines(o);
        o.model.systemManagerAir.SystemNodeAirDisconnectedFromEverything(o);
    }

    void Remove()
    {
        // Deletes the water system node that Create made.
        o.model.systemManager.RemoveSystemNode(o);
    }

    internal bool IsPlatformAdjacent()
    {
        return o.map.IsAccessCoord();
    }
    
    /// <summary>
    /// Breadth-first search from o's access coordinates across non-diagonal neighbours whose lowest
    /// height levels SectorMap.IsHeightsAdjacent accepts as adjacent. It returns true once any
    /// reached coordinate has lowest level 0. The visited set stops repeat visits so the search
    /// ends, and both pooled collections are returned on every exit.
    /// </summary>
    internal bool IsAccessibleToFloor()
    {
        var hs = HashSetPool<Coord>.GetHashSet();
        var q = QueuePool<Coord>.GetQueue();
        foreach (CoordAccess cacc in o.map.CycleAccessCoords())
        {
            hs.Add(cacc.coord);
            q.Enqueue(cacc.coord);
        }
        while (q.Count > 0)
        {
            Coord c = q.Dequeue();
            int cl = o.model.GetLowestHeightLevel(c);
            if (cl == 0)
            {
                hs.ReturnToHashSetPool();
                q.ReturnToQueuePool();
                return true;
            }
            foreach (Coord na in c.NonDiagonalAdjacents())
            {
                if (!hs.Contains(na) && SectorMap.IsHeightsAdjacent(cl, o.model.GetLowestHeightLevel(na)))
                {
                    hs.Add(na);
                    q.Enqueue(na);
                }
            }
        }
        hs.ReturnToHashSetPool();
        q.ReturnToQueuePool();
        return false;
    }

    int GetAccessHeight()
    {
        return spec.GetAccessHeight();
    }

    int GetWaterHeightAdjustment()
    {
        return spec.waterHeightAdjustment;
    }

    public int GetLighting()
    {
        // Light provided to the tank's water node, which is compared with the strongest animal
        // need in IsSufficientlyLit.
        return o.model.systemManager.GetNode(o).light;
    }

    /// <summary>
    /// A positive heatChill means heating and a negative one chilling. Either is sufficient when
    /// its size reaches pool volume, so a 200-volume pool needs heatChill of at least 200 to count
    /// as heated and at most -200 to count as chilled.
    /// </summary>
    public bool IsSufficientlyHeated()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        return pool.heatChill >= pool.volume;
    }

    /// <summary>
    /// The fraction of the heating target reached: heatChill 150 in a 200-volume pool gives 0.75.
    /// </summary>
    public float GetHeatingPercentage()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        return pool.heatChill / (float)pool.volume;
    }

    public bool IsSufficientlyChilled()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        return -pool.heatChill >= pool.volume;
    }

    public float GetChillingPercentage()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        // The sign is flipped, so chilling reads as a positive fraction.
        return -pool.heatChill / (float)pool.volume;
    }

    public float GetAirConditioningPercentage()
    {
        SystemPoolAir pool = o.model.systemManagerAir.GetPoolByNodeObject(o);
        // A tank without an air pool reports 0.
        return pool == null ? 0 : -pool.airHeatChill / (float)pool.airVolume; ;
    }

    /// <summary>
    /// Pool quality is rounded before comparison, with halves going to the even integer. So 79.5
    /// becomes 80 and meets a requirement of 80.
    /// </summary>
    internal bool IsSufficientlyFiltered()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null && Mathf.RoundToInt(pool.currentWaterQuality) < child.animal.GetRequiredWaterQuality())
                return false;
        }
        return true;
    }

    internal bool IsSufficientlyLit()
    {
        return GetLighting() >= HighestLightingReq();
    }

    internal int HighestWQReq()
    {
        // Starts at 0, so a tank without animals requires nothing.
        int wq = 0;
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null)
                wq = Mathf.Max(child.animal.GetRequiredWaterQuality(), wq);
        }
        return wq;
    }

    internal int HighestLightingReq()
    {
        // Animals without a light need add nothing, so 0 means no requirement.
        int light = 0;
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null)
            {
                AnimalStats stats = child.animal.GetAnimalStats();
                if (stats.light != null)
                    light = Mathf.Max(stats.light.value, light);
            }
        }
        return light;
    }

    /// <summary>
    /// A negative phPower means acidic and a positive one alkaline. Each is met when its size
    /// reaches pool volume.
    /// </summary>
    public bool IsSufficientlyAcidic()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        return -pool.phPower >= pool.volume;
    }

    internal bool IsSufficientlyAirConditioned()
    {
        // This passes when the air-conditioning content is absent or the tank has no air pool.
        if (!o.model.IsAirConditioningPresent()) return true;
        SystemPoolAir pool = o.model.systemManagerAir.GetPoolByNodeObject(o);
        return pool == null || -pool.airHeatChill >= pool.airVolume;
    }

    public bool IsSufficientlyAlkaline()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        return pool.phPower >= pool.volume;
    }

    /// <summary>
    /// Each map coordinate drawn with a tile of nonzero lightAngle yields {m, 0, n, lightAngle},
    /// one entry per coordinate.
    /// </summary>
    internal float[][] GetPositionsOfLights()
    {
        List<float[]> lights = new List<float[]> ();

        foreach (char key in o.GetSpec().fbx.tileFbx.Keys)
        {
            FBXSpec.TileFBX.Tile tr = o.GetSpec().fbx.tileFbx[key];
            if (tr.lightAngle != 0)
            {
                foreach (Coord c in o.GetSpec().map.CycleCoords(0, key))
                {
                    lights.Add(new float[] { c.m, 0, c.n, tr.lightAngle });
                }
            }
        }
        return lights.ToArray();
    }

    /// <summary>
    /// Builds the info-bubble stickers. Each sticker has a key, an optional value text, a localised
    /// tooltip and an ordering number. Most value texts take one colour when the requirement is met
    /// and another when it is not.
    /// </summary>
    List<StickerData> GetStickers()
    {
        List<StickerData> list = new List<StickerData>();

        var node = o.model.systemManager.GetNode(o);
        var pool = node.systemPool;

        var poolAir = o.model.systemManagerAir.GetPoolByNodeObject(o);
        // Air stickers appear only for tanks in an air pool.
        if (poolAir != null)
        {
            if (spec.airVolume > 0)
                list.Add(new StickerData("airVolume", spec.airVolume, SS.Get("airVolumeSticker"), 10f));
            // The air-conditioning sticker appears when the pool is being chilled or an occupant
            // requires conditioning. It always counts as met when care requirements are disabled.
            if (poolAir.airHeatChill < 0 || AtLeastOneAirConditioned())
            {
                bool check = -poolAir.airHeatChill >= poolAir.airVolume || AnimalStats.IsCareRequirementsDisabled();
                list.Add(new StickerData("airConditioning", GetAirConditioningXofY().SetColor(check ? "9DE8B0FF" : "FF614CFF"), SS.Get("airConditioningSticker") + (check ? string.Empty : "\n" + SS.Get("airConditioningStickerNotMet").ColoriseText("FF614CFF")), 14f, 0));
            }
        }

        // Shows the node's biosize against tank volume, the same figures CheckFull compares.
        list.Add(new StickerData("size", "{0}/{1}".Insert(node.biosize, GetVolume()), SS.Get("volumeSticker"), 4f, 0));

        // All water-care stickers are skipped when care requirements are disabled.
        if (!AnimalStats.IsCareRequirementsDisabled())
        {
            int hwq = HighestWQReq();
            // With no animal requirement, the plain quality percentage is shown. Otherwise it
            // shows quality against the highest requirement, coloured by comparison, and adds an
            // unmet note when any animal's rounded requirement is not reached.
            list.Add(new StickerData("water", hwq == 0 ? pool.currentWaterQuality + "%" : "{0}/{1}%".Insert(pool.currentWaterQuality, hwq).ColoriseText(pool.currentWaterQuality >= hwq ? "9DE8B0FF" : "FF614CFF"), SS.Get("waterQualitySticker", Utility.ColoriseText(AnimalStats.WaterQuality.WaterQualityColor, hwq + "%")) + (IsSufficientlyFiltered() ? string.Empty : "\n" + SS.Get("waterQualityStickerNotMet").ColoriseText("FF614CFF")), 6f, 0));

            list.Add(new StickerData("midwater", spec.depth, SS.Get("deepTankSticker", spec.depth), 5f));
            // Each filtration kind is handed to ChemistrySpec.FilterSticker with its own order
            // number from 7 to 10.
            ChemistrySpec.FilterSticker(list, "mechanical", pool.mechanical, 7);
            ChemistrySpec.FilterSticker(list, "skimming", pool.skimming, 8);
            ChemistrySpec.FilterSticker(list, "nitrateReacting", pool.nitrateReacting, 9);
            ChemistrySpec.FilterSticker(list, "uvSterilising", pool.uvSterilising, 10);

            // The heating sticker is shown when the pool is heated or any occupant is tropical,
            // and it counts as met at heatChill of at least pool volume.
            if (pool.heatChill > 0 || AtLeastOneTropical())
            {
                bool check = pool.heatChill >= pool.volume;
                list.Add(new StickerData("heating", GetHeatingXofY().SetColor(check ? "9DE8B0FF" : "FF614CFF"), SS.Get("heatingSticker") + (check ? string.Empty : "\n" + SS.Get("tropicalStickerNotMet").ColoriseText("FF614CFF")), 11f, 0));
            }

            // Tells which chilling levels the occupants need. Both superchilled flags are cleared
            // when that content is absent, so only the first branch below can then apply.
            GatherColdwaterReq(out bool reqColdwater, out bool reqSuperchilled, out bool reqColdwaterOrSuperchilled);
            if (pool.heatChill < 0 || reqColdwater || reqSuperchilled || reqColdwaterOrSuperchilled)
            {
                // Without superchilled content there is one chilling level, met at pool volume.
                if (!o.model.IsSuperchilledPresent())
                {
                    bool check = -pool.heatChill >= pool.volume;
                    list.Add(new StickerData("chilling", GetChillingXofY().SetColor(check ? "9DE8B0FF" : "FF614CFF"), SS.Get("chillingSticker") + (check ? string.Empty : "\n" + SS.Get("coldwaterStickerNotMet").ColoriseText("FF614CFF")), 11f, 0)); ;
                }
                else if (reqSuperchilled)
                {
                    // Superchilled occupants need chilling of at least twice the volume, shown
                    // against that doubled target.
                    bool check = -pool.heatChill >= 2 * pool.volume;
                    list.Add(new StickerData("superchilled", GetSuperchilledXofY(pool).SetColor(check ? "9DE8B0FF" : "FF614CFF"), SS.Get("superchilledSticker") + (check ? string.Empty : "\n" + SS.Get("superchilledStickerNotMet").ColoriseText("FF614CFF")), 11f, 0));
                }
                else if (reqColdwater)
                {
                    // Coldwater-only occupants need chilling from the pool volume up to, but not
                    // including, twice the volume. With volume 100, heatChill -150 is met, and
                    // -250 is too cold and is shown on the doubled scale.
                    bool check1 = -pool.heatChill >= pool.volume && -pool.heatChill < 2 * pool.volume;
                    bool check = -pool.heatChill > 2 * pool.volume;
                    list.Add(new StickerData("chilling", check ? GetSuperchilledXofY(pool).SetColor(check1 ? "9DE8B0FF" : "FF614CFF") : GetChillingXofY().SetColor(check1 ? "9DE8B0FF" : "FF614CFF"), SS.Get("coldwaterSticker") + (check1 ? string.Empty : "\n" + SS.Get("coldwaterStickerNotMet").ColoriseText("FF614CFF")), 11f, 0));
                }
                else
                {
                    // Occupants that accept either level are met from the pool volume upward.
                    // Reaching twice the volume switches the key and scale to superchilled.
                    bool check1 = -pool.heatChill >= pool.volume;
                    bool check2 = -pool.heatChill >= 2 * pool.volume;
                    list.Add(new StickerData(check2 ? "superchilled" : "chilling", check2 ? GetSuperchilledXofY(pool).SetColor(check1 ? "9DE8B0FF" : "FF614CFF") : GetChillingXofY().SetColor(check1 ? "9DE8B0FF" : "FF614CFF"), SS.Get("chillingSticker") + (check1 ? string.Empty : "\n" + SS.Get("coldwaterStickerNotMet").ColoriseText("FF614CFF")), 11f, 0));
                }
            }
            if (node.light != 0)
            {
                list.Add(new StickerData("light", node.light, SS.Get("provideLightSticker"), 13f));
            }

            // Aquascaping stickers take consecutive order numbers from 15, one per dataset whose
            // content is present.
            int order = 15;

            foreach (var dataSet in InfoBubbleComponents.Type.aquascapingDataSets)
            {
                if (o.model.IsDLCPresent(dataSet.dlc))
                {
                    AquascapingSticker(list, dataSet.type, dataSet.GetReq, dataSet.GetHowMany, order++);
                }
            }
        }

        // The land figure takes no colour below capacity, one colour at exactly capacity and
        // another above it, where an over-capacity note is added. The ice-floe note is added when
        // the spec has ice-floe land and the tank is not double air-conditioned.
        int lc = spec.GetLandCapacity(o.model, o);
        if (lc > 0)
        {
            int total = GetLandUsageOfAllChildren();
            list.Add(new StickerData("land", "{0}/{1}".Insert(total, lc).SetColor(total < lc ? null : (total == lc ? "9DE8B0FF" : "FF614CFF")), SS.Get("landBubbleTooltip", lc, total) + (spec.iceFloeLand > 0 && !SystemManagerAir.IsDoubleAC(o) ? SS.Get("iceLandStickerAddOn", spec.iceFloeLand) : string.Empty) + (total > lc ? ("\n" + SS.Get("occupiesLandStickerNotMet")).SetColor("FF614CFF") : string.Empty), 20f, 0));
        }

        int pc = spec.GetPerchCapacity(o.model);
        if (pc > 0)
        {
            int total = GetPerchUsageOfAllChildren();
            list.Add(new StickerData("perch", "{0}/{1}".Insert(total, pc), SS.Get("perchBubbleTooltip", pc, total), 20f, 0));
        }

        // The water-type sticker appears only when there is a water type and freshwater content is
        // present. Its tooltip key is built from the type name.
        string waterType = o.model.systemManager.GetWaterType(o);
        if (waterType != null && o.model.IsFreshwaterPresent())
        {
            list.Add(new StickerData(waterType, null, SS.Get(waterType + "TankSticker"), 15f, 0));

            if (!AnimalStats.IsCareRequirementsDisabled() && waterType != null && o.model.IsPhPresent())
            {
                // pH stickers apply to freshwater only. At zero phPower the tank is neutral. With
                // acidic power it stays labelled neutral until that power reaches pool volume, and
                // is then labelled acidic.
                if (waterType == "freshwater")
                {
                    if (pool.phPower == 0)
                    {
                        list.Add(new StickerData("neutral", null, SS.Get("neutralSticker"), 12f, 0));
                    }
                    else if (pool.phPower < 0)
                    {
                        if (-pool.phPower < pool.volume)
                        {
                            list.Add(new StickerData("neutral", GetAcidXofY(), SS.Get("neutralSticker") + "\n\n" + SS.Get("acidicExplanation"), 12f, 0));
                        }
                        else
                        {
                            list.Add(new StickerData("acidic", GetAcidXofY().SetColor("9DE8B0FF"), SS.Get("acidicSticker") + "\n\n" + SS.Get("acidicExplanation"), 12f, 0));
                        }
                    }
                }
            }
        }

        if (IsAbyssal())
        {
            // A broken-down abyssal tank shows "x" and an extra note, except when care
            // requirements are disabled.
            bool brokenDown = o.Get<bool>(Events.IsBrokenDown) && !AnimalStats.IsCareRequirementsDisabled();
            list.Add(new StickerData("abyssal", brokenDown ? "x".SetColor("FF614CFF") : null, SS.Get("abyssalSticker") + (brokenDown ? "\n\n" + SS.Get("abyssalStickerBrokenDown").SetColor("FF614CFF") : string.Empty), 14f, 0));
        }

        return list;
    }

    /// <summary>
    /// Twice the pool volume is the superchilled target, and heating is clamped to 0. heatChill
    /// -150 with volume 100 gives "150/200".
    /// </summary>
    static string GetSuperchilledXofY(SystemPool pool)
    {
        return "{0}/{1}".Insert(Mathf.Max(-pool.heatChill, 0), 2 * pool.volume);
    }
    internal string GetHeatingXofY()
    {
        SystemPool pool = o.model.systemManager.GetNode(o).systemPool;
        // Chilling is clamped to 0, so a chilled pool shows "0/volume".
        return "{0}/{1}".Insert(Mathf.Max(pool.heatChill, 0), pool.volume);
    }

    internal string GetChillingXofY()
    {
        SystemPool pool = o.model.systemManager.GetNode(o).systemPool;
        return "{0}/{1}".Insert(Mathf.Max(-pool.heatChill, 0), pool.volume);
    }

    internal string GetAirConditioningXofY()
    {
        SystemPoolAir pool = o.model.systemManagerAir.GetPoolByNodeObject(o);
        return pool == null ? "0/0" : "{0}/{1}".Insert(Mathf.Max(-pool.airHeatChill, 0), pool.airVolume);
    }
    internal string GetAcidXofY()
    {
        SystemPool pool = o.model.systemManager.GetNode(o).systemPool;
        return "{0}/{1}".Insert(Mathf.Max(-pool.phPower, 0), pool.volume);
    }

    /// <summary>
    /// Sorts occupants' coldwater rules into three flags: coldwater only, superchilled only, or
    /// either. A rule allowing neither sets no flag.
    /// </summary>
    void GatherColdwaterReq(out bool reqColdwater, out bool reqSuperchilled, out bool reqColdwaterOrSuperchilled)
    {
        reqColdwater = false;
        reqSuperchilled = false;
        reqColdwaterOrSuperchilled = false;

        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
            if (stats != null && stats.isColdwater != null)
            {
                if (stats.isColdwater.canLiveInColdwater && !stats.isColdwater.canLiveInSuperchilled)
                {
                    reqColdwater = true;
                }
                else if (!stats.isColdwater.canLiveInColdwater && stats.isColdwater.canLiveInSuperchilled)
                {
                    reqSuperchilled = true;
                }
                else if (stats.isColdwater.canLiveInColdwater && stats.isColdwater.canLiveInSuperchilled)
                {
                    reqColdwaterOrSuperchilled = true;
                }
            }
        }
        if (!o.model.IsSuperchilledPresent())
        {
            reqSuperchilled = false;
            reqColdwaterOrSuperchilled = false;
        }
    }

    bool AtLeastOneAirConditioned()
    {
        // With care requirements disabled, no occupant is considered to need conditioning.
        if (AnimalStats.IsCareRequirementsDisabled())
            return false;
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
            if (stats != null && stats.airConditioned != null)
            {
                return true;
            }
        }
        return false;
    }

    bool AtLeastOneTropical()
    {
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
            if (stats != null && stats.isTropical != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Satisfied when the counted supply reaches the summed requirement, so a tank where both are
    /// zero is satisfied.
    /// </summary>
    internal bool IsAquascapingSatisfied(System.Func<AnimalStats, ObjectData, int> GetReq, System.Func<AnimalStats, ObjectData, bool, int> GetHowMany)
    {
        int req, howMany;
        CountReqHowMany(o, GetReq, GetHowMany, out req, out howMany);
        return howMany >= req;
    }

    /// <summary>
    /// Adds the host's own supply with first set to true. Then every direct child, and every child
    /// hosted on those children, adds its requirement and supply, two levels deep only. tempSet
    /// records modified ids so that only the first object seen with each id is passed first = true.
    /// </summary>
    public static void CountReqHowMany(ObjectData hostObject, System.Func<AnimalStats, ObjectData, int> GetReq, System.Func<AnimalStats, ObjectData, bool, int> GetHowMany, out int req, out int howMany)
    {
        req = 0;
        howMany = 0;
        howMany += GetHowMany(hostObject.Get<AnimalStats>(Events.GetAnimalStats), hostObject, true);

        HashSet<string> tempSet = HashSetPool<string>.GetHashSet();

        foreach (ObjectData child in hostObject.hosting.GetObjectsHostedOnMe())
        {
            AddChildCounts(GetReq, GetHowMany, ref req, ref howMany, tempSet, child);
            if (child.hosting != null && child.hosting.HasChildren())
            {
                foreach (ObjectData child2 in child.hosting.GetObjectsHostedOnMe())
                {
                    AddChildCounts(GetReq, GetHowMany, ref req, ref howMany, tempSet, child2);
                }
            }
        }
        tempSet.ReturnToHashSetPool();
    }

    private static void AddChildCounts(System.Func<AnimalStats, ObjectData, int> GetReq, System.Func<AnimalStats, ObjectData, bool, int> GetHowMany, ref int req, ref int howMany, HashSet<string> tempSet, ObjectData child)
    {
        req += GetReq(child.Get<AnimalStats>(Events.GetAnimalStats), child);
        howMany += GetHowMany(child.Get<AnimalStats>(Events.GetAnimalStats), child, !tempSet.Contains(child.GetModifiedId()));
        tempSet.Add(child.GetModifiedId());
    }

    /// <summary>
    /// An animal's plant requirement is worked out by its likesPlants rule for that object.
    /// </summary>
    public static int CountLikesPlant(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.likesPlants != null)
        {
            return stats.likesPlants.CalculateReq(obj);
        }
        return 0;
    }

    /// <summary>
    /// Supply is the object's fixed plant value, or 0 when it is not a plant.
    /// </summary>
    public static int CountHowManyPlant(AnimalStats stats, ObjectData obj, bool first)
    {
        if (stats != null && stats.isPlant != null)
        {
            return stats.isPlant.value;
        }
        return 0;
    }

    public static int CountLikesRock(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.likesRocks != null)
        {
            return stats.likesRocks.CalculateReq(obj);
        }
        return 0;
    }

    public static int CountHowManyRock(AnimalStats stats, ObjectData obj, bool first)
    {
        if (stats != null && stats.isRock != null)
        {
            return stats.isRock.value;
        }
        return 0;
    }

    public static int CountLikesCave(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.likesCave != null)
        {
            return stats.likesCave.CalculateReq(obj);
        }
        return 0;
    }

    public static int CountHowManyCave(AnimalStats stats, ObjectData obj, bool first)
    {
        if (stats != null && stats.isCave != null)
        {
            return stats.isCave.value;
        }
        return 0;
    }

    /// <summary>
    /// Returns the first present value in the order soft coral, stony coral, anemone, so an object
    /// with several of them counts only the first.
    /// </summary>
    public static int CountHowManyCoral(AnimalStats stats, ObjectData obj)
    {
        if (stats != null)
        {
            if (stats.isSoftCoral != null)
            {
                return stats.isSoftCoral.value;
            }
            if (stats.isStonyCoral != null)
            {
                return stats.isStonyCoral.value;
            }
            if (stats.isAnemone != null)
            {
                return stats.isAnemone.value;
            }
        }
        return 0;
    }

    void AquascapingSticker(List<StickerData> list, string type, System.Func<AnimalStats, ObjectData, int> GetReq, System.Func<AnimalStats, ObjectData, bool, int> GetHowMany, int order)
    {
        int req, howMany;
        CountReqHowMany(o, GetReq, GetHowMany, out req, out howMany);
        // The sticker is left out when nothing requires or supplies this aquascaping type.
        // Otherwise it shows supply over requirement, with an unmet note when the requirement
        // exceeds supply.
        if (req != 0 || howMany != 0)
        {
            list.Add(new StickerData(type, "{0}/{1}".Insert(howMany, req).SetColor(howMany >= req ? "9DE8B0FF" : "FF614CFF"), SS.Get("aquascapingTankSticker", req, type) + (req > howMany ? "\n" + SS.Get("aquascapingNotMet", type).ColoriseText("FF614CFF") : string.Empty), order, 0));
        }
    }

    public static string GetWaterQualityTooltip(SystemPool pool)
    {
        return SS.Get ("waterQualityExplanation");
    }

    internal bool IsKreisel()
    {
        return spec.isKreisel;
    }

    internal bool IsRounded()
    {
        return spec.isRounded;
    }

    internal bool IsNoSceneryOK()
    {
        return spec.isNoSceneryOK;
    }

    /// <summary>
    /// Counts, per specId, the hosted group-fed animals that still need the given item.
    /// "supplement" selects the supplement rule; any other item matches unfed animals whose eats
    /// item equals it. These are the same conditions under which tasks are registered.
    /// </summary>
    internal AutoPrimitiveDictionary<string, int> GetUnfedTypes(string item)
    {
        AutoPrimitiveDictionary<string, int> d = new AutoPrimitiveDictionary<string, int> ();
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (item == "supplement")
			{
				if (child.animal != null && child.animal.IsGroupFed() && child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement <= 0)
				{
					d[child.specId]++;
				}
			}
			else if (child.animal != null && child.animal.IsGroupFed() && !child.animal.fed && child.animal.GetAnimalStats().eats != null && child.animal.GetAnimalStats().eats.item == item)
            {
                d[child.specId]++;
            }
        }
        return d;
    }

    /// <summary>
    /// Counts, per specId, the animals currently due observation.
    /// </summary>
    internal AutoPrimitiveDictionary<string, int> GetUnobservedTypes()
    {
        AutoPrimitiveDictionary<string, int> d = new AutoPrimitiveDictionary<string, int>();
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null && child.animal.GetAnimalStats().reqObservation != null && child.animal.daysUntilNextObservation <= 0)
            {
                d[child.specId]++;
            }
        }
        return d;
    }

    /// <summary>
    /// A null name restores the default, but only when o is assigned to a scene: freshwater tanks
    /// get the freshwater sand texture and others a null texture. A given name is applied directly.
    /// Either way, only geometry named sand_edge or sand_surface is changed.
    /// </summary>
    internal void SetSandTextureRenderThread(string setSandTexture)
    {
        if (setSandTexture == null)
        {
            if (o.assignedToScene)
            {
                if (o.model.systemManager.GetWaterType(o) == "freshwater")
                {
                    o.GetVisualObject().SetDynamicPropertiesIfGeometryNameSatisfies(s => s == "sand_edge" || s == "sand_surface", texture: "freshwaterSand");
                }
                else
                {
                    o.GetVisualObject().SetDynamicPropertiesIfGeometryNameSatisfies(s => s == "sand_edge" || s == "sand_surface", texture: null);
                }
            }
        }
        else
        {
            if (o != null)
            {
                var vo = o.GetVisualObject();
                if (vo != null)
                {
                    vo.SetDynamicPropertiesIfGeometryNameSatisfies(s => s == "sand_edge" || s == "sand_surface", texture: setSandTexture);
                }
            }
        }
    }

    /// <summary>
    /// After the visual object is edited, the first hosted child that places sand repaints the sand
    /// itself. Without such a child, the water-type default from SetSandTextureRenderThread is
    /// applied to the new visual.
    /// </summary>
    void PostEditVisualObject(VisualObject vo)
    {
        var child = o.hosting.GetObjectsHostedOnMe().FirstOrDefault(child2 => child2.placeSand != null);
        if (child == null)
        {
            if (o.model.systemManager.GetWaterType(o) == "freshwater")
            {
                vo.SetDynamicPropertiesIfGeometryNameSatisfies(s => s == "sand_edge" || s == "sand_surface", texture: "freshwaterSand");
            }
            else
            {
                vo.SetDynamicPropertiesIfGeometryNameSatisfies(s => s == "sand_edge" || s == "sand_surface", texture: null);
            }
        }
        else
        {
            child.placeSand.RefreshSandRenderThread();
        }
    }

    string CheckLandFull(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {        
        AnimalStats stats;
        if (existingObject != null) //growing
        {
            stats = existingObject.Get<AnimalStats>(Events.GetAnimalStats);
        }
        else //moving in or out
        {
            stats = childSpec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
        }
        // Land-occupying objects are refused when existing usage plus theirs exceeds capacity:
        // with capacity 10 and 8 used, an object occupying 3 is refused.
        int modifiedSize = stats == null || stats.occupiesLand == null ? 0 : stats.occupiesLand.value;
        if (modifiedSize > 0)
        {
            int reqLandSize = o.hosting.GetObjectsHostedOnMe().Sum(child => {
                AnimalStats cStats = child.Get<AnimalStats>(Events.GetAnimalStats);
                if (cStats != null && cStats.occupiesLand != null)
                {
                    return cStats.occupiesLand.value;
                }
                return 0;
            });
            if (spec.GetLandCapacity(o.model, o) < modifiedSize + reqLandSize)
            {
                return SS.Get("tankLandIsFull");
            }
            return null;
        }
        else if(offset != null && o.GetSpec().map.IsCoord(offset.Rotate(-o.Get<int>(Events.GetAngle)), 'l'))
        {
            if(stats == null || stats.canGoOnLand == null)
            {
                return SS.Get("objectCannotBePlacedOnLand");
            }
        }
        return null;
    }

    string CheckCannotGoUnderwater(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        // Without an offset there is no position to judge, so the object passes.
        if(offset == null)
        {
            return null;
        }

        AnimalStats stats;
        if (existingObject != null) //growing
        {
            stats = existingObject.Get<AnimalStats>(Events.GetAnimalStats);
        }
        else //moving in or out
        {
            stats = childSpec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
        }

        // Objects that cannot go underwater are allowed only on coordinates coded 'l' in the
        // unrotated tank map.
        if(stats != null && stats.cannotGoUnderwater != null)
        {
            if(o.GetSpec().map.IsCoord(offset.Rotate(-o.Get<int>(Events.GetAngle)), 'l'))
            {
                return null;
            }
            else
            {
                return SS.Get("objectCannotBePlacedUnderwater");
            }
        }
        return null;
    }

    string CheckPerchFull(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        // Flying animals are refused outright by tanks with zero perch capacity, before any perch
        // count is made.
        if(childSpec.contained != null && childSpec.contained.flyMovement != null && spec.perchCapacity == 0)
        {
            return SS.Get("tankNotSuitableForFlyers");
        }

        AnimalStats stats;
        if (existingObject != null) //growing
        {
            stats = existingObject.Get<AnimalStats>(Events.GetAnimalStats);
        }
        else //moving in or out
        {
            stats = childSpec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
        }
        int modifiedSize = stats == null || stats.occupiesPerch == null ? 0 : stats.occupiesPerch.value;
        // Objects that occupy no perch always pass. Others are refused when they would push
        // occupied perch points past capacity.
        if (modifiedSize == 0)
            return null;
        int reqPerchSize = GetPerchPointsOccupied();
        if (spec.GetPerchCapacity(o.model) < modifiedSize + reqPerchSize)
        {
            return SS.Get("tankPerchIsFull");
        }
        return null;
    }

    public int GetPerchPointsOccupied()
    {
        // Sums occupiesPerch over every hosted child with stats, not only animals.
        return o.hosting.GetObjectsHostedOnMe().Sum(child => {
            AnimalStats cStats = child.Get<AnimalStats>(Events.GetAnimalStats);
            if (cStats != null && cStats.occupiesPerch != null)
            {
                return cStats.occupiesPerch.value;
            }
            return 0;
        });
    }

	string CheckAbyssal(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
	{
		if (!o.model.IsAbyssalPresent())
		{
			return null;
		}
		AnimalStats stats;
		if (existingObject != null) //Growing / moving around
		{
			stats = existingObject.Get<AnimalStats>(Events.GetAnimalStats);
		}
		else //Moving in / out
		{
			stats = childSpec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
		}
		if (stats == null) return null;
		
		// Abyssal tanks refuse animals barred from them, and other tanks refuse animals that need
		// one.
		if (spec.isAbyssal)
		{
			if (stats.cannotGoInAbyssal != null)
			{
				return SS.Get("isAbyssalTankNotification");
			}
		}
		else
		{
			if (stats.needsAbyssal != null)
			{
				return SS.Get("notAbyssalTankNotification");
			}
		}

		return null;
	}

	/// <summary>
	/// Set only in Feed and cleared only in TaskFinished, and only when the spec's feeding bonus is
	/// positive.
	/// </summary>
	public bool currentlyFeeding;

    void AddPrestigeData(List<PrestigeData> list, ObjectData guest)
    {
        SeenHistory seen = guest.guest.seen;
        // A guest earns the feeding bonus once per modified id, because the id is then recorded in
        // the guest's unique seen history.
        if (spec.bonusPrestigeWhileFeeding != 0 && currentlyFeeding && !seen.unique.ContainsKey(o.GetModifiedId()))
        {
            list.Add(new PrestigeData(spec.bonusPrestigeWhileFeeding, SS.Get("watchedFeedingThought", SS.Get(o.GetModifiedId())), o, guest, "Tank", o.GetCountsAsSpec().GetModifiedId()));
            seen.unique[o.GetModifiedId()] = 1;
        }
    }


    /// <summary>
    /// Set in RegisterCallbacks and again in Create. Every capacity, depth and flag getter in the
    /// class reads it.
    /// </summary>
    private TankSpec spec;

    public int GetDepth()
    {
        return spec.depth;
    }

    bool GetTaskIgnoreHeight(char accessChar)
    {
        if (accessChar == 'v')
            return true;
        return false;
    }

    internal bool IsAbyssal()
    {
        // True only when the abyssal content is present and the spec marks the tank abyssal.
        return o.model.IsAbyssalPresent() && spec.isAbyssal;
    }

    private const double WaterToxicityFactor = 200;

    [JsonIgnore] public const double ParticulateBreakdown = 0.0001;

}
