/*
 * Removes every entering object whose specId equals spec.destroys and whose coord lies in the
 * destroy zone. On AddedToGameWorld, or on Load if already in the world, it collects the zone's
 * world coords and registers as a listener at each one. On removal from the world it unregisters
 * from those same coords.
 */
using System;
using System.Collections.Generic;

public class DestroyerData : ObjectDataChild
{
    DestroyerSpec spec;
    HashSet<Coord> destroyCoords;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo<ObjectData>(this, Events.ObjectEntered, ObjectEntered);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);

        spec = o.GetSpec().destroyer;
    }

    private void Load()
    {
        if (o.inGameWorld)
        {
            SetUpDestroyCoords();
        }
    }

    private void AddedToGameWorld()
    {
        SetUpDestroyCoords();
    }

    private void SetUpDestroyCoords()
    {
        // A HashSet drops repeated coords, so each coord is registered only once.
        destroyCoords = new HashSet<Coord>();
        foreach (Coord c in o.map.CycleWorldCoords(spec.destroyZone))
        {
            destroyCoords.Add(c);
        }

        foreach (Coord c in destroyCoords)
        {
            o.model.interaction.RegisterListenerAtCoord(c, this.o);
        }
    }

    void ObjectEntered(ObjectData enteringObject)
    {
        // Both tests must pass: the entering object's coord is in the set, and its specId matches
        // exactly.
        if (destroyCoords.Contains(enteringObject.Get<Coord>(Events.GetPositionCoord)) && enteringObject.specId == spec.destroys)
        {
            enteringObject.model.RemoveObject(enteringObject);
        }
    }

    void RemovedFromGameWorld()
    {
        foreach (Coord c in destroyCoords)
        {
            o.model.interaction.UnregisterListenerAtCoord(c, this.o);
        }
    }
}
