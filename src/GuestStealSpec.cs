/// <summary>
/// Attaches a GuestStealData to the object if absent; Load reads nothing from the spec.
/// </summary>
public class GuestStealSpec : AbstractObjectSpec
{
    public override void Load(ObjectSpec spec)
    {
    }

    public override void CreateData(ObjectData o)
    {
        if (o.guestSteal == null)
        {
            o.guestSteal = new GuestStealData();
        }
    }
}
