/*
 * Holds the serialized tuning for fly movement: speeds, bank strength, period and animation
 * lengths in ticks, and the water landing and take-off offsets. It also creates FlyMovementData
 * for objects that lack it.
 */
using UnityEngine;

public class FlyMovementSpec : AbstractObjectSpec {

    public float flySpeed;
    public float bankMagnitude;

    public int landingOnPerchAnimationLength;

    public int perchPeriod;

    public int preenPeriod;

    public int takeOffPerchAnimationLength;

    public int flyPeriod;

    public SerializableVector3 landingOnWaterVector;

    public int landingOnWaterAnimationLength;

    public int stayInWaterPeriod;

    public SerializableVector3 takeoffOnWaterVector;

    public int takeoffOnWaterAnimationLength;

    public override void Load(ObjectSpec spec)
    {
        if (spec.contained != null)
        {
            // Forces a group size of one for objects that use fly movement.
            spec.contained.shoalSize = 1;
        }
    }

    public override void CreateData(ObjectData o)
    {
        if (o.contained.flyMovement == null)
        {
            o.contained.flyMovement = new FlyMovementData();
        }
    }

    public Vector3 GetAdjustedLandingOnWaterVector(float volumeSizeFactor)
    {
        // Scales x and z by the volume factor but leaves height unscaled; the take-off vector
        // below works the same way.
        return new Vector3(landingOnWaterVector.x * volumeSizeFactor, landingOnWaterVector.y, landingOnWaterVector.z * volumeSizeFactor);
    }

    public Vector3 GetAdjustedTakeOffOnWaterVector(float volumeSizeFactor)
    {
        return new Vector3(takeoffOnWaterVector.x * volumeSizeFactor, takeoffOnWaterVector.y, takeoffOnWaterVector.z * volumeSizeFactor);
    }
}
