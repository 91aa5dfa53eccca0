/// <summary>
/// Names the spec to spawn, the random range of the delay and how many to spawn.
/// </summary>
public class CreatorSpec : AbstractObjectSpec
{
    public string creates;
    public int[] period;
    public int count;

    public override void CreateData(ObjectData o)
    {
        if (o.creator == null)
        {
            o.creator = new CreatorData();
        }
    }
}
