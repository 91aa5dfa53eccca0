/// <summary>
/// Holds the zone character and the spec id that a destroyer removes.
/// </summary>
public class DestroyerSpec : AbstractObjectSpec
{
    public char destroyZone;
    public string destroys;

    public override void CreateData(ObjectData o)
    {
        if (o.destroyer == null)
        {
            o.destroyer = new DestroyerData();
        }
    }
}
