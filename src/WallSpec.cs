/// <summary>
/// Holds the wall's carving-tool flag and gives an object a WallData if it has none.
/// </summary>
public class WallSpec : AbstractObjectSpec 
{
	public bool ignoresCarvingTools;

	public override void Load(ObjectSpec spec)
	{
	}

	public override void CreateData(ObjectData o)
	{
		if(o.wall == null) o.wall = new WallData();
	}
}
