/// <summary>
/// Spawns spec.creates at its own coord and angle after a random delay, and keeps doing so until
/// spec.count objects have been made. Example: period 10 at game speed 3 runs 10, 7, 4, 1, -2, so
/// the spawn comes on the fourth update.
/// </summary>
public class CreatorData : ObjectDataChild
{
    public int counter;
    public int period;

    CreatorSpec spec;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Create, Create);
        o.OnUpdate += Update;
        o.model.AddUpdateObject(o);
        spec = o.GetSpec().creator;
    }

    private void Create()
    {
        SetNewPeriodValue();
    }

    private void SetNewPeriodValue()
    {
        // The random range comes from spec.period[0] and spec.period[1], so the spec must give
        // both.
        period = o.model.RandomRange(spec.period[0], spec.period[1]);
    }

    void Update()
    {
        if(counter >= spec.count)
        {
            return;
        }

        period -= ModelThread.GetGameSpeed();
        if(period <= 0)
        {
            CreateObject();
            counter++;
            SetNewPeriodValue();
        }
    }

    void CreateObject()
    {
        o.model.CreateFree(spec.creates, o.Get<Coord>(Events.GetPositionCoord), o.Get<int>(Events.GetAngle));
    }
}
