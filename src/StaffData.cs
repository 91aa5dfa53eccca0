/*
 * Holds the per-instance state of a hired staff member and answers events raised on its host
 * object o. RegisterCallbacks wires the handlers. The StartTask variants begin timed work by
 * setting taskFinishesOn and an animation, and Update reports TaskFinished to the task's parent
 * once the model tick reaches that tick. The skills, talents and priorities dictionaries feed
 * salary, task speed, learning rate and sorting, while objects hosted on the staff add skill and
 * talent bonuses. Load turns saved relative timers (firePeriod, taskTimer) back into absolute
 * ticks using the current model tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// FILE: StaffData.cs
/// PURPOSE: Data for when staff is put in the game.
/// NOTES: 
/// - Items may exist in the item class, or if they are in logic within the Staff.Update then no item class is needed.
/// </summary>
public class StaffData : ObjectDataChild
{
    /// <summary>
    /// Key of the StaffDesign this staff came from; Load looks it up in the store's staffById, and
    /// staffDesc derives a text key from it when desc is null.
    /// </summary>
    public string staffId;
    /// <summary>
    /// Used by OnScenarioCreate only when staffId is null, as the text key for the display name.
    /// </summary>
    public string nameCode; // for scenarios
    /// <summary>
    /// Taken from money at each HomeTime while in the game world; recomputed from skills and
    /// talents on creation and on level-up unless dontChangeSalary is set.
    /// </summary>
    public int salary;
    /// <summary>
    /// Zero means unset: Init replaces it with the default zone's uid.
    /// </summary>
    public int currentZone; //we can store zone id here, since zones will not change ids
    /// <summary>
    /// Init clamps each value to 1..50; UpdateSkillCountAndLearnSpeed indexes the "memory" entry
    /// directly, so a missing key there throws.
    /// </summary>
    public Dictionary<string, int> talents = new Dictionary<string, int>();
    public int dayTickHired;
    /// <summary>
    /// Relative delay in ticks; Load turns a nonzero value into the absolute availableAgainOnTick
    /// and resets this to 0.
    /// </summary>
    public int firePeriod;
    /// <summary>
    /// Absolute tick at which Update makes an away staff member available again; 0 means not
    /// waiting.
    /// </summary>
    public int availableAgainOnTick;
    /// <summary>
    /// When true, LevelUpSkill leaves salary unchanged; ManualCreatePostProcess still sets it.
    /// </summary>
    public bool dontChangeSalary;
    /// <summary>
    /// Takes precedence over the design's model in staffAppearance.
    /// </summary>
    public StaffDesign.Model appearance; // applied from staff design (easy to deepcopy/hotswap for upgrades too)
    /// <summary>
    /// Text key for the description; when null, staffDesc falls back to staffId + "Desc".
    /// </summary>
    public string desc;

    /// <summary>
    /// Init clamps each level to 1..50, and IsNotMaxedOutSkills treats 10 as the level at which a
    /// skill stops counting for level-up messages.
    /// </summary>
    public Dictionary<string, int> skills = new Dictionary<string, int>();  // these determine the task find rolls for jobs
    /// <summary>
    /// A priority of 0 switches a role off: ChangePriority then unassigns a matching task,
    /// GetSkillSort skips it, and GetTaskPriority returns 0 for tags not in the map.
    /// </summary>
    public Dictionary<string, int> priorities = new Dictionary<string, int>();

    [JsonIgnore]
    public int zoneOrder = 1;

    /// <summary>
    /// Set by ManualCreate or Load, and used by staffAppearance when appearance is null.
    /// </summary>
    private StaffDesign staffDesign; // for when starting the game with the Template
    /// <summary>
    /// Sum of all skill levels, recomputed by UpdateSkillCountAndLearnSpeed.
    /// </summary>
    private int skillCount;
    /// <summary>
    /// Experience added per unit of game speed on each in-world update.
    /// </summary>
    private float learnSpeed;
    /// <summary>
    /// 0 means no pending hide; HideShowItem sets it to 1 to start a countdown, and Update
    /// increments it each tick and removes the task item once it reaches
    /// Parameters.values.hideItemDelay.
    /// </summary>
    private int hideCounter;

    // LOAD WITH GAME DATA:
    public float experience;
    /// <summary>
    /// Null when empty: SetItemDisallowed creates it on demand and sets it back to null when the
    /// last entry is removed, and the checks treat null as allowing everything.
    /// </summary>
    public HashSet<string> disallowedItems;
    /// <summary>
    /// Follows the same null-when-empty rule as disallowedItems.
    /// </summary>
    public HashSet<string> disallowedSkills; // stored as string e.g "cleaner_skill_9"
    /// <summary>
    /// Spec id of an item that Load recreates on the host; cleared once recreated.
    /// </summary>
    public string currentItem;
    /// <summary>
    /// Spec id the staff should carry; GetAssignedAccessory reports it only when the model says
    /// accessories are present.
    /// </summary>
    public string assignedAccessory;
    /// <summary>
    /// Remaining task ticks as saved; Load adds it to the current tick to rebuild taskFinishesOn.
    /// </summary>
    public int taskTimer;
    /// <summary>
    /// Total ticks of the current task, used as the denominator in GetTaskProgress.
    /// </summary>
    public int taskLength;
    /// <summary>
    /// Absolute tick the current task ends on; 0 means no timed task is running.
    /// </summary>
    public int taskFinishesOn;
    public string animationId;// can't store animation as a prefab duh
    /// <summary>
    /// PostAssignToGameScene replays the animation only when this is above 0.
    /// </summary>
    public float animationSpeed;
    // END

    public override void RegisterCallbacks()
    {
        // Every handler hangs off the host object o; Update is subscribed straight to o.OnUpdate
        // and handles both the in-world and the away state.
        o.RegisterDo(this, Events.OnScenarioCreate, OnScenarioCreate);
        o.RegisterDo(this, Events.Init, Init);
        o.OnUpdate += Update;
        o.model.AddUpdateObject(o);
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
        o.RegisterDo(this, Events.ItemNotAvailable, ItemNotAvailable);
        o.RegisterDo(this, Events.HomeTime, HomeTime);

        // The Get registrations answer queries about priorities, progress and permissions; the
        // three StartTask registrations are the entry points that begin timed work.
        o.RegisterGet(this, Events.GetTaskPriorities, GetTaskPriorities);
        o.RegisterGet<string, int>(this, Events.GetTaskPriority, GetTaskPriority);
        o.RegisterDo<string, int, int, string, string>(this, Events.StartTask, StartTask);
        o.RegisterDo<string, int, float, string>(this, Events.StartTaskCustom, StartTaskCustom);
        o.RegisterDo<string, AutoPrimitiveDictionary<int, int>, string, string>(this, Events.StartTaskSeparateDifficulties,
            StartTaskSeparateDifficulties);
        o.RegisterGet(this, Events.GetTaskProgress, GetTaskProgress);
        o.RegisterGet<string, bool>(this, Events.IsAllowedToUseItem, IsAllowedToUseItem);
        o.RegisterGet<string, int, bool>(this, Events.IsAllowedToDoSkillNumber, IsAllowedToDoSkillNumber);
        o.RegisterGet(this, Events.GetAssignedAccessory, GetAssignedAccessory);
        o.RegisterGet<ObjectSpec, bool>(this, Events.WantsItem, WantsItem);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo(this, Events.TaskStatusChanged, TaskStatusChanged);
        o.RegisterGet(this, Events.CanBeDeleted, CanBeDeleted);
    }

    /// <summary>
    /// Falls back in order: the saved appearance, then the design's model, then a fresh default
    /// model with a warning.
    /// </summary>
    [JsonIgnore]
    public StaffDesign.Model staffAppearance =>
        appearance == null
            ? staffDesign == null
                ? GetDefaultAppearanceAndLogError()
                : staffDesign.model
            : appearance;

    /// <summary>
    /// Falls back to staffId + "Desc", then to a default key with a warning; for example, staffId
    /// "cleaner" gives "cleanerDesc".
    /// </summary>
    [JsonIgnore]
    public string staffDesc => desc == null
        ? staffId == null
            ? GetDefaultDescAndLogError()
            : staffId + "Desc"
        : desc;

    private string GetDefaultDescAndLogError()
    {
        Debug.LogWarning("Warning: staff {0} does not have a desc! Inserting default desc".Insert(o.name));
        return "staff0Desc";
    }

    private StaffDesign.Model GetDefaultAppearanceAndLogError()
    {
        Debug.LogWarning("Warning: staff {0} does not have an appearance! Inserting default appearance".Insert(o.name));
        return new StaffDesign.Model();
    }

    /// <summary>
    /// A scenario either names a design by staffId, which ManualCreate expands fully, or supplies
    /// only a name key.
    /// </summary>
    private void OnScenarioCreate()
    {
        if (staffId != null) ManualCreate(staffId);
        else if (nameCode != null) o.SetName(SS.Get(nameCode));
    }

    private void Init()
    {
        // Zero is treated as no zone chosen yet.
        if (currentZone == 0) currentZone = o.model.playerData.zoneManager.GetDefaultZone().uid;
        // Keys are copied to a pooled list first, so the dictionaries are never written to while
        // their own key collections are being enumerated.
        List<string> tempList = ListPool<string>.GetList();

        tempList.AddRange(talents.Keys);
        // For example, a saved talent of 0 becomes 1 and one of 80 becomes 50.
        foreach (string key in tempList) talents[key] = Mathf.Clamp(talents[key], 1, 50);

        tempList.Clear();
        tempList.AddRange(skills.Keys);
        foreach (string key in tempList) skills[key] = Mathf.Clamp(skills[key], 1, 50);

        // After this call the list belongs to the pool and must not be used.
        tempList.ReturnToListPool(); // in case we need more temp lines of this
    }

    /// <summary>
    /// This goes negative once the finish tick has passed; Update treats any value of 0 or less as
    /// done.
    /// </summary>
    private int ticksUntilTaskComplete => taskFinishesOn - o.model.tickNumber;

    private void Update()
    {
        // While away, only the return timer is checked; no task, hide or experience logic runs.
        if (o.inGameWorld == false)
        {
            // you still check if you're available to come back while you're "away"
            if (availableAgainOnTick > 0 && o.model.tickNumber >= availableAgainOnTick) // also dont check for 0 in case this feature never used
            {
                // Resetting to 0 afterwards makes the return happen only once.
                o.model.staffManager.MakeStaffAvailableAgain(o);
                availableAgainOnTick = 0;
            }
            return;
        }

        // A positive value means a timed task was started by StartTaskInternal or restored by
        // Load.
        if (taskFinishesOn > 0)
        {
            // The task was taken away before finishing, so the movement pause and the saved
            // animation are cleared without reporting TaskFinished.
            if (o.taskfinder.currentTask == null)
            {
                taskFinishesOn = 0;
                o.free.move.SetPause(0);
                animationId = null;
                animationSpeed = 0;
            }
            else if (ticksUntilTaskComplete <= 0)
            {
                // Reports completion to the object that owns the task, passing its id and this
                // staff; clearing taskFinishesOn straight after keeps it from firing again on the
                // next tick.
                o.taskfinder.currentTask.task.parent.Do(Events.TaskFinished, o.taskfinder.currentTask.task.taskId, o);
                taskFinishesOn = 0;
                animationId = null;
                animationSpeed = 0;
            }
        }

        // Countdown started by HideShowItem; for example, with hideItemDelay 30 the item is
        // removed 29 updates after the counter is set to 1.
        if (hideCounter >= 1)
        {
            hideCounter++;
            if (hideCounter >= Parameters.values.hideItemDelay)
            {
                // If HideShowItem sees a new task in the meantime, it resets the counter, so the
                // item stays visible.
                var itemInInventory = ItemData.GetItemOfClassOnHost(o, "taskItem");
                itemInInventory?.RemoveFromGameWorld(false);
                hideCounter = 0;
            }
        }

        // Each update while experience is at or above 1.0 and IsNotMaxedOutSkills is true calls
        // GenerateLevelUpMessageIfNotAlready; experience is only spent in LevelUpSkill.
        if (!o.model.gameParameters.staffLevelUpIsOff)
        {
            experience += learnSpeed * ModelThread.GetGameSpeed();
            if (experience >= 1.0f)
            {
                if (IsNotMaxedOutSkills())
                {
                    GenerateLevelUpMessageIfNotAlready();
                }
            }
        }
    }

    /// <summary>
    /// Returns true if any skill listed in StaffDesign.OrderOfSkills is missing or below 10.
    /// </summary>
    private bool IsNotMaxedOutSkills()
    {
        foreach (string skill in StaffDesign.OrderOfSkills.Keys)
            if (!skills.TryGetValue(skill, out int level) || level < 10) // current max level - will be temp limiter
                return true;
        return false;
    }

    /// <summary>
    /// Re-checks whether the task item should be visible whenever the task status changes.
    /// </summary>
    private void TaskStatusChanged()
    {
        HideShowItem();
    }

    /// <summary>
    /// With no current task and a visible item, the hide countdown starts. With a task and a hidden
    /// item, the item is shown again at once. In the remaining cases, any pending countdown is
    /// cancelled.
    /// </summary>
    private void HideShowItem()
    {
        // as for doing x, we want the inventory updated to account for that event, so we don't hide -> unhide here. Simple
        ModelThread.DoStartOfNextTick(() =>
        {
            var itemInInventory = ItemData.GetItemOfClassOnHost(o, "taskItem");
            if (itemInInventory != null)
            {
                if (o.taskfinder.currentTask == null && itemInInventory.inGameWorld)
                {
                    hideCounter = 1;
                }
                else if (o.taskfinder.currentTask != null && !itemInInventory.inGameWorld)
                {
                    itemInInventory.AddToGameWorld(true);
                    hideCounter = 0;
                }
                else if (hideCounter >= 1)
                {
                    hideCounter = 0;
                }
            }
        });
    }

    /// <summary>
    /// Builds the localized "currently" text for the staff manage tab. An inner phrase is looked up
    /// under currentTask.&lt;Walking|Doing|Fetching&gt;.&lt;Tag&gt; and wrapped by the general
    /// currentTask.&lt;Walking|Doing|Fetching&gt; text. Any exception is logged and yields an empty
    /// string.
    /// </summary>
    internal string GetCurrentlyString()
    {
        try
        {
            var currentTask = o.taskfinder.currentTask;
            if (currentTask != null)
            {
                var task = currentTask.task;
                var taskfinderTag = task.taskfinderTag;
                string walkingOrDoing;

                string objectName = task.parent.name.ColoriseText("7FD4FFFF");

                var doingString = string.Empty;
                // Feeding tasks on autofeeders or live cultures reuse the giftShop wording; other
                // tanks describe the animals still to be fed or observed.
                if (taskfinderTag == "feeding")
                {
                    if (task.parent.autofeeder != null) // autofeeders are also feeders
                    {
                        taskfinderTag = "giftShop";
                    }
                    else if (task.parent.liveCulture != null) // live foods have an 'aquariums' tank...
                    {
                        taskfinderTag = "giftShop";
                    }
                    else
                    {
                        AutoPrimitiveDictionary<string, int> unfed;
                        // Observe tasks share the feeding tag, but they list unobserved types and
                        // switch the phrase tag to Observe.
                        if (task.eventId == Events.Observe)
                        {
                            unfed = task.parent.tank.GetUnobservedTypes();
                            taskfinderTag = "Observe";
                        }
                        else
                        {
                            unfed = task.parent.tank.GetUnfedTypes(task.item);
                        }

                        // Several types give a total; for example, 3 of one type and 2 of another
                        // show 5 animals. A single type shows its count and name, and no types
                        // leave doingString empty.
                        if (unfed.Count > 1)
                        {
                            doingString = SS.Get("currentTask.XAnimals", unfed.Sum(kvp => kvp.Value));
                        }
                        else
                        {
                            foreach (var kvp in unfed)
                            {
                                doingString = SS.Get("currentTask.XOfAnimal", kvp.Value, SS.Get(kvp.Key));
                            }
                        }
                    }
                }
                else if (taskfinderTag == "talking")
                {
                    doingString = task.parent.podium.GetCurrentTalk().GetDisplayString(false);
                }

                var fetchingString = string.Empty;
                // Walking or Doing depends on whether the timed part has started (taskFinishesOn
                // nonzero); Fetching means the task needs an item that is not yet held.
                var itemInInventory = ItemData.GetItemOnHostForTask(o, task.item);
                if (task.item == null || itemInInventory != null)
                {
                    walkingOrDoing = taskFinishesOn == 0 ? "Walking" : "Doing";
                    if (itemInInventory != null)
                    {
                        fetchingString = SS.Get(itemInInventory.specId)
                            .ColoriseText(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[task.item].item.color);
                        // For pack counts above one, the itemCountInBrackets text with that count
                        // is appended in the item's colour.
                        if (itemInInventory.item.howMany > 1)
                        {
                            fetchingString +=
                                SS.Get("itemCountInBrackets").Insert(itemInInventory.item.howMany).ColoriseText(
                                    SingletonPrefab<Backbone>.instance.store.allObjectSpecs[task.item].item.color);
                        }
                    }
                }
                else
                {
                    walkingOrDoing = "Fetching";
                    fetchingString = SS.Get(task.item).ColoriseText(SingletonPrefab<Backbone>.instance.store
                        .allObjectSpecs[task.item].item.color); // will get replaced with sprite   
                }

                // The tag-specific phrase is built first and then passed as the first argument of
                // the general Walking, Doing or Fetching text.
                string phrase = SS.Get("currentTask." + walkingOrDoing + "." + taskfinderTag.UppercaseFirst(),
                    string.Empty, objectName, fetchingString, doingString);
                return SS.Get("currentTask." + walkingOrDoing, phrase, objectName, fetchingString, doingString);
            }

            // With no task, walking to collect the assigned accessory has its own text; everything
            // else reads as Idle.
            if (o.free.move.currentPathfind != null && o.free.move.currentPathfind.eventId == Events.CollectItem &&
                assignedAccessory != null)
            {
                return SS.Get("currentTask.CollectingAccessory",
                    SS.Get(assignedAccessory).ColoriseText(SingletonPrefab<Backbone>.instance.store
                        .allObjectSpecs[assignedAccessory].item.color));
            }

            return SS.Get("currentTask.Idle");
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Error: creating 'GetCurrentlyString' for staff manage tab.", e));
            return string.Empty;
        }
    }

    /// <summary>
    /// Idle is replaced by "0" so idle staff group together in a text sort.
    /// </summary>
    internal string GetCurrentlyForSort()
    {
        var display = GetCurrentlyString();
        if (display == SS.Get("currentTask.Idle"))
        {
            return "0";
        }

        return display;
    }

    /// <summary>
    /// Picks the highest-level skill among active roles, or among all roles when
    /// includeInactiveRolls is true, and encodes it as index * 10 - level, where index is the
    /// skill's 1-based place in SkillsInOrder; on a tie the earlier skill is kept. For example,
    /// level 4 in the first skill and level 6 in the third give 3 * 10 - 6 = 24. With no qualifying
    /// skill the result is 0.
    /// </summary>
    internal int GetSkillSort(bool includeInactiveRolls)
    {
        int index = 1; //this is the skill priortity - lower is higher   
        var bestRole = -1;
        int sortNumber = 0;
        foreach (string skillName in StaffDesign.SkillsInOrder)
        {
            if (includeInactiveRolls || (priorities.TryGetValue(skillName, out int cachedPriority) && cachedPriority > 0))
            {
                if (skills.TryGetValue(skillName, out int level))
                {
                    if (level > bestRole)
                    {
                        bestRole = level;
                        sortNumber = index * 10 - level;
                    }
                }
            }

            index++;
        }

        return sortNumber;
    }

    /// <summary>
    /// A zone counts as a restriction only if it exists and is not the everywhere zone.
    /// </summary>
    internal bool IsZoned()
    {
        var zone = GetZone();
        return zone != null && zone.IsEverywhere() == false;
    }

    /// <summary>
    /// Copies a design onto this staff; a null id picks a random design. Skills and priorities are
    /// replaced outright, but talents are only overwritten key by key, so any extra existing
    /// talents stay. Each skill gets priority 1, and a warning is logged if the spec's taskfinder
    /// lacks that tag.
    /// </summary>
    public void ManualCreate(string staffId)
    {
        if (staffId == null)
        {
            staffDesign = o.model.playerData.staffManager.GetRandomStaffDesign();
        }
        else
        {
            staffDesign = o.model.playerData.staffManager.GetStaffDesign(staffId);
        }

        this.staffId = staffDesign.id;
        foreach (string talentId in staffDesign.talents.Keys)
        {
            talents[talentId] = staffDesign.talents[talentId];
        }

        skills.Clear();
        priorities.Clear();
        foreach (string skillName in staffDesign.skills.Keys)
        {
            skills[skillName] = staffDesign.skills[skillName];
            priorities[skillName] = 1;
            if (o.GetSpec().taskfinder.tags.Contains(skillName) == false)
            {
                Debug.LogWarning(
                    "Warning: {0}.taskfinder does not have taskfinder tag for {1}".Insert(o.specId, skillName));
            }
        }

        // The name key is the design id followed by "Name".
        o.SetName(SS.Get(this.staffId + "Name"));

        ManualCreatePostProcess();
    }

    /// <summary>
    /// Recomputes salary, learn speed, zone and move speed from the current skills and talents, so
    /// it must run after those dictionaries are filled.
    /// </summary>
    public void ManualCreatePostProcess()
    {
        // because if we hot switch with upgrades we lose our name
        experience = 0;
        salary = o.model.costData.CalculateRealSalary(skills, talents);
        UpdateSkillCountAndLearnSpeed();
        currentZone = o.model.playerData.zoneManager.GetDefaultZone().uid;
        SetTopSpeed();
    }

    public Zone GetZone()
    {
        return o.model.playerData.zoneManager.GetZone(currentZone);
    }

    public void SetZoneToDefault()
    {
        currentZone = o.model.playerData.zoneManager.GetDefaultZone().uid;
    }

    /// <summary>
    /// Rebuilds runtime state after loading. For example, at tick 1000 a saved taskTimer of 50 sets
    /// taskFinishesOn to 1050, and a firePeriod of 200 sets availableAgainOnTick to 1200.
    /// </summary>
    private void Load()
    {
        if (firePeriod != 0)
        {
            availableAgainOnTick = o.model.tickNumber + firePeriod;
            firePeriod = 0;
        }

        if (taskTimer != 0)
        {
            taskFinishesOn = o.model.tickNumber + taskTimer;
        }

        if (currentItem != null)
        {
            ObjectSpec itemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[currentItem];
            var item = o.model.CreatePlaceableOnHostDirect(o, itemSpec, true);
            // The recreated item is given a full pack count.
            item.item.howMany = itemSpec.item.howManyInPack;
            currentItem = null;
        }

        if (staffId != null)
        {
            staffDesign = SingletonPrefab<Backbone>.instance.store.staffById[staffId];
        }

        SetTopSpeed();
        UpdateSkillCountAndLearnSpeed();
    }

    /// <summary>
    /// The spec's base speed is multiplied by a factor from effective fitness, which includes
    /// bonuses from hosted objects.
    /// </summary>
    private void SetTopSpeed()
    {
        o.free.move.topSpeed = o.GetSpec().free.move.speed * StaffDesign.CalculateFitnessSpeed(GetEffectiveTalent("fitness"));
    }

    /// <summary>
    /// Replays a saved work animation once the object is in the scene, with speed floored at
    /// minStaffWorkSpeed as in StartTaskInternal.
    /// </summary>
    private void PostAssignToGameScene()
    {
        //load animation

        if (animationId != null && animationSpeed > 0)
        {
            o.Do(Events.SetAnimation,
                AnimationData.Create(animationId)
                    .Speed(Mathf.Max(Parameters.values.minStaffWorkSpeed, animationSpeed)));
        }

        HideShowItem();
    }

    /// <summary>
    /// Passes appearance indexes in fixed slot order. Body slots are gender and skin. Clothes slots
    /// are cap, hair, head, upper, lower and glasses. Texture slots use the same six positions,
    /// with only hair and glasses set.
    /// </summary>
    private void EditVisualObject(VisualObject vo)
    {
        List<int> bodyAppearances = ListPool<int>.GetList();
        bodyAppearances.Add(staffAppearance.gender);
        bodyAppearances.Add(staffAppearance.skin);

        List<int> clothesAppearances = ListPool<int>.GetList();
        clothesAppearances.Add(staffAppearance.cap);
        clothesAppearances.Add(staffAppearance.hair);
        clothesAppearances.Add(staffAppearance.head);
        clothesAppearances.Add(staffAppearance.upper);
        clothesAppearances.Add(staffAppearance.lower);
        clothesAppearances.Add(staffAppearance.glasses);

        List<int> textureAppearances =
            ListPool<int>.GetList();
        textureAppearances.Add(0); // cap
        textureAppearances.Add(staffAppearance.hairTex);
        textureAppearances.Add(0); // head
        textureAppearances.Add(0); // upper
        textureAppearances.Add(0); // lower
        textureAppearances.Add(staffAppearance.glassesTex);

        o.GetSpec().fbx.selectMesh.SelectMeshes(vo, bodyAppearances, clothesAppearances, textureAppearances, o);
    }

    /// <summary>
    /// Drops the current task when its item is not available.
    /// </summary>
    private void ItemNotAvailable()
    {
        o.taskfinder.TryUnassignTask();
    }

    /// <summary>
    /// Charges salary at the staff's position under StaffSalaries and clears sector visit counts;
    /// staff away from the game world are not charged.
    /// </summary>
    private void HomeTime()
    {
        if (o.inGameWorld)
        {
            o.model.playerData.resources.ChangeMoneyAt(-salary, o.Get<Vector3>(Events.GetPosition),
                ResourceData.MoneyType.StaffSalaries);
            o.free.move.sectorVisitCounts.Clear();
        }
    }

    /// <summary>
    /// Pathfinds to a random leave point of the object tagged "entrance", with StaffLeavingAquarium
    /// as the pathfind's event id.
    /// </summary>
    private void HeadToExit()
    {
        var entrance = o.model.GetObjectByTag("entrance");
        o.free.move.PathfindTo(new MoveData.Pathfind(entrance.entrance.GetRandomLeaveCoordAngle(), entrance,
            Events.StaffLeavingAquarium));
    }

    /// <summary>
    /// Returns the live dictionary rather than a copy, so callers see later changes.
    /// </summary>
    private Dictionary<string, int> GetTaskPriorities()
    {
        return priorities;
    }

    /// <summary>
    /// Missing tags read as 0, the same as a role that is switched off.
    /// </summary>
    private int GetTaskPriority(string taskfinderTag)
    {
        if (priorities.ContainsKey(taskfinderTag))
        {
            return priorities[taskfinderTag];
        }

        return 0;
    }

    /// <summary>
    /// Duration is basicTime divided by skill over difficulty, rounded up. For example, basicTime
    /// 100 and difficulty 5 give speed 2 and 50 ticks at skill 10, or speed 0.6 and 167 ticks at
    /// skill 3.
    /// </summary>
    private void StartTask(string animationId, int basicTime, int difficulty, string taskfinderTag, string taskItem)
    {
        float taskSpeed = CalculateTaskSpeed(difficulty, GetSkillLevel(taskfinderTag, difficulty, taskItem));
        int time = Mathf.CeilToInt(basicTime / taskSpeed);
        StartTaskInternal(animationId, time, taskSpeed, taskfinderTag);
    }

    /// <summary>
    /// The caller supplies the time and animation speed directly, bypassing skill.
    /// </summary>
    private void StartTaskCustom(string animationId, int time, float animationSpeed, string taskfinderTag)
    {
        StartTaskInternal(animationId, time, animationSpeed, taskfinderTag);
    }

    /// <summary>
    /// For example, times {2: 40, 4: 40} at skill 4 give speeds 2 and 1, times 20 and 40, a total
    /// of 60 ticks and a speed of (2*20 + 1*40) / 60 ≈ 1.33.
    /// </summary>
    private void StartTaskSeparateDifficulties(string animationId, AutoPrimitiveDictionary<int, int> timesByDifficulty,
        string taskfinderTag, string taskItem)
    {
        // the time will be the sum of the times for each task, the speed will be some weighted average
        int totalTime = 0;
        float combinedSpeed = 0;
        foreach (int difficutlty in timesByDifficulty.Keys)
        {
            float taskSpeed =
                CalculateTaskSpeed(difficutlty, GetSkillLevel(taskfinderTag, difficutlty, taskItem));
            int time = Mathf.CeilToInt(timesByDifficulty[difficutlty] / taskSpeed);
            totalTime += time;
            combinedSpeed += (taskSpeed * time);
        }

        // An empty map, or times that all round to nothing, fall back to 1 tick at speed 1 after
        // the input is logged.
        if (totalTime <= 0)
        {
            Debug.LogWarning("Task time is zero. Printing contents of timesByDifficulty");
            foreach (int difficulty in timesByDifficulty.Keys)
            {
                Debug.LogWarning("Dif {0} : {1}".Insert(difficulty, timesByDifficulty[difficulty]));
            }

            totalTime = 1;
            combinedSpeed = 1;
        }
        else
        {
            combinedSpeed /= totalTime;
        }


        StartTaskInternal(animationId, totalTime, combinedSpeed, taskfinderTag);
    }

    /// <summary>
    /// Stores the animation so PostAssignToGameScene can replay it, sets the absolute finish tick
    /// and pauses movement for time + 1 ticks.
    /// </summary>
    private void StartTaskInternal(string animationId, int time, float speed, string taskfinderTag)
    {
        this.animationId = animationId;
        animationSpeed = speed;
        o.Do(Events.SetAnimation,
            AnimationData.Create(animationId).Speed(Mathf.Max(Parameters.values.minStaffWorkSpeed, speed)));
        taskFinishesOn = o.model.tickNumber + time;
        taskLength = time;
        o.free.move.SetPause(time + 1);
        if (time <= 0)
        {
            Debug.LogWarning("Warning task time is zero or less. Something must have gone wrong.");
        }
    }

    /// <summary>
    /// Natural level from StaffDesign, computed with effective talents, plus the sum of the
    /// GetSkillChange answers from every hosted object.
    /// </summary>
    public int GetSkillLevel(string taskfinderTag, int difficulty, string taskItem)
    {
        var naturalSkill = StaffDesign.GetSkillLevel(taskfinderTag, skills, GetEffectiveTalent);
        var skillBonuses = o.hosting.GetObjectsHostedOnMe().Sum(c =>
            c.Get<string, int, int, string, int>(Events.GetSkillChange, taskfinderTag, naturalSkill, difficulty,
                taskItem));
        return naturalSkill + skillBonuses;
    }

    /// <summary>
    /// Ratio of skill to difficulty; a difficulty of -1 marks a fixed duration and gives speed 1.
    /// </summary>
    public static float CalculateTaskSpeed(int difficulty, int skillLevel)
    {
        if (difficulty == -1) // if task time is not actually a weighted sum
        {
            return 1.0f;
        }

        return skillLevel / (float)difficulty;
    }

    /// <summary>
    /// For example, taskLength 50 with 20 ticks left gives 0.6; with no running task the result is
    /// 0.
    /// </summary>
    private float GetTaskProgress()
    {
        if (taskFinishesOn == 0 || taskLength == 0)
        {
            return 0.0f;
        }

        return 1.0f - (ticksUntilTaskComplete / (float)taskLength);
    }

    /// <summary>
    /// Setting a priority of 0 also drops the current task if it belongs to that role.
    /// </summary>
    internal void ChangePriority(string skillName, int cachedPriority)
    {
        priorities[skillName] = cachedPriority;
        if (cachedPriority == 0 && o.taskfinder.currentTask != null &&
            o.taskfinder.currentTask.task.taskfinderTag == skillName)
        {
            o.taskfinder.TryUnassignTask();
        }
    }

    /// <summary>
    /// A new skill starts at 0 with priority 1 and is then raised to 1. One experience point is
    /// spent, so any surplus carries over, and learn speed is refreshed because it depends on the
    /// total skill count.
    /// </summary>
    internal void LevelUpSkill(string skillId)
    {
        if (skills.ContainsKey(skillId) == false)
        {
            skills[skillId] = 0;
            priorities[skillId] = 1;
        }

        skills[skillId]++;
        if (dontChangeSalary == false)
        {
            salary = o.model.costData.CalculateRealSalary(skills, talents);
        }

        experience -= 1;

        UpdateSkillCountAndLearnSpeed();
    }

    /// <summary>
    /// learnSpeed is a fixed scale multiplied by factors from the raw memory talent (not the
    /// effective one) and the total of all skill levels.
    /// </summary>
    private void UpdateSkillCountAndLearnSpeed()
    {
        // pre-calculating these numbers
        skillCount = 0;
        foreach (var level in skills.Values)
        {
            skillCount += level;
        }

        learnSpeed = 1.4349e-05f * StaffDesign.GetLearnSpeedFromMemory(talents["memory"]) *
                     StaffDesign.GetSpeedFromSkillCount(skillCount);
    }

    internal void GenerateLevelUpMessageIfNotAlready()
    {
        o.model.playerData.logManager.StaffLevel(o);
    }

    /// <summary>
    /// Returns false if any hosted object reports it cannot hold this item's class (objects that
    /// give no answer count as true); otherwise the disallowed list decides.
    /// </summary>
    internal bool IsAllowedToUseItem(string itemName)
    {
        ObjectSpec itemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[itemName];
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.GetWithDefault(Events.IsCanHoldItemOfClass, itemSpec.item.itemClass, true) == false)
            {
                return false; // need to pause and stop using the item
            }
        }

        // once we no longer have a child holding it, stop the pause and try using it again.
        return IsItemAllowed(itemName);
    }

    internal bool IsItemAllowed(string itemName)
    {
        return disallowedItems == null || disallowedItems.Contains(itemName) == false;
    }

    /// <summary>
    /// Builds the key from role and number in the same format as the one stored in
    /// disallowedSkills.
    /// </summary>
    internal bool IsAllowedToDoSkillNumber(string role, int number)
    {
        return disallowedSkills == null || disallowedSkills.Contains("{0}_skill_{1}".Insert(role, number)) == false;
    }

    internal bool IsAllowedToDoSkillNumber(string skillNumberString)
    {
        return disallowedSkills == null || disallowedSkills.Contains(skillNumberString) == false;
    }

    /// <summary>
    /// Adding an entry creates the set on demand. If the current task uses that item, the task is
    /// unassigned and the held task item is returned, and errors there are ignored. Removing the
    /// last entry sets the set back to null. Repeating an add or a remove changes nothing.
    /// </summary>
    public void SetItemDisallowed(string itemName, bool value)
    {
        if (disallowedItems == null)
        {
            if (value)
            {
                disallowedItems = new HashSet<string>();
            }
            else
            {
                return;
            }
        }

        if (!value && disallowedItems.Contains(itemName))
        {
            // to remove
            disallowedItems.Remove(itemName);
            if (disallowedItems.Count == 0)
            {
                disallowedItems = null;
            }
        }
        else if (value && !disallowedItems.Contains(itemName))
        {
            // to add
            disallowedItems.Add(itemName);

            try
            {
                // it could conceivably have been the case that even though we have the item in our inventory we were attempting to walk to it
                // this shouldn't trigger a 100% of the time
                if (o.taskfinder.currentTask != null && o.taskfinder.currentTask.task.item == itemName)
                {
                    o.taskfinder.TryUnassignTask();
                    ItemData.ReturnItemOfClass(o, "taskItem");
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Uses the same on-demand set and null-when-empty handling as SetItemDisallowed; disallowing
    /// the current task's key unassigns the task but returns no item.
    /// </summary>
    internal void SetSkillDisallowed(string difficultyIcon, bool value)
    {
        if (disallowedSkills == null) // delayed instantiation
        {
            if (value)
            {
                disallowedSkills = new HashSet<string>();
            }
            else
            {
                return;
            }
        }

        if (!value && disallowedSkills.Contains(difficultyIcon))
        {
            // to remove
            disallowedSkills.Remove(difficultyIcon);
            if (disallowedSkills.Count == 0)
            {
                disallowedSkills = null;
            }
        }
        else if (value && !disallowedSkills.Contains(difficultyIcon))
        {
            // to add
            disallowedSkills.Add(difficultyIcon);

            // Matches the current task by rebuilding its tag_skill_number key; errors are
            // swallowed as in SetItemDisallowed.
            try
            {
                // it could conceivably have been the case that even though we have the item in our inventory we were attempting to walk to it
                // this shouldn't trigger a 100% of the time
                if (o.taskfinder.currentTask != null &&
                    "{0}_skill_{1}".Insert(o.taskfinder.currentTask.task.taskfinderTag,
                        o.taskfinder.currentTask.task.skillNumber) == difficultyIcon)
                {
                    o.taskfinder.TryUnassignTask();
                }
            }
            catch (Exception)
            {
            }
        }
    }

    internal bool IsAssignedAccessory(string accessoryName)
    {
        return accessoryName == assignedAccessory;
    }

    /// <summary>
    /// Assigning a different accessory first cancels any use of the held one and returns it.
    /// Unassigning acts only when the named accessory is the one assigned.
    /// </summary>
    internal void AssignAccessory(string newAccessory, bool value)
    {
        var currentAccessory = ItemData.GetItemOfClassOnHost(o, "accessory");
        if (value) // assigning, don't need to change anything but assign
        {
            if (currentAccessory != null && newAccessory != currentAccessory.specId)
            {
                CancelPathfindToOrUsingAccessory(currentAccessory);
                currentAccessory.item.ReturnItem();
            }

            assignedAccessory = newAccessory;
        }
        else // unassigning, take off the equipped acc if the one sent is currently assigned
        {
            if (assignedAccessory == newAccessory)
            {
                CancelPathfindToOrUsingAccessory(currentAccessory);
                currentAccessory?.item.ReturnItem();
                assignedAccessory = null;
            }
        }
    }

    /// <summary>
    /// With no task, a walk to collect an item is stopped; with a task whose held item is this
    /// accessory, the task is unassigned; otherwise nothing is cancelled.
    /// </summary>
    private void CancelPathfindToOrUsingAccessory(ObjectData currentAccessory)
    {
        if (o.taskfinder.currentTask == null && (o.free.move.currentPathfind != null &&
                                                 o.free.move.currentPathfind.eventId == Events.CollectItem))
        //we're pathfinding to pick up a cap. Just stop pathfinding. Obviously if you're trying to collect a task item, it would be in your inventory already, so it won't go for this
        {
            o.free.move.currentPathfind = null;
        }
        else if (o.taskfinder.currentTask != null && currentAccessory != null &&
                 ReferenceEquals(ItemData.GetItemOnHostForTask(o, o.taskfinder.currentTask.task.item), currentAccessory))
            // task item is equal to accessory
        {
            o.taskfinder.TryUnassignTask(); //we're using the cap for some task, so stop using it and it will tidy up            
        }
    }

    /// <summary>
    /// When the model reports no accessories, this returns null, so WantsItem is false for any item
    /// that has an id.
    /// </summary>
    public string GetAssignedAccessory()
    {
        if (o.model.IsAccessoriesPresent())
        {
            return assignedAccessory;
        }

        return null;
    }

    private bool WantsItem(ObjectSpec item)
    {
        return GetAssignedAccessory() == item.id;
    }

    /// <summary>
    /// Base talent plus bonuses from hosted objects; throws if the talent id is missing from
    /// talents.
    /// </summary>
    private int GetEffectiveTalent(string talentId)
    {
        return talents[talentId] + GetTalentBonus(talentId);
    }

    public int GetTalentBonus(string talentId)
    {
        return o.hosting.GetObjectsHostedOnMe().Sum(c => c.Get<string, int>(Events.GetTalentChange, talentId));
    }

    /// <summary>
    /// Lists only the talents this staff has.
    /// </summary>
    internal Dictionary<string, int> GetTalentBonuses()
    {
        Dictionary<string, int> bonusesByTalent = new Dictionary<string, int>();
        foreach (string talentId in talents.Keys)
        {
            bonusesByTalent[talentId] = GetTalentBonus(talentId);
        }

        return bonusesByTalent;
    }

    /// <summary>
    /// Concatenates every hosted object's note for the talent without separators.
    /// </summary>
    public string GetTalentBonusNotes(string talentId)
    {
        return string.Join(string.Empty,
            o.hosting.GetObjectsHostedOnMe().Select(child => child.Get<string, string>(Events.GetTalentString, talentId))
                .ToArray());
    }

    /// <summary>
    /// Clearing the id keeps PostAssignToGameScene from replaying a work animation when the staff
    /// returns to the scene.
    /// </summary>
    private void RemovedFromGameWorld()
    {
        animationId = null;
    }

    private bool
        CanBeDeleted() // staff shouldn't be able to be deleted from shelves when managing them - they need to be fired!
    {
        return false;
    }
}
