/// <summary>
/// Clears duplicated meshes when the spec edits a visual, and scales cost by the host tank's volume
/// divided by 8. Example: volume 16 gives 2. With no host or no tank the multiplier is 1.
/// </summary>
public class CornerMountedSpec : AbstractObjectSpec
{
    public string[] meshNames;

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);
        spec.RegisterGet<ObjectData, float>(this, EventsSpec.GetCostMultiplierByHost, GetCostMultiplierByHost);
    }

    public override void CreateData(ObjectData o)
    {
        if (o.cornerMounted == null)
        {
            o.cornerMounted = new CornerMountedData();
        }
    }

    private void EditVisualObject(VisualObject vo)
    {
        vo.ClearDuplicates();
    }

    float GetCostMultiplierByHost(ObjectData hostObject)
    {
        if(hostObject == null || hostObject.tank == null)
        {
            return 1;
        }
        return hostObject.tank.GetVolume() / 8;
    }
}
