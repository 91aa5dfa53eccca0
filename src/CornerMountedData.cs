/// <summary>
/// Places this object's meshes at the positions given by its host's tank and lines the visual up
/// with the host's position and angle. With no host it clears the copies. The box collider is
/// switched off both while the visual is being edited and after, and a collider-disable query
/// always answers true. The pick-up check returns a localized message.
/// </summary>
public class CornerMountedData : ObjectDataChild
{
    CornerMountedSpec spec;
    float[][] positions;

    public override void RegisterCallbacks()
    {
        o.PickUpChecks += PickUpCheck;
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
        o.RegisterDo<VisualObject>(this, Events.PostEditVisualObject, PostEditVisualObject);
        o.RegisterGet<bool>(this, Events.GetDisableCollider, GetDisableCollider);
        spec = o.GetSpec().cornerMounted;
    }

    void EditVisualObject(VisualObject vo)
    {
        if (!vo.usingCanvasRenderer)
        {
            SetLightPositions(vo);
            vo.boxCollider.enabled = false;
        }
    }

    void SetLightPositions(VisualObject vo)
    {
        // Without a host, any duplicated meshes are removed and nothing is placed.
        if (o.hosting.hostObject == null)
        {
            vo.ClearDuplicates();
            return;
        }

        vo.SetPositionAndAngles(o.hosting.hostObject.Get<UnityEngine.Vector3>(Events.GetPosition),
            new UnityEngine.Vector3(0, o.hosting.hostObject.Get<int>(Events.GetAngle), 0), true);
        positions = o.hosting.hostObject.tank.GetPositionsOfLights();
        // One copy of the meshes is made for each position the tank returns.
        vo.DuplicateMeshes(spec.meshNames, positions, positions.Length, true);
    }

    void PostEditVisualObject(VisualObject vo)
    {
        vo.boxCollider.enabled = false;
    }

    string PickUpCheck()
    {
        return SS.Get("cannotRemoveLightsOnceInstalled");
    }

    bool GetDisableCollider()
    {
        return true;
    }
}
