/// <summary>
/// Base for spec parts: CreateData is required; the load and search-tag hooks default to doing
/// nothing.
/// </summary>
public abstract class AbstractObjectSpec
{
	public abstract void CreateData(ObjectData parent);

	public virtual void PreLoad(ObjectSpec spec)
	{
	}

	public virtual void Load(ObjectSpec spec)
	{
	}

	public virtual void PostLoad(ObjectSpec spec)
	{
	}

	public virtual void UpdateSearchTags(ObjectSpec spec)
	{
	}
}
