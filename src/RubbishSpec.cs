public class RubbishSpec : AbstractObjectSpec
{
    /// <summary>
    /// Default cleaning difficulty passed to StartTask when a sweep starts.
    /// </summary>
    public int cleaningDifficulty = 20;

    public override void Load(ObjectSpec spec)
    {

    }

    /// <summary>
    /// Only creates the data object; nothing is read from saved data here.
    /// </summary>
    public override void CreateData(ObjectData o)
    {
        if(o.rubbish == null)
        {
            // We would load the instance here but there isn't any instance data that needs to persist between sessions.
            o.rubbish = new RubbishData();
        }
    }
}
