/// <summary>
/// Listens on the grid edge worked out from the door's coord and angle. When something crosses, it
/// plays a forward or backward animation: one cycle at speed 2.5, played forward and then in
/// reverse, with a 1.6 pause.
/// </summary>
public class DoorData : ObjectDataChild
{
    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo<ObjectData, bool>(this, Events.ObjectCrossed, ObjectCrossed);
    }

    private void Load()
    {
        if (o.inGameWorld)
        {
            SetupListener();
        }
    }

    private void AddedToGameWorld()
    {
        SetupListener();
    }

    private void SetupListener()
    {
        CoordAngle coordAngle = CoordAngle.GetEdgeGridCoordAngle(o.Get<Coord>(Events.GetPositionCoord), o.Get<int>(Events.GetAngle));
        o.model.interaction.RegisterListenerAtEdge(coordAngle, this.o);
    }

    private void RemovedFromGameWorld()
    {
        // Works out the edge again from the current coord and angle, so these must still match the
        // values used when registering.
        CoordAngle coordAngle = CoordAngle.GetEdgeGridCoordAngle(o.Get<Coord>(Events.GetPositionCoord), o.Get<int>(Events.GetAngle));
        o.model.interaction.UnregisterListenerAtEdge(coordAngle, this.o);
    }

    void ObjectCrossed(ObjectData enteringObject, bool forward)
    {
        // Above 90 degrees the crossing direction is flipped. Example: angle 180 with forward true
        // plays "backward".
        if(o.Get<int>(Events.GetAngle) > 90)
        {
            forward = !forward;
        }

        o.Do<AnimationData>(Events.SetAnimation, AnimationData.Create(forward ? "forward" : "backward").Speed(2.5f).Cycles(1).ForwardAndReverse().PauseOnCycle(1.6f));
    }
}
