/*
 * Runs a flying creature's movement as an eight-state machine that advances once per DoMovement
 * event. The creature cycles between perching, taking off, flying inside its current bounds, and
 * then either landing on water to swim or flying to a perch to land. Each Start method sets the
 * state, resets counter and stores the vectors its per-tick method interpolates along. Transition
 * methods return true when their phase ends, and DoMovement then calls the next Start method; Fly
 * and Swim start their successors themselves. Position and rotation are always written to index 0
 * of the contained data.
 */
using System;
using UnityEngine;

public class FlyMovementData : ObjectDataChild
{
    private FlyMovementSpec spec;
    private ContainedData contained;

    /// <summary>
    /// Counted in game-speed ticks: it counts down toward zero while perched, flying or swimming,
    /// and counts up from zero during each animated transition.
    /// </summary>
    private int counter;

    /// <summary>
    /// Holds the counter value at which the preen blend began; zero means the blend has not yet
    /// been started during this perch.
    /// </summary>
    private int preenStartedOn;

    /// <summary>
    /// Holds the perch being used or targeted; it is set to null when flying or swimming begins.
    /// </summary>
    private PerchPoint nextPerchPoint;

    private bool onLand;

    private State state;

    /// <summary>
    /// Sentinel for GetSmallestDeltaToAdjustedBounds; a result still equal to it is treated as "no
    /// suitable bounds found".
    /// </summary>
    private static Vector3 StartingValue = new Vector3(1000, 1000, 1000);

    /// <summary>
    /// Holds the transition offset: for a perch take-off, the correction into fly bounds; for a
    /// perch landing, the start relative to the landing point; for water transitions, the total
    /// displacement.
    /// </summary>
    private Vector3 specialVector;
    /// <summary>
    /// Holds the start position for water landing and take-off, which specialVector is added to.
    /// </summary>
    private Vector3 specialVector2;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.PostAssignToGameScene2, PostAssignToGameScene2);
        // When the bounds number changes, the same handler runs again and re-chooses between
        // perching and swimming.
        o.RegisterDo(this, Events.BoundsNumberUpdated, PostAssignToGameScene2);
        o.RegisterDo(this, Events.DoMovement, DoMovement);

        // The other methods read spec and contained, so they rely on this registration having run
        // first.
        spec = o.GetSpec().contained.flyMovement;
        contained = o.contained;
    }

    private Quaternion currentRotation
    {
        get
        {
            return contained.rotation[0];
        }
    }

    private float animationTurnSpeed
    {
        get
        {
            return 1f;
        }
    }

    private Bounds adjustedBounds
    {
        get
        {
            return contained.advancedSpotMovement.adjustedBounds;
        }
    }

    private AdvancedSpotMovementData.Data advancedMovementSpecData
    {
        get
        {
            return contained.advancedSpotMovement.GetData(0);
        }
    }

    private void PostAssignToGameScene2()
    {
        // Half the time the creature starts on a random free perch; otherwise it starts swimming
        // under normal movement, with a fresh timer before it may fly out.
        if (o.model.CoinFlip())
        {
            nextPerchPoint = o.hosting.hostObject.container.GetRandomUnoccupiedPerchPoint();
            StartPerching();
        }
        else
        {
            o.Do<bool>(Events.SetNormalMovementEnabled, true);
            nextPerchPoint = null;
            state = State.Swimming;
            counter = GetFlyOutPeriod();
        }
    }

    private void DoMovement()
    {
        switch (state)
        {
            case State.Perched:
                if (Perch())
                {
                    StartTakingOffFromPerch();
                }
                break;
            case State.TakingOffPerch:
                if (TakingOffPerch())
                {
                    StartFlying(false);
                }
                break;
            case State.Flying:
                Fly();
                break;
            case State.FlyingToPerch:
                if (FlyingToPerch())
                {
                    StartLandingOnPerch();
                }
                break;
            case State.LandingOnPerch:
                if (LandingOnPerch())
                {
                    StartPerching();
                }
                break;
            case State.LandingOnWater:
                if (LandingOnWater())
                {
                    StartSwimming();
                }
                break;
            case State.Swimming:
                Swim();
                break;
            case State.TakingOffWater:
                if (TakingOffWater())
                {
                    StartFlying(true);
                }
                break;
            default:
                break;
        }
    }

    private void StartPerching()
    {
        state = State.Perched;
        // Snaps to the perch position and sit angle, and turns off normal movement so nothing else
        // moves the creature while it is perched.
        SetOffset(nextPerchPoint.position);
        contained.SetAndUpdateRotation(0, Quaternion.Euler(0, nextPerchPoint.sitAngle, 0));
        o.Do(Events.SetNormalMovementEnabled, false);

        preenStartedOn = 0;

        counter = GetPerchPeriod();
        o.Do(Events.SetAnimation, AnimationData.Create("static.land"));
    }

    private bool Perch()
    {
        counter -= ModelThread.GetGameSpeed();

        // The preen blend starts when the remaining perch time falls to five preen periods. For
        // example, with preenPeriod 20 it starts once counter is 100 or less.
        var spec2 = spec.preenPeriod * 5; //so has time to blend back.

        if (counter <= spec2 && preenStartedOn == 0)
        {
            o.Do(Events.SetAnimation, AnimationData.Create("static.land").BlendInOut("special.land"));
            // Storing a nonzero counter value stops the blend from being restarted on later ticks.
            preenStartedOn = counter;
        }

        return counter <= 0;
    }

    private void StartTakingOffFromPerch()
    {
        o.Do(Events.SetAnimation, AnimationData.Create("fly_land_takeoff"));
        counter = 0;
        state = State.TakingOffPerch;
        // The take-off end point is corrected toward the nearest fly-capable bounds (water bounds
        // excluded), so flight begins inside a fly container. The perch is then released for
        // others.
        specialVector = GetSmallestDeltaToAdjustedBounds(this.contained.offset[0] + nextPerchPoint.GetAdjustedTakeOffVector(GetFlySpeed()), true, false);
        o.hosting.hostObject.container.SetPerchPointUnoccupied(nextPerchPoint);
    }

    private bool TakingOffPerch()
    {
        counter += ModelThread.GetGameSpeed();

        // Elapsed time over the spec length is cubic-eased, so the climb starts slowly; the phase
        // ends once the eased value reaches 1.
        var norm = GoEaseCubic.EaseIn(counter / (float)spec.takeOffPerchAnimationLength);

        this.SetOffset(Vector3.Lerp(nextPerchPoint.position, nextPerchPoint.position + specialVector + nextPerchPoint.GetAdjustedTakeOffVector(GetFlySpeed()), norm));
        return norm >= 1;
    }

    private void StartFlying(bool upDown)
    {
        // If no fly container holds the current position, the creature jumps to a random free
        // perch instead of flying.
        var containerNum = o.hosting.hostObject.container.GetContainerContainingPosition(o.contained.offset[0], false, true, false, false);

        if (containerNum == -1)
        {
            Debug.LogWarning("Could not find a fly container in this location. Jump to random perch.");
            nextPerchPoint = o.hosting.hostObject.container.GetRandomUnoccupiedPerchPoint();
            StartPerching();
            return;
        }


        o.contained.MoveToBounds(containerNum);

        state = State.Flying;
        counter = GetFlyPeriod();
        o.Do(Events.SetAnimation, AnimationData.Create("fly"));
        nextPerchPoint = null;
        // Sets the pitch to -5 degrees after a water take-off and to 5 degrees after a perch
        // take-off.
        if (upDown)
        {
            contained.SetAndUpdateRotation(0, Quaternion.Euler(currentRotation.eulerAngles.SetX(-5)));
        }
        else
        {
            contained.SetAndUpdateRotation(0, Quaternion.Euler(currentRotation.eulerAngles.SetX(5)));
        }
    }

    private void Fly()
    {
        // The flight timer only gates the landing checks below; flying itself continues until one
        // of them fires.
        counter -= ModelThread.GetGameSpeed();

        Vector3 forward = currentRotation * Vector3.forward;

        AddOffset(forward * GetFlySpeed() * ModelThread.GetGameSpeed());

        var ray1 = new Ray(o.contained.offset[0], forward * -1f);

        float dist;

        if (adjustedBounds.IntersectRay(ray1, out dist))
        {
            // Taking the absolute value with a 0.01 floor keeps 1/dist positive and finite.
            dist = Mathf.Max(0.01f, Mathf.Abs(dist));
            if (dist < 1)
            {
                Vector3 euler = currentRotation.eulerAngles;
                
                int gs = ModelThread.GetGameSpeed();
                // Turning grows as the wall gets closer. For example, with dist 0.5, fly speed
                // 0.02 and game speed 1: 2 × 50 × 0.02 × 1 = 2 degrees this tick.
                float turnSpeed = Mathf.Max(1f / dist, 0f) * 50 * GetFlySpeed() * gs;
                
                euler.y += advancedMovementSpecData.leftRight * turnSpeed;
                // Pitch changes only near the floor or ceiling, at a tenth of the yaw rate.
                euler.x += GetXTurn(o.contained.offset[0], dist * forward, adjustedBounds) * turnSpeed*0.1f;
                
                // The lerp is repeated once per game-speed tick so the bank settles at about the
                // same rate at any speed. Dividing the target by gs cancels the gs already inside
                // turnSpeed.
                for (int i = 0; i < gs; i++)
                {
                    euler.z = Mathf.LerpAngle(euler.z, turnSpeed * -advancedMovementSpecData.leftRight * spec.bankMagnitude / gs, 0.25f);
                }

                contained.SetAndUpdateRotation(0, Quaternion.Euler(euler));
            }
            else
            {
                //recover from bank
                Vector3 euler = currentRotation.eulerAngles;

                // Roll eases toward level by a quarter of the remaining angle per game-speed tick.
                for (int i = 0; i < ModelThread.GetGameSpeed(); i++)
                {

                    euler.z = Mathf.LerpAngle(euler.z, 0, 0.25f);
                }

                contained.SetAndUpdateRotation(0, Quaternion.Euler(euler));
            }
        }
        else
        {
            // If the ray misses the bounds, the creature is snapped to the nearest point on them
            // and turned to face their centre.
            TeleportToBounds();
        }

        if (!adjustedBounds.Contains(o.contained.offset[0])) //if far out of the bounds alltogether.
        {
            TeleportToBounds();
        }

        // Both checks run on every tick. Water landing may begin once the timer expires, but
        // perching is only tried after 150 further ticks.
        if (counter <= 0 && IsWaterContainerBelow())
        {
            StartLandingOnWater();
        }

        if (counter <= -150 && IsPerchAvailableInContainer())
        {
            StartFlyingToPerch();
        }
    }

    private bool IsPerchAvailableInContainer()
    {
        var container = o.hosting.hostObject.container;
        // Writes nextPerchPoint even when the result is null.
        nextPerchPoint = container.GetRandomPerchPointInContainerNumber(o.contained.myBoundsNumber);
        return nextPerchPoint != null;
    }

    private bool IsWaterContainerBelow()
    {
        // The probe point is the landing vector, rotated by yaw only and added to the current
        // position; the container flags restrict the search to water containers.
        var containerNum = o.hosting.hostObject.container.GetContainerContainingPosition(this.contained.offset[0] + Quaternion.Euler(0, currentRotation.eulerAngles.y, 0) * spec.GetAdjustedLandingOnWaterVector(o.animal.GetVolumeSizeFactor()), false, false, true, false);

        return containerNum != -1;
    }

    /// <summary>
    /// Returns -1 within 0.2 of the floor while heading down and +1 within 0.2 of the ceiling while
    /// heading up. Added to pitch, this turns the creature away from that surface.
    /// </summary>
    private static float GetXTurn(Vector3 pos, Vector3 distAndDir, Bounds adjustedBounds)
    {
        if (pos.y < adjustedBounds.min.y + 0.2f && distAndDir.y < 0)
        {
            return -1f;
        }

        if (pos.y > adjustedBounds.max.y - 0.2f && distAndDir.y > 0)
        {
            return 1f;
        }
     
        return 0f;
    }

    private void TeleportToBounds()
    {
        SetOffset(adjustedBounds.ClosestPoint(o.contained.offset[0]));
        contained.SetAndUpdateRotation(0, Quaternion.LookRotation(adjustedBounds.center-this.contained.offset[0]));
    }

    private void StartFlyingToPerch()
    {
        state = State.FlyingToPerch;
    }

    private bool FlyingToPerch()
    {
        Vector3 forward = currentRotation * Vector3.forward;

        AddOffset(forward * GetFlySpeed() * ModelThread.GetGameSpeed());
        // Each tick the creature turns 10% of the way toward the landing position while it keeps
        // moving forward.
        contained.SetAndUpdateRotation(0, Quaternion.Lerp(currentRotation, Quaternion.LookRotation(nextPerchPoint.GetFinalLandingPosition() - contained.offset[0], new Vector3(0, 1, 0)), 0.1f));

        // The approach ends once the creature is within the perch's landing distance for the
        // current fly speed.
        return (nextPerchPoint.GetFinalLandingPosition() - contained.offset[0]).magnitude < nextPerchPoint.GetLandingVectorMagnitude(GetFlySpeed());
    }

    private void StartLandingOnPerch()
    {
        state = State.LandingOnPerch;
        counter = 0;
        // Stores the start position relative to the landing point; LandingOnPerch scales this
        // offset down to zero.
        specialVector = (contained.offset[0] - nextPerchPoint.GetFinalLandingPosition());
    }

    private bool LandingOnPerch()
    {
        counter += ModelThread.GetGameSpeed();

        var norm = counter / (float)spec.landingOnPerchAnimationLength;

        //quicker downward.
        float v1Weight = 1f - (GoEaseCubic.EaseOut(norm));
        float v2Weight = 1f - (GoEaseCubic.EaseIn(norm));

        // x and z use the ease-out weight and y uses the ease-in weight, so the horizontal and
        // vertical offsets shrink at different rates.
        Vector3 newAddition = new Vector3(specialVector.x * v1Weight, specialVector.y * v2Weight, specialVector.z * v1Weight);

        SetOffset(nextPerchPoint.GetFinalLandingPosition() + newAddition);

        // The landing animation blend reaches full weight after a quarter of the landing duration.
        o.Do(Events.SetAnimation, AnimationData.Create("fly").ManualBlend("fly_land_landing", Mathf.Clamp01(norm * 4)));

        // Remapping norm × 2 − 1 holds the approach heading for the first half of the landing,
        // then eases toward the take-off direction. For example, norm 0.75 gives 0.5 before
        // easing.
        var normNoLinear = GoEaseQuadratic.EaseOut(Mathf.Clamp01(norm * 2 - 1));

        var q1 = Quaternion.LookRotation(specialVector*-1, new Vector3(0, 1, 0));

        var q2 = Quaternion.LookRotation(nextPerchPoint.takeOffVector);

        contained.SetAndUpdateRotation(0, Quaternion.Lerp(q1, q2, normNoLinear));

        return counter >= spec.landingOnPerchAnimationLength;
    }

    private void StartLandingOnWater()
    {
        state = State.LandingOnWater;

        Vector3 offsetFromNow = contained.offset[0] + Quaternion.Euler(0, currentRotation.eulerAngles.y, 0) * spec.GetAdjustedLandingOnWaterVector(o.animal.GetVolumeSizeFactor());

        // The target is corrected into the nearest water-capable bounds, excluding fly-only
        // bounds.
        Vector3 v1 = offsetFromNow + GetSmallestDeltaToAdjustedBounds(offsetFromNow, false, true);

        specialVector = v1 - contained.offset[0];
        specialVector2 = contained.offset[0];
        counter = 0;

    }

    private bool LandingOnWater()
    {
        counter += ModelThread.GetGameSpeed();

        var norm = counter / (float)spec.landingOnWaterAnimationLength;

        var normEased = GoEaseCubic.EaseOut(norm);

        // Moves in a straight line from the start, with ease-out so the descent slows near the
        // water.
        SetOffset(specialVector2 + specialVector * normEased);

        o.Do(Events.SetAnimation, AnimationData.Create("fly").ManualBlend("fly_water_landing", Mathf.Clamp01(norm * 4)));

        if (counter < spec.landingOnWaterAnimationLength)
        {
            Vector3 euler = currentRotation.eulerAngles;
            // DeltaAngle maps roll into the range -180 to 180 so it decays the short way. For
            // example, a roll of 350 becomes -10, then -7.5 after one tick at speed 1.
            euler.z = Mathf.DeltaAngle(0f, euler.z) * (Mathf.Pow(0.75f, ModelThread.GetGameSpeed()));
            contained.SetAndUpdateRotation(0, Quaternion.Euler(euler));
        }
        else
        {
            // At the end, pitch and roll are cleared and only yaw is kept.
            contained.SetAndUpdateRotation(0, Quaternion.Euler(currentRotation.eulerAngles.SetZ(0).SetX(0)));
        }

        return counter >= spec.landingOnWaterAnimationLength;
    }

    private void StartSwimming()
    {
        // With no host object the state stays LandingOnWater, and LandingOnWater keeps returning
        // true, so the swim start is retried every tick.
        if (o.hosting.hostObject != null)
        {
            var containerNum = o.hosting.hostObject.container.GetContainerContainingPosition(this.contained.offset[0], false, false, true, false);

            if (containerNum == -1)
            {
                Debug.LogWarning("Could not find a water container in this location. Jump to random.");
                containerNum = o.hosting.hostObject.container.GetRandomContainer(false, false, true, false);
            }

            o.contained.MoveToBounds(containerNum);

            // Cancels any pending target move and hands motion back to normal movement for
            // swimming.
            o.Do(Events.CancelDoAtTarget);
            o.Do(Events.SetNormalMovementEnabled, true);
            nextPerchPoint = null;
            state = State.Swimming;
            counter = GetFlyOutPeriod();
            o.Do(Events.SetAnimation, AnimationData.Create("move"));
        }
    }

    private void Swim()
    {
        counter -= ModelThread.GetGameSpeed();
        // An expired timer is not enough: the creature also needs a fly container ahead before it
        // takes off.
        if (counter <= 0 && IsFlyContainerAbove())
        {
            StartTakingOffWater();
        }
    }

    private bool IsFlyContainerAbove()
    {
        var containerNum = o.hosting.hostObject.container.GetContainerContainingPosition(this.contained.offset[0] + Quaternion.Euler(0, currentRotation.eulerAngles.y, 0) * spec.GetAdjustedTakeOffOnWaterVector(o.animal.GetVolumeSizeFactor()), false, true, false, false);

        return containerNum != -1;
    }

    private void StartTakingOffWater()
    {
        state = State.TakingOffWater;

        Vector3 offsetFromNow = contained.offset[0] + Quaternion.Euler(0, currentRotation.eulerAngles.y, 0) * spec.GetAdjustedTakeOffOnWaterVector(o.animal.GetVolumeSizeFactor());

        // The take-off target is corrected into fly-capable bounds, excluding normal water bounds.
        Vector3 v1 = offsetFromNow + GetSmallestDeltaToAdjustedBounds(offsetFromNow, true, false);

        specialVector = v1 - contained.offset[0];
        specialVector2 = contained.offset[0];
        counter = 0;

        // Turns off normal movement so it does not fight the scripted take-off path.
        o.Do(Events.SetNormalMovementEnabled, false);
    }

    private bool TakingOffWater()
    {
        counter += ModelThread.GetGameSpeed();

        var norm = counter / (float)spec.takeoffOnWaterAnimationLength;

        var normEased = GoEaseCubic.EaseIn(norm);

        SetOffset(specialVector2 + specialVector * normEased);

        o.Do(Events.SetAnimation, AnimationData.Create("move").ManualBlend("fly_water_takeoff", Mathf.Clamp01(norm * 4)));

        return counter >= spec.takeoffOnWaterAnimationLength;
    }

    private void AddOffset(Vector3 toAdd)
    {
        SetOffset(o.contained.offset[0] + toAdd);
    }

    private void SetOffset(Vector3 v)
    {
        contained.SetAndUpdateOffset(0, v);
    }

    /// <summary>
    /// Returns the shortest vector from "from" into any allowed adjusted bounds. Each box is shrunk
    /// to 95% of its size so the point lands slightly inside. If "from" is already inside a shrunk
    /// box the result is zero, and it is also zero, with a warning, when no bounds qualify.
    /// </summary>
    private Vector3 GetSmallestDeltaToAdjustedBounds(Vector3 from, bool includeFly, bool includeWater)
    {
        //get smallest
        Vector3 retVal = StartingValue;
        var i = 0;
        foreach (var bounds in contained.advancedSpotMovement.allAdjustedBounds)
        {

            // The index i must advance on every path so it keeps matching the container numbering;
            // land-only containers are always skipped.
            if (!includeFly && o.hosting.hostObject.container.IsFlyOnlyByNumber(i))
            {
                i++;
                continue;
            }

            if (!includeWater && o.hosting.hostObject.container.IsNormalByNumber(i))
            {
                i++;
                continue;
            }

            if (o.hosting.hostObject.container.IsLandOnlyByNumber(i))
            {
                i++;
                continue;
            }

            Bounds reducedBounds = bounds;

            // Setting size keeps the centre, so the box shrinks evenly on all sides.
            reducedBounds.size = 0.95f * reducedBounds.size;

            var closestPoint = reducedBounds.ClosestPoint(from);

            closestPoint = closestPoint - from;

            if (closestPoint.sqrMagnitude < retVal.sqrMagnitude)
            {
                retVal = closestPoint;
            }
            i++;
        }


        if (retVal == StartingValue)
        {
            Debug.LogWarning("Warning: " + o + "Could not find appropriate bound.");
            return default(Vector3);
        }

        return retVal;
    }

    private float GetFlySpeed()
    {
        // The volume size factor scales both this speed and the horizontal parts of the water
        // vectors.
        return spec.flySpeed * o.animal.GetVolumeSizeFactor();
    }

    private int GetFlyOutPeriod()
    {
        // Picks a random 50–100% of the spec period, rounded. For example, a stayInWaterPeriod of
        // 400 gives 200 to 400 ticks.
        return Mathf.RoundToInt(spec.stayInWaterPeriod * o.model.RandomRange(0.5f, 1f));
    }

    private int GetFlyPeriod()
    {
        return Mathf.RoundToInt(spec.flyPeriod * o.model.RandomRange(0.5f, 1f));
    }

    private int GetPerchPeriod()
    {
        return Mathf.RoundToInt(spec.perchPeriod * o.model.RandomRange(0.5f, 1f));
    }

    private enum State
    {
        Perched,
        TakingOffPerch,
        Flying,
        LandingOnWater,
        Swimming,
        TakingOffWater,
        FlyingToPerch,
        LandingOnPerch
    }
}
