/// <summary>
/// The skirting laid along each wall and under each entrance, on layer -1 below the wall. It has
/// no settings: the map and fbx parts place and draw it, and MoveTool never picks it up.
/// </summary>
public class SkirtSpec : AbstractObjectSpec {
	public override void CreateData(ObjectData o) { if(o.skirt == null) o.skirt = new SkirtData(); }
}
