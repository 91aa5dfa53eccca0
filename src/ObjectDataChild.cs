/*
 * Base for data parts: Setup links the owner, then registers the part's callbacks.
 */
using Newtonsoft.Json;

public abstract class ObjectDataChild
{
	[JsonIgnore]
	public ObjectData o;

	public abstract void RegisterCallbacks();

	public void Setup(ObjectData o)
	{
		this.o = o;
		RegisterCallbacks();
	}
}
