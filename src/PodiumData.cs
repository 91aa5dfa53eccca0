/*
 * Runs a podium where a staff member gives a scheduled talk, and turns that talk's point values
 * into the podium's stats and into prestige for guests. The schedule is a list whose element 0 is
 * today's talk. HomeTime rotates the list, and UpdateTask registers the GiveTalk task while
 * today's talk is set and not yet started. When the tasking system calls GiveTalk, the staff
 * member is attached, and DoTalkUpdate moves the timer through walk, turn and talk phases until
 * Leave zeroes the stats and completes the task. Talk points reach the point generator through
 * CachePointGeneratorValues. Init chains IsAttractedByMe into that generator's attraction checks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class PodiumData : ObjectDataChild
{
    /// <summary>
    /// The value -1 means no talk is in progress. Otherwise it counts game-speed ticks since
    /// GiveTalk, and DoTalkUpdate compares it with walkPeriod, turnPeriod and talkPeriod.
    /// </summary>
    public int timer;
    /// <summary>
    /// Set when the talk animation begins and cleared by HomeTime, GiveTalk or removal. While it is
    /// true, IsTimeForTalk is false, so no second task is registered that day.
    /// </summary>
    public bool startedTalk;
    /// <summary>
    /// Zero means no staff member is at the podium. Load uses this field to find the person again
    /// through CachePerson.
    /// </summary>
    public int personUID;
    /// <summary>
    /// Where the staff member stood when GiveTalk ran. It is the start of the walk-in lerp and the
    /// base for walkPeriod, so it must be set whenever personUID is nonzero.
    /// </summary>
    public Coord originalPosition;
    public int talkPeriod;

    public TalkData talkType;
    public List<TalkData> talkSchedule; // element 0 is today's dequeuing entry
    public int daysBetweenTalks;
    /// <summary>
    /// Load and CachePerson rebuild these private fields from the public ones above.
    /// </summary>
    PodiumSpec spec;
    Vector3 walkToPosition;
    ObjectData person;
    float speed;
    float turnSpeed;
    int walkPeriod;
    int turnPeriod;

    /// <summary>
    /// The staff task-speed factor, capped at 1.25. It shortens talkPeriod, is passed to the talk
    /// animation, and a value above 1 picks the "greatTalk" prestige text.
    /// </summary>
    private float staffSkillFactorCache;

    AnimalStats stats;

    private bool taskActive;

    /// <summary>
    /// The default talk, which GetAvailableTalks always offers. It fills new schedules and replaces
    /// talks that are no longer available.
    /// </summary>
    private static TalkData AquariumInfo = new TalkData() {
        name = "aquariumInfo",
        pvs = new PointValueSet(0,0,4)
    };

    /// <summary>
    /// Offered by GetAvailableTalks only when at least one tank is within spec.range.
    /// </summary>
    private static TalkData AquariumMaintenance = new TalkData() {
        name = "aquariumMaintenance",
        pvs = new PointValueSet(0,50,0)
    };



    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.OnUpdate += Update;
        o.model.AddUpdateObject(o);
        o.RegisterGet(this, Events.GetAnimalStats, GetAnimalStats);
        o.RegisterDo<ObjectData>(this, Events.GiveTalk, GiveTalk);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterGet(this, Events.GetBubbleAddHeight, GetBubbleAddHeight);
        o.RegisterDo<List<PrestigeData>, ObjectData>(this, Events.AddPrestigeData, AddPrestigeData);
        o.RegisterGet(this, Events.GetViewPeriod, GetViewPeriod);
		o.RegisterGet(this, Events.GetViewPercentage, GetViewPercentage);

        o.RegisterGet(this, Events.DoesNotContributeToCombinedPointValueObjective, DoesNotContributeToCombinedPointValueObjective);
        o.RegisterGet<string, bool>(this, Events.HasRoleSkillLevel, HasRoleSkillLevel);
        o.RegisterDo(this, Events.HomeTime, HomeTime);

		// The spec is cached last. Create and GetAvailableTalks read it only after registration.
		spec = o.GetSpec().podium;
    }

    /// <summary>
    /// A new podium starts with a one-day schedule holding AquariumInfo.
    /// </summary>
    private void Create()
    {
        SetupStats();

        talkSchedule = new List<TalkData>();
        talkSchedule.Add(AquariumInfo);
    }

    private void Init()
    {
        // If a point generator is present, guests are drawn only while they have not yet heard the
        // current talk.
        if(o.pointGenerator != null)
        {
            o.pointGenerator.OtherAttractedChecks += IsAttractedByMe;
        }
    }

    private void Update()
    {
        DoTalkUpdate();
    }

    private void Load()
    {
        // The walk position must be cached before CachePerson, because walkPeriod is measured from
        // walkToPosition.
        CacheWalkToPosition();
        CachePerson();
        SetupStats();
    }

    private void PostLoad()
    {
        // Talk points are restored only if a talk was under way and its staff member still
        // resolves to an object.
        if(startedTalk && person != null)
        {
            CachePointGeneratorValues();
        }

        UpdateTask();
    }

    private void SetupStats()
    {
        // Starts from the spec's stats with every point value zeroed, so an idle podium yields
        // nothing until a talk begins.
        stats = new AnimalStats();
        stats.ecology = new AnimalStats.EcologyValue();
        stats.science = new AnimalStats.ScienceValue();
        stats.Load(o.GetSpec(), 0);

        stats.ecology.value = 0;
        stats.science.value = 0;
        stats.prestige.value = 0;
        stats.UpdateBasicPoints();
        o.pointGenerator.UpdatePointValue();
    }

	private void AddedToGameWorld()
	{
        UpdateTask();


        CacheWalkToPosition();

        // Rechecks each scheduled day against the talks now in range. For example, after the
        // podium moves away from every tank, any animal or maintenance talk becomes AquariumInfo.
        // Contains uses TalkData equality, so freshly built animal talks still match by name and
        // insert.
        for(int i = 0; i < talkSchedule.Count; ++i)
        {
            if(!GetAvailableTalks().Contains(talkSchedule[i]))
            {
                talkSchedule[i] = AquariumInfo;
            }
        }

        // Clears any in-progress talk state carried over from before placement.
        timer = -1;
        startedTalk = false;
	}

    private void CacheWalkToPosition()
    {
		// Rotates the spec's center offset by the podium's Y angle and adds the podium position,
		// giving where the staff member stands to talk.
		walkToPosition = Quaternion.Euler(0f, o.Get<int>(Events.GetAngle), 0f) * o.Get<Vector3>(Events.GetCenter) + o.Get<Vector3>(Events.GetPosition);
    }

    private void UpdateTask()
    {
        if(IsTimeForTalk())
        {
            // The task carries the skill number taken from the current talk's difficulty.
            // HasRoleSkillLevel builds the same number.
            o.model.tasking.RegisterTask(new Tasking.Task(o, Events.GiveTalk, "talking", Events.GiveTalk, "50_mic_headset", ChemistrySpec.GetSkillNumberFromDifficulty(GetTalkDifficulty()), 1));
        }
        else
        {
            o.model.tasking.MarkTaskComplete(o, Events.GiveTalk);
        }
    }

    private void GiveTalk(ObjectData taskfinder)
    {
        // A talk that has gone out of range, or a null entry, falls back to AquariumInfo, so the
        // lines below always have points to use.
        if(!GetAvailableTalks().Contains(GetCurrentTalk()))
        {
            talkSchedule[0] = AquariumInfo;
        }
        // A timer of 0 starts the walk-in phase in DoTalkUpdate.
        timer = 0;
        startedTalk = false;
        personUID = taskfinder.uid;
        originalPosition = taskfinder.Get<Coord>(Events.GetPositionCoord);
        // This must run before the skill lookup below, because it sets person, speed and the walk
        // and turn periods.
        CachePerson();

        int staffSkill = person.staff.GetSkillLevel("talking", GetTalkDifficulty(), o.model.tasking.GetTask(o, Events.GiveTalk).item);
        int d = GetTalkDifficulty();
        staffSkillFactorCache = Mathf.Min(StaffData.CalculateTaskSpeed(d, staffSkill), 1.25f);
        // Example: a defaultTalkPeriod of 100 with a factor of 1.25 gives 80 ticks, and a factor
        // of 0.5 gives 200.
        talkPeriod = Mathf.RoundToInt(Parameters.values.defaultTalkPeriod / staffSkillFactorCache);

        taskfinder.Do<ObjectData>(Events.AttachToHost, o);
        // Lifting the staff member out of walk space lets WalkIn and Turn set the position
        // directly.
        taskfinder.free.move.LiftOutOfWalkSpaceTemporarily();
    }

    private void HomeTime()
    {
        // Moves today's entry to the end so tomorrow's entry becomes element 0. For example, [A,
        // B, C] becomes [B, C, A]. Null entries rotate too, so an empty day stays in the cycle.
        talkSchedule.Add(talkSchedule[0]);
        talkSchedule.RemoveAt(0);
        startedTalk = false;
        UpdateTask();
    }

    private bool IsTimeForTalk()
    {
        return GetCurrentTalk() != null && !startedTalk;
    }

    private AnimalStats GetAnimalStats()
    {
        return stats;
    }

    private void DoTalkUpdate()
    {
        // Example with walkPeriod 10, turnPeriod 2 and talkPeriod 80: ticks 1–9 walk in, 10–11
        // turn, 12–91 talk, and from 92 the staff member leaves. The range checks still pick the
        // right phase when a large game speed skips ticks.
        if(personUID != 0 && person != null && timer != -1)
        {
            // If the staff member has dropped the task, the talk ends early.
            if(person.taskfinder.currentTask == null)
            {
                Leave();
                return;
            }
            timer += ModelThread.GetGameSpeed();

            if(timer > 0 && timer < walkPeriod)
            {
                WalkIn((float)timer / walkPeriod);
                return;
            }
            if(timer  > 0 && timer < walkPeriod + turnPeriod)
            {
                // Snaps to the exact target in case the last walk step stopped short.
                person.free.SetPosition(walkToPosition.SetY(0.15f));
                Turn((float)(timer - walkPeriod) / turnPeriod);
                return;
            }
            if(timer >= talkPeriod + walkPeriod + turnPeriod)
            {
                Leave();
                return;
            }
            // This branch runs once per talk. It faces the audience, starts the animation for
            // talkPeriod, and pushes the talk's points to the generator.
            if(timer >= walkPeriod + turnPeriod && !startedTalk)
            {
                person.free.SetAngle(Utility.Mod(Mathf.RoundToInt(o.Get<int>(Events.GetAngle) + spec.talkAngle), 360));
                person.Do<string, int, float, string>(Events.StartTaskCustom, FBXSpec.TalkAnimation, talkPeriod, staffSkillFactorCache, "talking");
                CachePointGeneratorValues();
                startedTalk = true;
            }
        }
    }

    /// <summary>
    /// Interpolates the facing from the reverse of the talk direction (angle + talkAngle − 180) to
    /// the talk direction as v goes from 0 to 1. With angle 90 and talkAngle 0, v = 0 gives 270, v
    /// = 0.5 gives 0, and v = 1 gives 90.
    /// </summary>
    private void Turn(float v)
    {
        person.Do(Events.SetAnimation, AnimationData.Create("move").ManualBlend("turnRight", 1f, turnSpeed * 0.75f).Speed(speed).IsMovement());
        person.free.SetAngle(Utility.Mod(Mathf.RoundToInt(o.Get<int>(Events.GetAngle) + spec.talkAngle - 180 + 180 * v), 360));
    }

    private void CachePointGeneratorValues()
	{
        if(person == null)
        {
            Debug.LogWarning("Warning: No talking staff inside podium but asked to CachePointGeneratorValues().");
            return;
        }

		// The three point types are rounded to ints from the current talk's point set.
		stats.ecology.value = Mathf.RoundToInt(GetCurrentTalk().pvs[PointType.Ecology]);
        stats.science.value = Mathf.RoundToInt(GetCurrentTalk().pvs[PointType.Science]);
		stats.prestige.value = Mathf.RoundToInt(GetCurrentTalk().pvs[PointType.Prestige]);

		// Having the person stats affect podium stats is a bit fiddly. person wasn't originally intended to have an AnimalStats, so we'll just propagate to every object they own, not just those that reference their stats.
		foreach (var objectOnPerson in person.hosting.GetObjectsHostedOnMe())
		{
			objectOnPerson.Do<AnimalStats>(Events.UpdateTalkStats, stats);
		}

		stats.UpdateBasicPoints();

        o.pointGenerator.UpdatePointValue();
    }

    private int GetTalkDifficulty()
    {
        // With no talk or no point set, the difficulty falls back to 10.
        if(GetCurrentTalk() == null || GetCurrentTalk().pvs == null)
        {
            return 10;
        }

        TalkData td = GetCurrentTalk();
        // Ecology and science are scaled down before prestige is added. For example, if the two
        // multipliers were 5 and 0.2, AquariumMaintenance (0, 50, 0) would give round(50 / 5 ×
        // 0.2) = 2.
        return Mathf.RoundToInt(((td.pvs[PointType.Ecology]
                    + td.pvs[PointType.Science])
                    / Parameters.values.ecologyAndScienceTalkMultiplier
                    + td.pvs[PointType.Prestige])
                    * Parameters.values.talkDifficultyMultiplier);
    }

    private void AddPrestigeData(List<PrestigeData> list, ObjectData guest)
    {
        if(person == null) {
            return;
        }

        SeenHistory seh = guest.guest.seen;
        // The prestige is scaled by how much of the talk is still left to see. The fraction is
        // granted at random: 4 × 0.6 = 2.4 gives 2, plus 1 with a 40% chance.
        float pValue = stats.prestige.value * GetViewPercentage();
        int pTruncVal = (int)pValue;
        int p = pTruncVal + (o.model.RandomRange(0f, 1f) < pValue % 1f ? 1 : 0);
        int i;
        TalkData td = GetCurrentTalk();
        string id = td.id;
        string niceName = td.insert != null ? SS.Get(td.name + ".thought", SS.Get(td.insert)) : SS.Get(td.name + ".thought");
        // Only a guest's first hearing of a talk id gives prestige. The id is recorded even when p
        // is 0, so a late arrival forfeits it. Objects on the staff member can still add their own
        // prestige each time.
        if(!seh.unique.TryGetValue(id, out i))
        {
            if(p > 0)
            {
                list.Add(new PrestigeData(p, SS.Get(staffSkillFactorCache > 1 ? "greatTalk" : "okTalk", niceName, person.name, o.name), o, guest, "Talk", td.id));
            }
            seh.unique[id] = 1;
        }
		foreach (var objectOnPerson in person.hosting.GetObjectsHostedOnMe())
		{
			objectOnPerson.Do<List<PrestigeData>, ObjectData>(Events.AddPrestigeData, list, guest);
		}
    }

    private void WalkIn(float t)
    {
        person.Do(Events.SetAnimation, AnimationData.Create("move").Speed(speed).IsMovement());
        // The height is fixed at 0.15 for the whole lerp, as in the turn phase and in Leave.
        Vector3 v = Vector3.Lerp(originalPosition.ToVector(), walkToPosition, t).SetY(0.15f);
        person.free.SetPosition(v);
    }

    /// <summary>
    /// Undoes GiveTalk. startedTalk stays true, so the podium registers no new task until HomeTime.
    /// </summary>
    private void Leave()
    {
        timer = -1;
        person.hosting.DetachFromHost();
        person.free.SetPosition(o.Get<Vector3>(Events.GetPosition).SetY(0.15f));
        person = null;
        personUID = 0;
        originalPosition = null;
        stats.ecology.value = 0;
        stats.science.value = 0;
        stats.prestige.value = 0;
        stats.UpdateBasicPoints();
        // Passing true keeps the cached per-view income from the talk rather than recomputing it
        // from the zeroed stats.
        o.pointGenerator.UpdatePointValue(true);
        o.model.tasking.MarkTaskComplete(o, Events.GiveTalk);
    }

    private void CachePerson()
    {
        if(personUID != 0)
        {
            person = o.model.GetObjectByUID(personUID);
            if(person != null)
            {
                speed = person.free.move.GetAdjustedSpeed();
                turnSpeed = SingletonPrefab<Backbone>.instance.store.parameters.moveSpecTurnSpeed * speed;
                // Example: a distance of 6 at speed 0.5 gives walkPeriod 12 and turnPeriod 2.
                walkPeriod = Mathf.RoundToInt((walkToPosition - originalPosition.ToVector()).magnitude / speed);
                turnPeriod = Mathf.RoundToInt(1 / speed);
            }
            else
            {
                // Clearing the UID keeps DoTalkUpdate idle.
                personUID = 0;
                Debug.LogWarning("Warning: person UID was not a person");
            }
        }
    }

    private float GetBubbleAddHeight()
    {
        return 1.82f;
    }

    private void RemovedFromGameWorld()
    {
        o.model.tasking.RemoveAllTasksAssociatedWithObject(o);

        // Ensure stats have been reset, since AddedToGameWorld won't be called after being stored.
        stats.ecology.value = 0;
        stats.science.value = 0;
        stats.prestige.value = 0;
        stats.UpdateBasicPoints();
        o.pointGenerator.UpdatePointValue();

        timer = -1;
        startedTalk = false;
        // Detaches the staff member the same way as Leave. The task is not marked complete here,
        // because all of the podium's tasks were removed above.
        if(person != null)
        {
            person.hosting.DetachFromHost();
            person.free.SetPosition(o.Get<Vector3>(Events.GetPosition).SetY(0.15f));
            person = null;
            personUID = 0;
            originalPosition = null;
        }
    }

    private int GetViewPeriod()
    {
        // Gives the ticks left until the staff member leaves, capped at defaultTalkPeriod. For
        // example, talkPeriod 80, walk 10, turn 2 and timer 50 give 42. When idle it returns 0,
        // which makes PointGeneratorData fall back to a sum-based view length.
        return timer > -1 ? Mathf.Min(talkPeriod + walkPeriod + turnPeriod - timer, Parameters.values.defaultTalkPeriod) : 0;
    }

	private float GetViewPercentage()
	{
		// Before the periods are computed, for example when no staff member is cached yet, guests
		// get full value.
		if (walkPeriod == 0 || turnPeriod == 0 || talkPeriod == 0)
			return 1.0f;

		// How long we can be viewing the podium for, until the guest can't view us.
		float maxViewPeriod = Mathf.Clamp01((float)Parameters.values.defaultTalkPeriod / talkPeriod);

		// How long we have been viewing a talk for (not walking in etc).
		var viewTime = talkPeriod - Parameters.values.talkGracePeriod;
		var myViewPeriod = Mathf.Max(0, timer - walkPeriod - turnPeriod - Parameters.values.talkGracePeriod);
		// Example: defaultTalkPeriod 100, talkPeriod 125, grace 10, walk 10, turn 2 and timer 52.
		// maxViewPeriod is 0.8, myViewPeriod is 30, and (115 − 30) / 115 ≈ 0.74, which is the
		// result.
		float myViewPeriodPercentage = Mathf.Clamp01((float)(viewTime - myViewPeriod) / viewTime);

		return Mathf.Min(maxViewPeriod, myViewPeriodPercentage);
	}

    /// <summary>
    /// AquariumInfo always comes first. AquariumMaintenance is added once if any tank is in range.
    /// After that comes one animal talk per animal spec hosted on those tanks, so two tanks of the
    /// same species yield a single talk.
    /// </summary>
    internal List<TalkData> GetAvailableTalks()
    {
        List<TalkData> l = new List<TalkData>();
        l.Add(AquariumInfo);
        ObjectData o2;

        HashSet<ObjectSpec> specChecker = new HashSet<ObjectSpec>();
        bool foundTank = false;
        HashSet<Coord> fullRangeCoords = o.map.GetCoords('x');
        HashSet<Coord> rangeCoords = Coord.GetCoordsWithinRange(fullRangeCoords, o.Get<Coord>(Events.GetPositionCoord), spec.range);
        // Both coordinate sets are pooled. The full set goes back as soon as the range subset is
        // built, and the subset goes back after the scan.
        fullRangeCoords.ReturnToHashSetPool();
        foreach (var c in rangeCoords)
        {
            o2 = o.model.GetImmobileObjectAtCoord(c);
            if(o2 != null && o2.tank != null)
            {
                if(!foundTank)
                {
                    l.Add(AquariumMaintenance);
                    foundTank = true;
                }

                foreach(var animal in o2.hosting.GetObjectsHostedOnMe())
                {
                    if(animal.animal != null && !specChecker.Contains(animal.GetSpec()) && IsAnimalWorthyOfTalk(animal))
                    {
                        l.Add(new TalkData() {
                            name = "animalTalk",
                            insert = animal.GetModifiedId(),
                            pvs = ConvertAnimalToTalkPoints(animal)
                        });
                        specChecker.Add(animal.GetSpec());
                    }
                }
            }
        }
        rangeCoords.ReturnToHashSetPool();

        return l;
    }

    private bool IsAnimalWorthyOfTalk(ObjectData animal)
    {
        return true;
    }

    /// <summary>
    /// Sets a single point type, chosen by which stat the fully grown spec carries: prestigeTalk is
    /// checked first, then ecology, then science.
    /// </summary>
    private PointValueSet ConvertAnimalToTalkPoints(ObjectData animal)
    {
        AnimalStats statsCopy = animal.GetSpec().Get<AnimalStats>(EventsSpec.GetAnimalStatsFullyGrown);
        int ecology = 0;
        int science = 0;
        int prestige = 0;
        if(statsCopy.prestigeTalk != null)
        {
            prestige = Mathf.RoundToInt(statsCopy.prestige.value * Parameters.values.prestigeTalkMultiplier);
        }
        else if(statsCopy.ecology != null)
        {
            ecology = statsCopy.prestige.value * Parameters.values.ecologyAndScienceTalkMultiplier;
        }
        else if(statsCopy.science != null)
        {
            science = statsCopy.prestige.value * Parameters.values.ecologyAndScienceTalkMultiplier;
        }
        return new PointValueSet(ecology, science, prestige);
    }

    private bool IsAttractedByMe(ObjectData o)
    {
        if(o == null || o.guest == null || GetCurrentTalk() == null)
        {
            return false;
        }

        TalkData td = GetCurrentTalk();

        // A guest is drawn only by a talk id it has not yet heard.
        bool attracted = !o.guest.seen.unique.ContainsKey(td.id);
        if(!attracted)
        {
            string thoughtKey = td.id + "AlreadyThought";
            // A guest who has heard the talk gets one zero-value "already heard" thought per talk,
            // tracked under the id plus "AlreadyThought". This happens only while a staff member
            // is present.
            if(person != null && !o.guest.seen.unique.ContainsKey(thoughtKey))
            {
                string niceName = td.insert != null ? SS.Get(td.name + ".thought", SS.Get(td.insert)) : SS.Get(td.name + ".thought");
                o.guest.AddThought(0, SS.Get("alreadyHeardTalk", niceName, person.name, o.name), "Talk", td.id);
                o.guest.seen.unique[thoughtKey] = 1;
            }
        }
        return attracted;
    }

    private bool DoesNotContributeToCombinedPointValueObjective()
    {
        return true;
    }

    private bool HasRoleSkillLevel(string skillLevel)
    {
        // The string must be "talking_skill_" plus the same skill number that UpdateTask puts on
        // the task.
        return skillLevel == ("talking_skill_" + ChemistrySpec.GetSkillNumberFromDifficulty(GetTalkDifficulty()));
    }

    internal void SetTalkOnDay(TalkData td, int dayNumber)
    {
        // dayNumber must be an existing index. Replacing entry 0 changes today's task, hence
        // UpdateTask.
        talkSchedule[dayNumber] = td;
        UpdateTask();
    }

    internal bool HasTalk(string talkType)
    {
        foreach(var talk in talkSchedule)
        {
            // Only insert is compared, so this matches animal talks by animal id. A null talkType
            // matches any entry whose insert is null.
            if(talk != null && talk.insert == talkType)
            {
                return true;
            }
        }
        return false;
    }

    internal TalkData GetCurrentTalk()
    {
        return talkSchedule[0];
    }

    internal int GetDaysUntilNextTalk()
    {
        // Returns 0 if today's talk is still to come. Otherwise it returns the first later day
        // that has a talk, so [started A, null, B] gives 2. If only today's started talk exists,
        // it returns Count, the day it rotates back. It returns −2 when there is no talk at all.
        if(GetCurrentTalk() != null && !startedTalk)
        {
            return 0;
        }
        for(int i = 1; i < talkSchedule.Count; ++i)
        {
            if(talkSchedule[i] != null)
            {
                return i;
            }
        }
        if(GetCurrentTalk() != null)
        {
            return talkSchedule.Count;
        }
        return -2;
    }

    internal void RemoveTalkFromSchedule(int index)
    {
        // The schedule never shrinks below one entry, so GetCurrentTalk's index 0 stays valid. The
        // last entry is nulled instead of removed.
        if(talkSchedule.Count == 1)
        {
            talkSchedule[0] = null;
            return;
        }
        talkSchedule.RemoveAt(index);
    }


    internal TalkData GetTalkForDay(int dayNumber)
	{
        // Indexes past the end return null after a warning instead of throwing.
        if(dayNumber >= talkSchedule.Count)
        {
            Debug.LogWarning("dayNumber greater than number of scheduled talks. Mismatch between UI and data.");
            return null;
        }
        return talkSchedule[dayNumber];
    }

    internal int GetScheduleCount() {
	    return talkSchedule.Count;
    }
}
