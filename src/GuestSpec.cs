/// <summary>
/// Attaches a GuestData to the object unless one is already present.
/// </summary>
public class GuestSpec : AbstractObjectSpec
{
    public override void CreateData(ObjectData o)
    {
        if (o.guest == null)
        {
            o.guest = new GuestData();
        }
    }
}
