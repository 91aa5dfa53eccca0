/// <summary>
/// Holds tuning values for land movement and, on load, sets the shoal size of the spec's contained
/// part to 1. CreateData attaches a LandMovementData when the object has none. SlideIntoWater holds
/// the slide speed and allowed gap to water.
/// </summary>
public class LandMovementSpec : AbstractObjectSpec {
    public int climbOutAfter;
    public float walkSpeed;
    public float turnSpeed;
    public int baskingPeriod;
    public float ignoreXPercentOfClimb;
    public float adjustBoundsXZSizeAdd;
    public SlideIntoWater slideIntoWater;
    public bool notAllowedOnIce;

    public override void Load(ObjectSpec spec) { if (spec.contained != null) spec.contained.shoalSize = 1; }

    public override void CreateData(ObjectData o) { if (o.contained.landMovement == null) o.contained.landMovement = new LandMovementData(); }
}

public class SlideIntoWater {
    public float slideSpeed;
    public float minDistanceToWater;
    public float maxDistanceToWater;
}
