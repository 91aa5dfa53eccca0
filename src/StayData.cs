/*
 * Places an object inside its container and then animates it in place on each movement step. The
 * first ContainedGetStarting call picks a starting spot using one of several strategies: a fixed
 * fraction of the bounds, a free perch point, a tile centre, clumping next to same-spec siblings,
 * or random. It also sets the facing angle, the water-wobble phase and the height. After
 * placement, DoMovement runs the periodic animation, the feed turn, the constant spin and the
 * wobble offset. FeedAtLocation starts a feed turn, and the periodic animation is skipped while
 * that turn runs. RemovedFromGameWorld zeroes the position and timers and frees any perch point,
 * so the next placement starts fresh.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class StayData : ObjectDataChild {
    public float m, n, y;
    public float angle = 0;
    StaySpec spec;
    ContainedData contained;

    int animationTimer;
    int feedingFrames = 0;
    int feedingCounter = 0;
    Quaternion startFeedRotation, endFeedRotation;
    int attemptCounter = 0;

    Vector3 positionWobble;
    int wobbleCounterX;
    int wobbleCounterY;
    int wobbleCounterZ;
    bool updatePositionEndOfFrame = false;

    public override void RegisterCallbacks () {
        o.RegisterGet<Bounds,Vector3,Vector3> (this, Events.ContainedGetStarting, ContainedGetStarting);
        o.RegisterGet<bool> (this, Events.IsAllowedOnLand, IsAllowedOnLand);
        o.RegisterGet<bool> (this, Events.IsAllowedOnIce, IsAllowedOnIce);
        o.RegisterGet<bool> (this, Events.IsAllowedInNormalContainer, IsAllowedInNormalContainer);
        o.RegisterDo (this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo (this, Events.DoMovement, DoMovement);
        o.RegisterDo (this, Events.FeedAtLocation, FeedAtLocation);
        o.RegisterDo (this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo (this, Events.SizeUpdated, SizeUpdated);
        spec = o.GetSpec ().contained.stay;
        contained = o.contained;
    }

    /// <summary>
    /// Returns the local starting position as (m, y, n). The caller's bounds b are in the
    /// container's space.
    /// </summary>
    Vector3 ContainedGetStarting (Bounds b, Vector3 p) {

        // m and n are both zero only before the first placement or after RemovedFromGameWorld
        // resets them. Otherwise the stored spot is kept and only the animation phase is redrawn.
        if (m == 0 && n == 0) {
            // first time this is called, randomize starting positions
            Vector3 fixedP = spec.fixedPositionInBounds;
            // The fixed position is a fraction of the bounds on each axis. For example, x = 0.5
            // with size.x 4 and min.x -2 gives m = 0. An all-zero value means the option is
            // unused.
            if (fixedP != default (Vector3)) {
                m = fixedP.x * b.size.x + b.min.x;
                n = fixedP.z * b.size.z + b.min.z;
                y = fixedP.y * b.size.y + b.min.y;
            } else if (spec.appearOnPerch) {
                myPerchPoint = o.hosting.hostObject.container.GetRandomUnoccupiedPerchPoint ();
                Vector3 landPos = myPerchPoint.GetFinalLandingPosition ();
                m = landPos.x;
                n = landPos.z;
                y = landPos.y;
            } else if (spec.centerOfTilesOnly) {
                // Rounding to whole numbers snaps the object onto a tile centre. The y value is
                // left for the height step below.
                m = Mathf.RoundToInt (o.model.RandomRange (0f, 1f) * b.size.x + b.min.x);
                n = Mathf.RoundToInt (o.model.RandomRange (0f, 1f) * b.size.z + b.min.z);
            } else if (spec.clump != null) {
                List<ObjectData> otherClumpers = ListPool<ObjectData>.GetList ();
                // Siblings are other objects with the same spec in the same bounds slot of the
                // same host.
                otherClumpers.AddRange (o.hosting.hostObject.hosting.GetObjectsHostedOnMe ().Where (child => { return child.specId == o.specId && child.contained.myBoundsNumber == o.contained.myBoundsNumber && child != o; }));
                if (otherClumpers.Count > 0) {
                    if (spec.clump.copyAngle) {
                        angle = otherClumpers[0].contained.rotation[0].eulerAngles.y + Mathf.RoundToInt (o.model.RandomRange (-1f, 1f) * spec.clump.angleVariance);
                    }

                    // set up animation
                    if (spec.doAnimationPeriodically != null) {
                        // Offsetting from the first sibling's timer by up to outOfSyncFrames keeps
                        // the clump's animations close together but not exactly in step.
                        animationTimer = otherClumpers[0].contained.stay.animationTimer + Mathf.RoundToInt (o.model.RandomRange (-1f, 1f) * spec.doAnimationPeriodically.outOfSyncFrames);
                    }

                    Vector3 randomPosSearch = new Vector3 ();
                    attemptCounter = 0;
                    bool failed = false;
                    Vector3 curPos;
                    // Each sibling is visited in turn, and six directions at 60° steps are tried
                    // around it. A candidate lies between 1 and clumpingFactor times
                    // clump.distance away from that sibling.
                    for (int k = 0; k < otherClumpers.Count; k++) {
                        curPos = otherClumpers[k].contained.offset[0];
                        for (int i = 0; i < 360; i += 60) {
                            attemptCounter++;
                            // A direction is skipped when the random draw exceeds k, so later
                            // siblings get tried more often.
                            if (o.model.RandomRange (0, otherClumpers.Count) > k) continue;
                            randomPosSearch = curPos + Quaternion.Euler (0, i, 0) * new Vector3 (o.model.RandomRange (1f, Parameters.values.clumpingFactor) * spec.clump.distance, 0, 0);
                            // A candidate is accepted if it lies inside the shrunk bounds and no
                            // sibling is closer than clump.distance. The flag set here stops both
                            // loops.
                            if (!IsOutOfBounds (randomPosSearch, b) && IsNotOccupied (otherClumpers, randomPosSearch)) {
                                failed = true;
                                break;
                            }
                        }
                        if (failed) break;

                        // if at end of loop, pick randomly
                        if (k == otherClumpers.Count - 1) {
                            // Each pass adds six attempts per sibling. With two siblings, the
                            // counter reaches 12, 24, 36, 48 and then 60, so the fifth pass falls
                            // back to a random spot. That random spot ignores the annulus and the
                            // spacing.
                            if (attemptCounter > 50) {
                                randomPosSearch = GetRandomPosition (b);
                            } else {
                                // loop around again!
                                k = -1;
                            }
                        }
                    }
                    m = randomPosSearch.x;
                    n = randomPosSearch.z;
                } else {
                    // The first clump member goes to a random spot. It faces the bounds centre,
                    // with up to 35° of random turn either way.
                    ChooseRandomPosition (b);
                    Quaternion look = Quaternion.LookRotation (b.center - new Vector3 (m, 0, n));
                    angle = look.eulerAngles.y + o.model.RandomRange (-35, 35);
                }
                otherClumpers.ReturnToListPool ();
            } else {
                ChooseRandomPosition (b, spec.appearOnIce || spec.appearOnLand);
            }
        } else {
            if (spec.doAnimationPeriodically != null) {
                animationTimer = Mathf.RoundToInt (o.model.RandomRange (-1f, 1f) * spec.doAnimationPeriodically.outOfSyncFrames);
            }
        }

        if(angle != 0) {
            o.contained.rotation[0] = Quaternion.Euler(0, angle,0);
        }

        if(spec.addWaterWobble != 0) {
            // Each axis counter starts at a random phase within the period, so nearby objects do
            // not bob in unison.
            int period = GetWaterPeriod();
            wobbleCounterX = o.model.RandomRange(0, period);
            wobbleCounterY = o.model.RandomRange(0, period);
            wobbleCounterZ = o.model.RandomRange(0, period);
            GenerateAdjustedBounds();
            UpdatePositionWobble();
            // The view position is pushed later on the model thread, because the wobble offset is
            // added to the host position and the object's offset.
            ModelThread.DoLate(()=> {
                o.Do(Events.ViewPositionUpdatedByIndex, o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + o.contained.offset[0] + positionWobble, 0);
            });
        }

        // generate height
        if (y == 0) {
            // A spec height of 0 means the object sits on the sand at (m, n). Otherwise the height
            // is measured up from the bottom of the bounds.
            y = spec.height == 0 ? GetSandHeight () : spec.height + b.min.y;
        }

        return new Vector3 (m, y, n);
    }

    /// <summary>
    /// A changeWaterPeriod of 0 selects the default of 600 steps per wobble cycle.
    /// </summary>
    int GetWaterPeriod () {
        if (spec.changeWaterPeriod != 0) {
            return spec.changeWaterPeriod;
        }
        return 600;
    }

    PerchPoint myPerchPoint;
    /// <summary>
    /// After a reload, no perch point is held, so the stored position is used to occupy the
    /// matching perch again.
    /// </summary>
    void PostAssignToGameScene () {
        if (spec.appearOnPerch && myPerchPoint == null && o.hosting.hostObject != null && o.hosting.hostObject.container != null) {
            myPerchPoint = o.hosting.hostObject.container.OccupyPerchPointByPosition (new Vector3 (m, y, n));
        }
    }

    Vector3 mySize;
    void SizeUpdated () {
        GenerateAdjustedBounds();
    }
    /// <summary>
    /// The footprint is made square using the larger of x and z, so the wobble room stays the same
    /// however the object is turned.
    /// </summary>
    void GenerateAdjustedBounds () {
        mySize = o.Get<Bounds>(Events.GetAdjustedAngleZeroBounds).size;
        mySize.x = Mathf.Max(mySize.x, mySize.z);
        mySize.z = mySize.x;
    }
    
    bool IsNotOccupied (List<ObjectData> otherClumpers, Vector3 newPos) {
        // A spot counts as free when every sibling's stored (m, n) is at least 0.99 times
        // clump.distance away, measured on the ground plane only.
        return otherClumpers.FirstOrDefault (c => (new Vector3 (c.contained.stay.m, 0, c.contained.stay.n) - newPos.SetY (0)).magnitude < spec.clump.distance * 0.99f) == null;
    }

    bool IsOutOfBounds (Vector3 newPos, Bounds b) {
        // Bounds is a struct copy, so shrinking it here leaves the caller's bounds unchanged.
        // Setting the size keeps the centre. For example, size 4 with annulus 0.4 becomes 3.2.
        b.size = new Vector3 (b.size.x - spec.containerAnnulus * 2, b.size.y, b.size.z - spec.containerAnnulus * 2);
        return !b.Contains (newPos);
    }

    void ChooseRandomPosition (Bounds b, bool includeHeight = false) {
        // The spot stays at least containerAnnulus from each side. With size.x 4, min.x -2 and
        // annulus 0.4, m falls in [-1.6, 1.6].
        m = o.model.RandomRange (0f, 1f) * (b.size.x - spec.containerAnnulus * 2) + b.min.x + spec.containerAnnulus;
        n = o.model.RandomRange (0f, 1f) * (b.size.z - spec.containerAnnulus * 2) + b.min.z + spec.containerAnnulus;
        if (includeHeight) {
            y = o.model.RandomRange (0f, 1f) * b.size.y + b.min.y;
        }
    }

    Vector3 GetRandomPosition (Bounds b) {
        return new Vector3 (o.model.RandomRange (0f, 1f) * b.size.x + b.min.x, 0, o.model.RandomRange (0f, 1f) * b.size.z + b.min.z);
    }

    private void DoMovement () {
        // run animations
        if (spec.doAnimationPeriodically != null && spec.doAnimationPeriodically.animationId != null && feedingFrames == 0) {
            DoAnimationPeriodically ();
        }

        // feed rotation
        if (feedingFrames > 0) {
            UpdateFeedingRotation ();
        }

        // rotate constantly
        if(spec.rotateConstantly != 0) {
            o.contained.SetAndUpdateRotation(0, Quaternion.Euler(0, spec.rotateConstantly * ModelThread.GetGameSpeed(), 0) * o.contained.rotation[0]);
        }

        UpdatePositionWobble();
        // Once wobble has started, this flag stays set and the view position is resent on every
        // step.
        if(updatePositionEndOfFrame) {
            o.Do(Events.ViewPositionUpdatedByIndex, o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + o.contained.offset[0] + positionWobble, 0);
        }
    }

    void UpdatePositionWobble () {
        if (spec.addWaterWobble != 0) {
            wobbleCounterX += ModelThread.GetGameSpeed ();
            wobbleCounterY += ModelThread.GetGameSpeed ();
            wobbleCounterZ += ModelThread.GetGameSpeed ();
            int period = GetWaterPeriod();
            Vector3 maxTranslation = GetWaterWobble();
            // Each axis follows a sine wave with one cycle per period. Its amplitude comes from
            // GetWaterWobble.
            positionWobble.x = Mathf.Sin (wobbleCounterX * 2 * Mathf.PI / period) * maxTranslation.x;
            positionWobble.y = Mathf.Sin (wobbleCounterY * 2 * Mathf.PI / period) * maxTranslation.y;
            positionWobble.z = Mathf.Sin (wobbleCounterZ * 2 * Mathf.PI / period) * maxTranslation.z;
            updatePositionEndOfFrame = true;
        }
    }

    Vector3 GetWaterWobble () {
        // The free room is the container's half-extents minus half of the squared footprint,
        // floored at zero and then scaled by addWaterWobble. An object that fills the container
        // does not wobble.
        Vector3 extents = contained.GetBounds().extents - mySize / 2f;
        if(extents.x < 0) {
            extents.x = 0;
        }
        if(extents.y < 0) {
            extents.y = 0;
        }
        if(extents.z < 0) {
            extents.z = 0;
        }
        return spec.addWaterWobble * extents;
    }

    void FeedAtLocation () {
        // do feed animation
        if (spec.doFeedAnimation != null && (spec.doAnimationPeriodically == null || animationTimer < spec.doAnimationPeriodically.pause)) {
            try {
                // The clip length is doubled to count in frames. If the geometry or clip lookup
                // throws, the catch below leaves the feeding state untouched and no turn happens.
                int frames = o.GetSpec ().fbx.GetGeometries ().FirstOrDefault ().g.GetAnimationLengthInFrames ("feed") * 2;
                int cycles = spec.doFeedAnimation.cycles + o.model.RandomRange (0, 3) - 1;
                int pauseAtBeg = Mathf.RoundToInt (spec.doFeedAnimation.pauseAtBeg * o.model.RandomRange (0.66f, 1.33f));
                int pauseOnCycle = Mathf.RoundToInt (spec.doFeedAnimation.pauseOnCycle * o.model.RandomRange (0.66f, 1.33f));
                o.Do (Events.SetAnimation, AnimationData.Create ("feed").Cycles (cycles).PauseAtBeg (pauseAtBeg * ModelThread.timeStepSeconds).PauseOnCycle (pauseOnCycle * ModelThread.timeStepSeconds).ReturnTo ("static"));
                // The total length covers the cycles, the start pause and the pauses between
                // cycles. For example, 2 cycles of 40 frames with pauses of 10 and 5 gives 2·40 +
                // 10 + 1·5 = 95.
                feedingFrames = cycles * frames + pauseAtBeg + (cycles - 1) * pauseOnCycle;
                feedingCounter = 0;
                startFeedRotation = o.contained.rotation[0];
                // The turn angle is rotateDuringFeed scaled by 0.66 to 1.33, in a random
                // direction.
                endFeedRotation = startFeedRotation * Quaternion.Euler (0, o.model.RandomRange(0.66f, 1.33f) * spec.doFeedAnimation.rotateDuringFeed * o.model.RandomMinusOneOrOne(), 0);
            } catch (Exception) { }
        }
    }

    void UpdateFeedingRotation () {
        feedingCounter += ModelThread.GetGameSpeed ();

        float t;
        // In the first half the ease runs from 0 to 1, and in the second half from 1 back to 0.
        // The object turns to endFeedRotation and then back. Both halves use integer halves of
        // feedingFrames.
        if (feedingCounter < feedingFrames / 2) {
            t = Mathf.Clamp01 (GoEaseQuadratic.EaseInOut (feedingCounter, 0f, 1, feedingFrames / 2));
        } else {
            t = Mathf.Clamp01 (GoEaseQuadratic.EaseInOut (feedingCounter - feedingFrames / 2, 1, -1, feedingFrames / 2));
        }
        o.contained.SetAndUpdateRotation (0, Quaternion.Lerp (startFeedRotation, endFeedRotation, t));

        if (feedingCounter >= feedingFrames) {
            feedingFrames = 0;
            feedingCounter = 0;
        }
    }

    void DoAnimationPeriodically () {
        // The timer grows by the game speed on each step and triggers the animation once it
        // reaches pause.
        animationTimer += ModelThread.GetGameSpeed ();
        if (animationTimer >= spec.doAnimationPeriodically.pause) {
            AnimationData animationData = AnimationData.Create (spec.doAnimationPeriodically.animationId).Cycles (spec.doAnimationPeriodically.cycles).PauseOnCycle (spec.doAnimationPeriodically.holdLastFrame * ModelThread.timeStepSeconds).ReturnTo ("static");
            if (spec.doAnimationPeriodically.forwardAndReverse) animationData.ForwardAndReverse ();
            o.Do (Events.SetAnimation, animationData);
            try {
                int frames = o.GetSpec ().fbx.GetGeometries ().FirstOrDefault ().g.GetAnimationLengthInFrames (spec.doAnimationPeriodically.animationId) * 2;
                // The timer is set negative by the hold time and the play time, so the next
                // trigger waits for playback plus pause. For example, pause 1200, 60 frames, 2
                // cycles and forward-and-reverse give -240, which is 1440 steps until the next
                // trigger.
                animationTimer = -spec.doAnimationPeriodically.holdLastFrame - frames * spec.doAnimationPeriodically.cycles * (spec.doAnimationPeriodically.forwardAndReverse ? 2 : 1);
            } catch (Exception) {
                // If the clip length cannot be read, the wait becomes twice pause.
                animationTimer = -spec.doAnimationPeriodically.pause;
            }
        }
    }

    float GetSandHeight () {
        return contained.GetHeightOfSand (new Vector3 (m, 0, n));
    }

    bool IsAllowedInNormalContainer () {
        // Only objects meant for neither land nor ice may go into ordinary containers.
        return !spec.appearOnLand && !spec.appearOnIce;
    }
    bool IsAllowedOnLand () {
        return spec.appearOnLand;
    }
    bool IsAllowedOnIce () {
        return spec.appearOnIce;
    }
    void RemovedFromGameWorld () {
        // Zeroing m and n makes the next ContainedGetStarting place the object again from scratch.
        m = 0;
        n = 0;
        y = 0;
        animationTimer = 0;
        feedingCounter = 0;
        feedingFrames = 0;
        startFeedRotation = default (Quaternion);
        endFeedRotation = default (Quaternion);

        if (spec.appearOnPerch && myPerchPoint != null) {
            o.hosting.hostObject.container.SetPerchPointUnoccupied (myPerchPoint);
            myPerchPoint = null;
        }
    }
}
