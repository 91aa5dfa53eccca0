/// <summary>
/// Anything Store loads by id from data files and tags with the mod it came from (null for base
/// data).
/// </summary>
public interface ISpec {
	string GetId();
	void SetModInfo(ModInfo modInfo);
}
