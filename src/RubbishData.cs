/*
 * Makes litter a cleaning task and an area that guests react to. On entering the world, or after a
 * load while in it, it registers a sweeping task and listeners on its 'r'-coded tiles at its own
 * height. A guest entering one of those tiles calls EncounteredLitter. Finishing the task removes
 * the object, and removal drops its tasks and listeners. After dashing, both are torn down and
 * rebuilt.
 */
using System;
using System.Collections.Generic;

public class RubbishData : ObjectDataChild
{
    private RubbishSpec spec;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.PostLoad, PostLoad);

        o.RegisterDo<ObjectData>(this, Events.Sweep, Sweep);

        o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, TaskFinished);

        o.RegisterDo<ObjectData>(this, Events.ObjectEntered, ObjectEntered);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo(this, Events.FinishedDashing, FinishedDashing);

        o.RegisterGet<int>(this, Events.GetAccessHeight, GetAccessHeight);
        o.RegisterGet<bool>(this, Events.CanBeDeleted, CanBeDeleted);

        spec = o.GetSpec().rubbish;
    }

    private void AddedToGameWorld()
    {
        UpdateTask();
        SetUpNegativeAura();
    }

    private void PostLoad()
    {
        // After a load, only objects that are in the world register.
        if(o.inGameWorld)
        {
            UpdateTask();
            SetUpNegativeAura();
        }
    }

    /// <summary>
    /// Listener keys while registered; null before setup and after teardown.
    /// </summary>
    private HashSet<CoordHeight> negativeCoords;

    private void SetUpNegativeAura()
    {
        // Taken from the pool here and returned in UnregisterNegCoords, which expects it non-null.
        negativeCoords = HashSetPool<CoordHeight>.GetHashSet();
        // Listeners sit at the object's own height, so they only fire for objects at that level.
        int height = o.Get<int>(Events.GetPositionHeight);
        foreach (Coord c in o.map.CycleWorldCoords('r'))
        {
            negativeCoords.Add(new CoordHeight(c, height));
        }
        foreach(CoordHeight coordHeight in negativeCoords)
        {
            o.model.interaction.RegisterListenerAtCoord(coordHeight, o);
        }
    }

    private void ObjectEntered(ObjectData enteringObject)
    {
        if(enteringObject.guest != null)
        {
            enteringObject.guest.EncounteredLitter(o);
        }
    }
        
    private void UpdateTask()
    {
        o.model.tasking.RegisterTask(new Tasking.Task(o, Events.Sweep, "cleaning", Events.Sweep, "26_broom", 0, 0.5f, 'c'));
    }

    private void Sweep(ObjectData taskfinder)
    {
        // The sweep task uses SweepAnimation, 150 and the spec's cleaningDifficulty.
        taskfinder.Do(Events.StartTask, FBXSpec.SweepAnimation, 150, spec.cleaningDifficulty, "cleaning", "26_broom");
    }

    private void TaskFinished(string taskId, ObjectData taskfinder)
    {
        // Removing the object raises RemovedFromGameWorld, which clears tasks and listeners.
        o.model.RemoveObject(o);
    }

    // Action could be because of task manager, or when dashing
    private void RemovedFromGameWorld()
    {
        o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
        UnregisterNegCoords();
    }

    private void UnregisterNegCoords()
    {
        foreach (CoordHeight coordHeight in negativeCoords)
        {
            o.model.interaction.UnregisterListenerAtCoord(coordHeight, o);
        }
        negativeCoords.ReturnToHashSetPool();
        negativeCoords = null;
    }

    private void FinishedDashing()
    {
        // Teardown comes before rebuilding so no duplicate task or listener remains.
        o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
        UnregisterNegCoords();
        UpdateTask();
        SetUpNegativeAura();
    }

    private int GetAccessHeight()
    {
        return o.Get<int>(Events.GetPositionHeight);
    }

    private bool CanBeDeleted()
    {
        // Litter always refuses deletion.
        return false;
    }
}
