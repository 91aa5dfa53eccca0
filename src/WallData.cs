/// <summary>
/// Gives a wall fixed rules: pick-up is refused with a message key and deletion is refused. After
/// loading, it creates a skirt at its coordinate when the immobile object at height -1 there is
/// missing or not a skirt.
/// </summary>
public class WallData : ObjectDataChild 
{
	private WallSpec spec;

	public override void RegisterCallbacks()
	{
		o.PickUpChecks += PickUpCheck;
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterGet(this, Events.CanBeDeleted, CanBeDeleted);

		spec = o.GetSpec().wall;
	}

	private string PickUpCheck()
	{
		return "cannotPickUpWalls";
	}

	public bool IgnoresCarvingTools()
	{
		return spec.ignoresCarvingTools;
	}

	private void PostLoad()
	{
		Coord mainCoord = o.Get<Coord>(Events.GetPositionCoord);
		ObjectData skirt = o.model.GetImmobileObjectAtCoord(mainCoord, -1);
		if(skirt == null || skirt.specId != "skirt")
		{
			o.model.CreateObjectInternal("skirt", mainCoord, 0, true, false);
		}
	}

	private bool CanBeDeleted()
	{
		return false;
	}
}
