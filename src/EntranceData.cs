/*
 * Runs an entrance: while open it spawns guests on a timer and charges the entrance price for
 * each, and while closed it periodically sends every guest home. Arriving objects that find no
 * free entry cell wait in a pair of queues, one of objects and one of their uids, and one of them
 * is placed every 60 updates once a cell frees. Load turns the uid queue back into objects, and
 * PostLoad adds skirt objects on marked cells that lack one. The entrance also removes leaving
 * objects and refuses deletion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EntranceData : ObjectDataChild {
    const float Slowdown = 1000;

    const float GuestNumberUpscaler = 1.35f;

    /// <summary>
    /// Reduced by game speed; adding the interval rather than assigning it carries any overshoot
    /// into the next gap.
    /// </summary>
    public int ticksUntilNextGuest;

    public bool open;

    public bool lockedClosed;

    public int queueCounter;

    /// <summary>
    /// Kept in step with objectsTryingToEnter: both are enqueued and dequeued together, and Load
    /// rebuilds the object queue from it.
    /// </summary>
    public Queue<int> objectUIDsTryingToEnter = new Queue<int>();
    Queue<ObjectData> objectsTryingToEnter = new Queue<ObjectData>();

    public int sendHomeCounter;

    EntranceSpec spec;

    public override void RegisterCallbacks() {
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.OnUpdate += Update;
        o.model.AddUpdateObject(o);
        o.RegisterDo<ObjectData>(this, Events.ObjectLeavingAquarium, ObjectLeavingAquarium);
        o.RegisterDo<ObjectData>(this, Events.StaffLeavingAquarium, StaffLeavingAquarium);
        o.RegisterGet<bool>(this, Events.CanBeDeleted, CanBeDeleted);

        spec = o.GetSpec().entrance;
    }

    void Load(){
        foreach(int uid in objectUIDsTryingToEnter){
            objectsTryingToEnter.Enqueue(o.model.GetObjectByUID(uid));
        }
        o.Do(Events.SetAnimation, AnimationData.Create("static"));
    }

    void Update() {
        if (open){
            ticksUntilNextGuest -= ModelThread.GetGameSpeed();

            //time for new guest
            if (ticksUntilNextGuest <= 0){
                // With no free entry cell nothing is added, so the spawn is retried on the next
                // update.
                if (CreateObject()){
                    ticksUntilNextGuest += GetTicksBetweenGuests();
                }
            }
        } else {
            // Counts plain updates, not game speed; on reaching zero it sends guests home and then
            // waits sendHomePeriod more.
            sendHomeCounter--;
            if (sendHomeCounter <= 0){
                SendHomeOrStopAllGuests(true);
                sendHomeCounter += Parameters.values.sendHomePeriod;
            }
        }
        queueCounter--;
        // The head waits if no cell is free, and either way the 60-update delay restarts.
        if (queueCounter <= 0 && objectsTryingToEnter.Count > 0){
            Coord coord = GetRandomFreeEntranceCoord();
            if (coord != null){
                ObjectData o2 = objectsTryingToEnter.Dequeue();
                o.model.PlaceObjectAtCoordWithAngle(o2,coord, o.Get<int>(Events.GetAngle));
                objectUIDsTryingToEnter.Dequeue();
            }
            queueCounter = 60;
        }
    }

    int GetTicksBetweenGuests() {
        // The rate is guests per hour from the player's rank; for example, a rate of 4 gives a gap
        // of a quarter of TicksInHour.
        return Mathf.RoundToInt(DateAndTimeData.TicksInHour / GetEntranceRate());
    }

    

    float GetEntranceRate() {
        return o.model.gameParameters.GetEntranceRate(o.model.playerData.resources.GetFractionalRankNumber());
    }

    internal void SetOpen() {
        open = true;
    }

    int GetEntrancePrice() {
        return o.model.playerData.resources.GetEntrancePrice();
    }

    bool CreateObject() {
        Coord coord = GetRandomFreeEntranceCoord();
        if (coord != null){
            o.model.CreateFree(spec.creates, coord, o.Get<int>(Events.GetAngle));
            o.Do(Events.PlaySound, "create");

            if (!o.model.gameParameters.noEntrancePrice){
                o.model.playerData.resources.ChangeMoneyAt(GetEntrancePrice(), coord.ToVector() + new Vector3(0,2,0), ResourceData.MoneyType.EntranceTickets);
            }
            RenderThread.Do(()=>{
                GlobalSave.instance.AddValue("guests");
            });
            return true;
        }
        return false;
    }

    

    /// <summary>
    /// Returns the first cell that CycleWorldCoords yields for the enter zone, or null when it
    /// yields none.
    /// </summary>
    public Coord GetRandomFreeEntranceCoord(){
        foreach(Coord coord in o.map.CycleWorldCoords(spec.enterZone)){
            return coord;
        }
        return null;
    }

    internal CoordAccess GetRandomLeaveCoordAngle(){
        HashSet<CoordAngle> coords = o.map.GetWorldCoordsWithAngle(spec.leaveZone);
        // Picks an index in [0, Count) and walks the set to it; an empty set logs a warning and
        // returns a default CoordAccess.
        int generateNumber = o.model.RandomRange(0, coords.Count);
        int height = o.Get<int>(Events.GetAccessHeight);
        foreach(CoordAngle ca in coords){
            if (generateNumber <= 0){
                return new CoordAccess(ca, height);
            }
            generateNumber--;
        }
        coords.ReturnToHashSetPool();
        Debug.LogWarning("Warning: No leave coords in object's map. "  + o.ToString());
        return new CoordAccess();
        
    }

    internal IEnumerable<Coord> CycleAllWalkableCoords(){
        return o.map.CycleWorldCoords(spec.enterZone, spec.leaveZone);
    }

    internal void AddToEnterQueue(ObjectData enteringObject){
        Coord coord = GetRandomFreeEntranceCoord();
        if (coord != null){
            o.model.PlaceObjectAtCoordWithAngle(enteringObject,coord, o.Get<int>(Events.GetAngle));
        } else {
            objectsTryingToEnter.Enqueue(enteringObject);
            objectUIDsTryingToEnter.Enqueue(enteringObject.uid);
        }
    }

    /// <summary>
    /// Closing sends every guest home; opening clears each guest's current path instead.
    /// </summary>
    internal void ToggleOpen(){
        open = !open;
        SendHomeOrStopAllGuests(!open);
    }

    void SendHomeOrStopAllGuests(bool sendHome){
        foreach(ObjectData guest in o.model.CycleObjectsByHasSpec("guest")){
            if (sendHome){
                guest.guest.HeadToExit(GuestData.Moodlet.None, true);
            } else {
                guest.free.move.currentPathfind = null;
            }
        }
    }

    void PostLoad(){
        // Each cell marked 'x' or '.' in the map, turned by the entrance's angle, gets a skirt
        // unless one is already there.
        foreach(Coord coord in o.GetSpec().map.CycleCoords(o.immobile.angle, new char[]{'x', '.'}, o.immobile.coord)){
            ObjectData od = o.model.GetImmobileObjectAtCoord(coord, -1);
            if (od == null || od.specId != "skirt"){
                o.model.CreateObjectInternal("skirt", coord, 0, true);
            }
        }
    }

    void ObjectLeavingAquarium(ObjectData leavingObject){
        o.model.RemoveObject(leavingObject);
    }

    void StaffLeavingAquarium(ObjectData leavingObject){
        leavingObject.RemoveFromGameWorld(true);
    }

    /// <summary>
    /// Entrances can never be deleted.
    /// </summary>
    bool CanBeDeleted(){
        return false;
    }

}

public class EntranceSpec : AbstractObjectSpec {

    public char enterZone;

    public char leaveZone;

    public string creates;

    public override void CreateData(ObjectData o){
        if (o.entrance == null){
            o.entrance = new EntranceData();
        }
    }
}
