/// <summary>
/// Marks an object as skirting. The model creates and removes it together with its wall.
/// </summary>
public class SkirtData : ObjectDataChild {
	public override void RegisterCallbacks() {
	}
}
