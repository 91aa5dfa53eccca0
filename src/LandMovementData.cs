/*
 * Drives a contained animal between water and land as a per-tick state machine. In water, a
 * countdown periodically sends it to a climb point and passes Events.StartClimb as the action to
 * do there, and that event is routed to StartFalling. On land, DoMovement steps DoLand through
 * falling, climbing, walking to a random basking spot and basking. From there the animal either
 * slides into nearby water or walks to a climb point, descends and floats out. Both exits end in
 * ReleaseToNonLandContainer, which re-enables normal movement. Different states reuse the
 * progress, counter, specialVector and climb-angle fields with different meanings and set them
 * when they begin.
 */
using System;
using UnityEngine;

public class LandMovementData : ObjectDataChild {
    private LandMovementSpec spec;
    private ContainedData contained;

    /// <summary>
    /// Tick countdown, decremented by game speed. In water it times the next climb attempt; while
    /// basking it times the rest.
    /// </summary>
    private int counter;
    private ClimbPoint nextClimbPoint;
    private bool onLand;
    /// <summary>
    /// Only read while onLand is true, because DoMovement calls DoLand only then.
    /// </summary>
    private State state;
    private float fallSpeed;
    /// <summary>
    /// Fraction from 0 to 1 whose meaning depends on the state. While basking it is the blend-in
    /// amount, and 100 marks that the plain static animation has already been set.
    /// </summary>
    private float progress;
    private Vector3 baskingSpot;
    private Quaternion startAngle;
    private Quaternion targetAngle;
    /// <summary>
    /// Pitch angles for climbing and descending. The slide states reuse startClimbAngle for the
    /// signed turn angle, whose sign picks the left or right turn animation, and targetClimbAngle
    /// as a 0 to 1 speed ramp.
    /// </summary>
    private float startClimbAngle;
    private float targetClimbAngle;
    /// <summary>
    /// When floating, this is the offset from the climb's water end to the nearest water bounds.
    /// When sliding, it is first the offset from the animal to the land edge, then the absolute
    /// point where the drop into water starts; specialVector2 is the landing point inside the water
    /// bounds.
    /// </summary>
    private Vector3 specialVector;
    private Vector3 specialVector2;
    /// <summary>
    /// Sentinel meaning no water bounds was found. Its large magnitude lets any real delta replace
    /// it in the nearest-bounds search.
    /// </summary>
    private static readonly Vector3 StartingValue = new Vector3(1000f, 1000f, 1000f);

    private enum State {
        Falling,
        Climbing,
        WalkingA,
        Basking,
        WalkingB,
        Descending,
        Floating,
        TurnToSlide,
        SlidingToWater,
        SlidingIntoWater
    }

    public override void RegisterCallbacks() {
        // A bounds number change reruns the same setup, so land or water mode follows the bounds
        // the animal is now in.
        o.RegisterDo(this, Events.PostAssignToGameScene2, PostAssignToGameScene2);
        o.RegisterDo(this, Events.BoundsNumberUpdated, PostAssignToGameScene2);
        o.RegisterDo(this, Events.DoMovement, DoMovement);
        o.RegisterDo<int>(this, Events.StartClimb, StartFalling);
        o.RegisterGet<bool>(this, Events.IsAllowedOnLand, IsAllowedOnLand);
        o.RegisterGet<bool>(this, Events.IsAllowedOnIce, IsAllowedOnIce);
        o.RegisterDo<bool>(this, Events.ManuallySetOnLand, ManuallySetOnLand);
        spec = o.GetSpec().contained.landMovement;
        contained = o.contained;
    }

    private Quaternion currentRotation => contained.rotation[0];
    private float animationTurnSpeed => 1f;

    private void PostAssignToGameScene2() {
        nextClimbPoint = null;
        // A land-only bounds skips the climb, and the animal is placed on the floor of its bounds
        // already basking. progress is set to 1 after StartBasking, which resets it to 0, so Bask
        // skips the blend-in and switches straight to the static animation.
        if (o.hosting.hostObject.container.IsLandOnlyByNumber(contained.myBoundsNumber)) {
            onLand = true;
            o.Do(Events.SetNormalMovementEnabled, false);
            StartBasking();
            progress = 1f;
            o.Do(Events.SetAnimation, AnimationData.Create("static.land"));
            SetOffset(contained.offset[0].SetY(contained.GetBounds().min.y));
        } else {
            onLand = false;
            // The first climb attempt gets a randomised delay; see GetClimbOutPeriod.
            counter = GetClimbOutPeriod();
            o.Do(Events.SetNormalMovementEnabled, true);
        }
    }

    private void DoMovement() {
        if (onLand) DoLand();
        else DoWater();
    }

    private void DoWater() {
        counter -= ModelThread.GetGameSpeed();
        if (counter <= 0) {
            // A climb point kept from an earlier attempt is retried first. Otherwise a random one
            // in the current bounds is chosen, and if none is found the animal waits another
            // period.
            if (nextClimbPoint != null) SwimToClimbPoint(nextClimbPoint);
            else if (o.hosting.hostObject != null) {
                var random = o.hosting.hostObject.container.GetRandomClimbPointInContainerNumber(contained.myBoundsNumber);
                if (random != null) SwimToClimbPoint(random);
            }
            // Later attempts wait the full climbOutAfter rather than a randomised share of it.
            counter = spec.climbOutAfter;
        }
    }

    private void SwimToClimbPoint(ClimbPoint climbPoint) {
        nextClimbPoint = climbPoint;
        // nextClimbPoint is stored before the move because StartFalling and every land state read
        // it.
        o.Do(Events.MoveAndDoAtLocation, climbPoint.GetAdjustedPosition(spec.ignoreXPercentOfClimb), Events.StartClimb);
    }

    private void DoLand() {
        // Each step method returns true when its phase is done, and the call after it sets up the
        // next state. After basking, a slide into water is tried first; the animal walks to a
        // climb point only if StartTurningToSlide finds no water. WalkingB walks to the climb's
        // land end, where Descending starts with progress 1.
        switch (state) {
            case State.Falling:
                if (Fall()) StartClimbing();
                break;
            case State.Climbing:
                if (Climb(false)) WalkToBaskingSpot();
                break;
            case State.WalkingA:
                if (Walk(baskingSpot)) StartBasking();
                break;
            case State.Basking:
                if (Bask() && !StartTurningToSlide()) WalkToDescendingSpot();
                break;
            case State.WalkingB:
                if (Walk(nextClimbPoint.GetAdjustedClimbFromPosition(spec.ignoreXPercentOfClimb) + nextClimbPoint.GetAdjustedClimb(spec.ignoreXPercentOfClimb))) StartDescending();
                break;
            case State.Descending:
                if (Climb(true)) StartFloating();
                break;
            case State.Floating:
                if (Float()) ReleaseToNonLandContainer();
                break;
            case State.TurnToSlide:
                if (DoTurnToSlide()) state = State.SlidingToWater;
                break;
            case State.SlidingToWater:
                if (DoSlideToWater()) StartSlideIntoWater();
                break;
            case State.SlidingIntoWater:
                if (DoSlideIntoWater()) ReleaseToNonLandContainer();
                break;
        }
    }

    /// <summary>
    /// The int argument is unused. The turn starts from the current rotation and ends facing along
    /// the climb vector.
    /// </summary>
    private void StartFalling(int i) { // Start climbing onto land.
        o.Do(Events.SetNormalMovementEnabled, false);
        onLand = true;
        state = State.Falling;
        fallSpeed = 0f;
        startAngle = currentRotation;
        targetAngle = Quaternion.LookRotation(nextClimbPoint.climb);
    }

    private void StartFloating() { // Start climbing into water.
        state = State.Floating;
        progress = 0f;
        startAngle = currentRotation;
        specialVector = GetSmallestDeltaToAdjustedBounds();
        if (specialVector == StartingValue) {
            Debug.LogWarning("Could not find a water container in this location. Climbing up.");
            StartClimbing();
            return;
        }
        if (Mathf.Abs(specialVector.x) > 0.05f || Mathf.Abs(specialVector.z) > 0.05f) targetAngle = Quaternion.LookRotation(specialVector.SetY(0f));
        else targetAngle = Quaternion.Euler(currentRotation.eulerAngles.SetX(0f));
    }

    /// <summary>
    /// Only bounds with a normal number count, and j follows allAdjustedBounds order so that it
    /// matches bounds numbers. Each bounds is shrunk about its centre to 70% width and depth and
    /// 50% height, so the target lies inside the water rather than on its edge. Returns
    /// StartingValue when no bounds qualifies, and a zero vector when the water end is already
    /// inside one.
    /// </summary>
    private Vector3 GetSmallestDeltaToAdjustedBounds() {
        var topOfClimb = nextClimbPoint.GetAdjustedClimbFromPosition(spec.ignoreXPercentOfClimb);
        var smallestDelta = StartingValue;
        var j = 0;
        foreach (var bound in contained.advancedSpotMovement.allAdjustedBounds) {
            if (o.hosting.hostObject.container.IsNormalByNumber(j)) {
                var newBound = bound;
                newBound.size = new Vector3(0.7f * bound.size.x, 0.5f * bound.size.y, 0.7f * bound.size.z);
                var delta = newBound.ClosestPoint(topOfClimb);
                delta -= topOfClimb;
                if (delta.sqrMagnitude < smallestDelta.sqrMagnitude) smallestDelta = delta;
            }
            j++;
        }
        return smallestDelta;
    }

    private bool Fall() {
        var targetHeight = nextClimbPoint.GetAdjustedClimbFromPosition(spec.ignoreXPercentOfClimb).y;
        // When the animal already sits exactly at the target height there is nothing to drop.
        // fallSpeed then serves as a 0 to 1 timer growing 0.033 per tick, which takes about 31
        // ticks at speed 1 to finish the turn and the animation blend.
        if (contained.offset[0].y == targetHeight) {
            fallSpeed += ModelThread.GetGameSpeed() * 0.033f;
            UpdateTurn(fallSpeed);
            o.Do(Events.SetAnimation, AnimationData.Create("move").ManualBlend("move.land", fallSpeed, 1f));
            return fallSpeed >= 1f;
        } else {
            // Accelerates by fallAcceleration, and t is the share of the height covered. For
            // example, starting at 2 with a target of 0, a height of 1 gives t = (1-2)/(0-2) =
            // 0.5.
            var startOffset = nextClimbPoint.GetAdjustedPosition(spec.ignoreXPercentOfClimb).y;
            fallSpeed += Parameters.values.fallAcceleration * ModelThread.GetGameSpeed();
            AddOffset(new Vector3(0f, fallSpeed * ModelThread.GetGameSpeed(), 0f));
            var t = (contained.offset[0].y - startOffset) / (targetHeight - startOffset);
            UpdateTurn(t);
            o.Do(Events.SetAnimation, AnimationData.Create("move").ManualBlend("move.land", t, 1f));
            return o.contained.offset[0].y <= targetHeight;
        }
    }

    private void UpdateTurn(float t) { contained.SetAndUpdateRotation(0, Quaternion.Lerp(startAngle, targetAngle, t)); }

    /// <summary>
    /// Climbing runs progress from 0 to 1, from the water end to the land end, with pitch easing
    /// from the climb slope to level.
    /// </summary>
    private void StartClimbing() {
        o.Do(Events.SetAnimation, AnimationData.Create("move.land"));
        state = State.Climbing;
        progress = 0f;
        startClimbAngle = Quaternion.LookRotation(nextClimbPoint.climb).eulerAngles.x;
        targetClimbAngle = 0f;
    }

    /// <summary>
    /// Descending runs the same path backward, progress from 1 to 0, with pitch easing from level
    /// to the reversed slope.
    /// </summary>
    private void StartDescending() {
        state = State.Descending;
        progress = 1f;
        targetClimbAngle = Quaternion.LookRotation((Vector3)nextClimbPoint.climb * -1).eulerAngles.x;
        startClimbAngle = 0f;
    }

    /// <summary>
    /// Turns toward the land end going up, or the water end going down, and only advances once the
    /// yaw gap is within moveSpecStartWalkAngle. The step is walk speed divided by climb length, so
    /// ground speed matches walking. For example, speed 0.1 on a 2-unit climb gives 0.05 per tick,
    /// or 20 ticks.
    /// </summary>
    private bool Climb(bool reverse) { // true if done climbing.
        float angleDif;
        float angleDifAbs;
        TurnToLookAt(reverse?nextClimbPoint.GetAdjustedClimbFromPosition(spec.ignoreXPercentOfClimb):nextClimbPoint.topOfClimb, out angleDif, out angleDifAbs, GetClimbRotation(reverse));
        if (angleDifAbs <= SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle) {
            progress = Mathf.Clamp01(progress + (GetWalkSpeed() / nextClimbPoint.GetAdjustedClimb(spec.ignoreXPercentOfClimb).magnitude * (reverse?-1:1)));
            SetOffset(GetClimbPosition());
        }
        return reverse ? progress <= 0f : progress >= 1f;
    }

    private Vector3 GetClimbPosition() { return nextClimbPoint.GetAdjustedClimbFromPosition(spec.ignoreXPercentOfClimb) + Vector3.Lerp(Vector3.zero, nextClimbPoint.GetAdjustedClimb(spec.ignoreXPercentOfClimb), progress); }

    /// <summary>
    /// Raising progress to the power 2.5 keeps pitch near its start for most of the path; at
    /// progress 0.5 only about 18% of the change has happened. In reverse the arguments swap, so
    /// progress 1 is level and progress 0 is the full downward slope.
    /// </summary>
    private float GetClimbRotation(bool reverse) { return reverse ? Mathf.LerpAngle(targetClimbAngle, startClimbAngle, Mathf.Pow(progress, 2.5f)) : Mathf.LerpAngle(startClimbAngle, targetClimbAngle, Mathf.Pow(progress, 2.5f)); }

    /// <summary>
    /// Finds the container holding the animal at the land end. If there is one, the animal adopts
    /// that bounds number, picks a basking spot, levels its pitch and snaps onto the floor. If
    /// there is none, it descends the same climb back into the water.
    /// </summary>
    private void WalkToBaskingSpot() {
        var nextNumber = o.hosting.hostObject.container.GetContainerContainingPosition(contained.offset[0], true);
        if (nextNumber >= 0) {
            Bounds bounds;
            if (o.contained.advancedSpotMovement != null) bounds = contained.advancedSpotMovement.allAdjustedBounds[nextNumber];
            else bounds = o.hosting.hostObject.container.GetBoundsByNumber(nextNumber);
            // x and z are random within the bounds, and y comes from bounds.min, so the spot lies
            // on the floor.
            baskingSpot = new Vector3(o.model.RandomRange(0, 1f) * bounds.size.x, 0f, o.model.RandomRange(0, 1f) * bounds.size.z) + bounds.min;
            state = State.WalkingA;
            contained.myBoundsNumber = nextNumber;
            contained.SetAndUpdateRotation(0, Quaternion.Euler(currentRotation.eulerAngles.SetX(0f)));
            SetOffset(contained.offset[0].SetY(contained.GetBounds().min.y));
        } else {
            StartDescending();
            o.Do(Events.SetAnimation, AnimationData.Create("move.land"));
        }
    }

    private void WalkToDescendingSpot() { // Potentially changes container spots.
        if (o.hosting.hostObject != null) {
            // With no climb point in the current bounds, basking restarts with a new period
            // instead.
            var climbPoint = o.hosting.hostObject.container.GetRandomClimbPointInContainerNumber(contained.myBoundsNumber);
            if (climbPoint == null) {
                StartBasking();
                return;
            }
            nextClimbPoint = climbPoint;
            state = State.WalkingB;
            o.Do(Events.SetAnimation, AnimationData.Create("move.land").UseBlendedTime());
        }
    }

    /// <summary>
    /// Turns in place until the yaw gap is within moveSpecStartWalkAngle, then walks with speed
    /// scaled down by the remaining gap. For example, a 60 degree limit and a 15 degree gap give
    /// 75% of walk speed. A zero limit skips the scaling to avoid dividing by zero. When less than
    /// one step remains, the animal snaps onto the target and reports done.
    /// </summary>
    private bool Walk(Vector3 target) { // true if done walking.
        float byThisMuch;
        float turnAngle;
        TurnToLookAt(target, out turnAngle, out byThisMuch, 0f);
        if (byThisMuch <= SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle) {
            // Gaps over 5 degrees blend in the turn animation in proportion to the gap; a positive
            // angle selects the right turn.
            if (byThisMuch > 5f) o.Do(Events.SetAnimation, AnimationData.Create("move.land").ManualBlend(Mathf.Sign(turnAngle) > 0f ? "turnRight.land" : "turnLeft.land", Mathf.Clamp01(byThisMuch / SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle), animationTurnSpeed));
            else o.Do(Events.SetAnimation, AnimationData.Create("move.land"));
            var vector = target - contained.offset[0];
            var smallTarget = vector.normalized * GetWalkSpeed() * (SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle == 0f?1f:(1f - (byThisMuch / SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle)));
            if (vector.sqrMagnitude < smallTarget.sqrMagnitude) {
                SetOffset(target);
                return true;
            }
            else AddOffset(smallTarget);
        } else { o.Do(Events.SetAnimation, AnimationData.Create("move.land").ManualBlend(Mathf.Sign(turnAngle) > 0f ? "turnRight.land" : "turnLeft.land", 1f, animationTurnSpeed)); }
        return false;
    }

    /// <summary>
    /// Turns by yaw only, with pitch forced to setXTo and roll to 0. angleDif is the signed
    /// shortest yaw gap, from -180 to 180 degrees. Gaps above minimumAngleForTurnAnimation turn at
    /// most GetTurnSpeed degrees per tick, snapping when closer; smaller gaps snap straight to the
    /// target. A target equal to the current position has no direction, so zero gaps are returned
    /// without turning.
    /// </summary>
    private void TurnToLookAt(Vector3 target, out float angleDif, out float angleDifAbs, float setXTo) {
        if (target == contained.offset[0]) {
            angleDif = 0f;
            angleDifAbs = 0f;
            return;
        }
        Quaternion angleToPlayerHand = Quaternion.LookRotation(target - contained.offset[0]);
        angleDif = Mathf.DeltaAngle(currentRotation.eulerAngles.y, angleToPlayerHand.eulerAngles.y);
        angleDifAbs = Mathf.Abs(angleDif);
        if (angleDifAbs > Parameters.values.minimumAngleForTurnAnimation) {
            float turnSpeed = GetTurnSpeed();
            if (angleDifAbs < turnSpeed) contained.SetAndUpdateRotation(0, Quaternion.Euler(setXTo, angleToPlayerHand.eulerAngles.y, 0f));
            else contained.SetAndUpdateRotation(0, Quaternion.Euler(setXTo, currentRotation.eulerAngles.y + turnSpeed * Mathf.Sign(angleDif), 0f));
        } else contained.SetAndUpdateRotation(0, Quaternion.Euler(angleToPlayerHand.eulerAngles.SetX(setXTo)));
    }

    /// <summary>
    /// Returns degrees per tick, scaled by spec, body size and game speed.
    /// </summary>
    private float GetTurnSpeed() { return 39f * spec.turnSpeed * o.animal.GetVolumeSizeFactor() * ModelThread.GetGameSpeed(); }

    private void StartBasking() {
        state = State.Basking;
        counter = GetBaskingPeriod();
        progress = 0f;
    }

    /// <summary>
    /// progress rises by about 1/45 per tick, blending from walking into static over about 45
    /// ticks. The static animation is then set once and progress is marked 100 so it is not set
    /// again. In the last 45 ticks of counter the blend goes back toward walking; at counter 30 the
    /// walk weight is 1 - 30/45, about 0.33.
    /// </summary>
    private bool Bask() {
        if (counter < 45) o.Do(Events.SetAnimation, AnimationData.Create("static.land").ManualBlend("move.land", 1f - (counter / 45f), 1f));
        else if (progress < 1f) {
            progress += 0.022222223f * ModelThread.GetGameSpeed();
            o.Do(Events.SetAnimation, AnimationData.Create("move.land").ManualBlend("static.land", progress, 1f));
        } else if (progress != 100f) {
            o.Do(Events.SetAnimation, AnimationData.Create("static.land"));
            progress = 100f;
        }
        counter -= ModelThread.GetGameSpeed();
        return counter <= 0;
    }

    /// <summary>
    /// The step is the float-away speed divided by the distance, capped at 0.083 per tick. t runs
    /// at twice the pace of progress, or four times when steps are tiny, so the turn, blend and
    /// vertical drop finish before the horizontal move. For example, with steps of 0.01, progress
    /// 0.3 gives t 0.6.
    /// </summary>
    private bool Float() {
        var floatSpeed = Mathf.Min(0.083f, GetFloatAwaySpeed(progress)/specialVector.magnitude);
        progress = Mathf.Clamp01(progress + floatSpeed);
        var t = Mathf.Clamp01(progress*(floatSpeed <= 0.00416f ?4:2));
        UpdateTurn(t);
        o.Do(Events.SetAnimation, AnimationData.Create("move.land").ManualBlend("move", t, 1f));
        SetOffset(GetFloatPosition(t));
        return progress >= 1f;
    }

    /// <summary>
    /// Horizontal position follows progress, while height follows the faster t.
    /// </summary>
    private Vector3 GetFloatPosition(float turnAnimationDepthProgress) => nextClimbPoint.GetAdjustedClimbFromPosition(spec.ignoreXPercentOfClimb) + new Vector3(Mathf.Lerp(0f, specialVector.x, progress), Mathf.Lerp(0f, specialVector.y, turnAnimationDepthProgress), Mathf.Lerp(0f, specialVector.z, progress));

    /// <summary>
    /// Tries water bounds in shuffled order, so the choice among them is random. The water bounds
    /// is shrunk to 95% about its centre. specialVector becomes the current land bounds' point
    /// nearest that water, and specialVector2 the water point nearest that edge. The first gap
    /// within maxDistanceToWater is taken. A gap under minDistanceToWater pushes the landing point
    /// further along the same direction, clamped back into the water. Returns false without a slide
    /// spec or with no gap in range.
    /// </summary>
    private bool StartTurningToSlide() {
        if (spec.slideIntoWater == null) return false;
        var bounds = contained.advancedSpotMovement.allAdjustedBounds[contained.myBoundsNumber];
        var numbersArray = new int[o.hosting.hostObject.container.GetNumberOfBounds()];
        for (int i = 0; i < numbersArray.Length; i++) numbersArray[i] = i;
        Utility.KnuthShuffle(numbersArray, o.model.RandomRange);
        for (int i = 0; i < numbersArray.Length; i++) {
            if (o.hosting.hostObject.container.IsNormalByNumber(numbersArray[i])) {
                var otherBounds = contained.advancedSpotMovement.allAdjustedBounds[numbersArray[i]];
                otherBounds.size = 0.95f*otherBounds.size;
                specialVector = bounds.ClosestPoint(otherBounds.ClosestPoint(contained.offset[0]));
                specialVector2 = otherBounds.ClosestPoint(specialVector);
                var distanceToWater = (specialVector2 - specialVector).magnitude;
                if (distanceToWater <= spec.slideIntoWater.maxDistanceToWater) {
                    if (distanceToWater < spec.slideIntoWater.minDistanceToWater) specialVector2 = otherBounds.ClosestPoint(specialVector + spec.slideIntoWater.minDistanceToWater * (specialVector2 - specialVector).normalized);
                    specialVector -= contained.offset[0];
                    progress = 0f;
                    state = State.TurnToSlide;
                    return true;
                }
            }
        }
        return false; // Couldn't find a water container to slide into.
    }

    /// <summary>
    /// Faces the land edge and is done once the remaining yaw gap fits within one tick's turn.
    /// Resetting targetClimbAngle to 0 starts the slide's speed ramp.
    /// </summary>
    private bool DoTurnToSlide() {
        TurnToLookAt(contained.offset[0] + specialVector, out var turnAngle, out var byThisMuch, 0f);
        o.Do(Events.SetAnimation, AnimationData.Create(Mathf.Sign(turnAngle) > 0f ? "turnRight.land" : "turnLeft.land"));
        startClimbAngle = turnAngle;
        targetClimbAngle = 0f;
        return byThisMuch <= GetTurnSpeed();
    }

    /// <summary>
    /// targetClimbAngle ramps from 0 to 1 over 180 ticks at speed 1 as an acceleration factor. The
    /// step is slide speed over distance, capped at 1/30 per tick and scaled by game speed.
    /// Position moves by the same share of specialVector, so reaching progress 1 covers the whole
    /// offset to the edge.
    /// </summary>
    private bool DoSlideToWater() {
        targetClimbAngle = Mathf.Clamp01(targetClimbAngle + (ModelThread.GetGameSpeed()/180f));
        var progressRate = Mathf.Min(0.033333335f, GetSlideSpeed()*targetClimbAngle/specialVector.magnitude)*ModelThread.GetGameSpeed();
        progress += progressRate;
        var t = Mathf.Clamp01(progress/progressRate*ModelThread.GetGameSpeed()/30f);
        o.Do(Events.SetAnimation, AnimationData.Create(Mathf.Sign(startClimbAngle) > 0f ? "turnRight.land" : "turnLeft.land").ManualBlend("slide", t, 1f));
        SetOffset(contained.offset[0] + specialVector * progressRate);
        return progress >= 1f;
    }

    private void StartSlideIntoWater() {
        state = State.SlidingIntoWater;
        progress = 0f;
        // From here specialVector holds the absolute start point of the drop into water.
        specialVector = contained.offset[0];
    }

    private bool DoSlideIntoWater() {
        // Ramps over 90 ticks at speed 1. The path to specialVector2 is linear horizontally but
        // eased-in vertically, so the drop starts shallow and steepens. The animal faces this
        // tick's movement, from the previous point to the new one.
        targetClimbAngle = Mathf.Clamp01(targetClimbAngle + ModelThread.GetGameSpeed()/90f);
        var difVector = specialVector2 - specialVector;
        var before = new Vector3(difVector.x*progress, difVector.y*GoEaseQuadratic.EaseIn(progress), difVector.z*progress);
        var progressRate = Mathf.Min(0.033333335f, GetSlideSpeed()*targetClimbAngle/difVector.magnitude);
        progress += progressRate;
        var after = new Vector3(difVector.x*progress, difVector.y*GoEaseQuadratic.EaseIn(progress), difVector.z*progress);
        SetOffset(specialVector + after);
        var rotation = Quaternion.LookRotation(after - before);
        contained.SetAndUpdateRotation(0, rotation);
        o.Do(Events.SetAnimation, AnimationData.Create("slide").ManualBlend("move", progress, 1f));
        return progress >= 1f;
    }

    private float GetSlideSpeed() { return spec.slideIntoWater.slideSpeed * o.animal.GetVolumeSizeFactor(); }

    /// <summary>
    /// Moves the animal to the first normal bounds containing it, or to a random container if none
    /// does, and hands control back to normal movement. Clearing nextClimbPoint makes the next
    /// water phase pick a random climb point, and the swim begins already at swim speed.
    /// </summary>
    private void ReleaseToNonLandContainer() { // Potentially changes container spots.
        if (o.hosting.hostObject != null) {
            var boundsNumber = GetAdjustedBoundNumberForCurrentPosition();
            if (boundsNumber == -1) { // Just here to make sure it doesn't get stuck.
                Debug.LogWarning("Could not find a water container in this location. Jump to random.");
                boundsNumber = o.hosting.hostObject.container.GetRandomContainer(false, false, true);
            }
            o.contained.MoveToBounds(boundsNumber);
            o.Do(Events.SetNormalMovementEnabled, true);
            nextClimbPoint = null;
            onLand = false;
            counter = GetClimbOutPeriod();
            contained.advancedSpotMovement.SetAlreadyMovingAtSpeed(GetSwimSpeed());
        }
    }

    /// <summary>
    /// The index follows allAdjustedBounds order; returns the first match, or -1 if there is none.
    /// </summary>
    private int GetAdjustedBoundNumberForCurrentPosition() {
        var i = 0;
        foreach (var bound in contained.advancedSpotMovement.allAdjustedBounds) {
            if (o.hosting.hostObject.container.IsNormalByNumber(i) && bound.Contains(contained.offset[0])) return i;
            i++;
        }
        return -1;
    }

    private void AddOffset(Vector3 toAdd) { SetOffset(o.contained.offset[0] + toAdd); }

    private void SetOffset(Vector3 v) { contained.SetAndUpdateOffset(0, v); }

    private float GetWalkSpeed() { return spec.walkSpeed * o.animal.GetVolumeSizeFactor() * ModelThread.GetGameSpeed(); }

    /// <summary>
    /// Lerps from walk speed at progress 0 to swim speed at progress 1.
    /// </summary>
    private float GetFloatAwaySpeed(float progress) => Mathf.Lerp(GetWalkSpeed(), contained.advancedSpotMovement.GetSpeed(null, true), progress);

    private float GetSwimSpeed() { return contained.advancedSpotMovement.GetSpeed(null, false); }

    /// <summary>
    /// Gives a random 50% to 100% of the spec period; for example, climbOutAfter 600 gives 300 to
    /// 600 ticks.
    /// </summary>
    private int GetClimbOutPeriod() => Mathf.RoundToInt(spec.climbOutAfter*o.model.RandomRange(0.5f, 1));

    private int GetBaskingPeriod() => Mathf.RoundToInt(spec.baskingPeriod*o.model.RandomRange(0.5f, 1));

    private bool IsAllowedOnLand() => true;

    private bool IsAllowedOnIce() => !spec.notAllowedOnIce;

    /// <summary>
    /// Setting true puts the animal straight into basking with the static animation. Setting false
    /// only re-enables normal movement and leaves the water countdown as it was.
    /// </summary>
    private void ManuallySetOnLand(bool value) {
        onLand = value;
        o.Do(Events.SetNormalMovementEnabled, !value);
        if (value) {
            StartBasking();
            o.Do(Events.SetAnimation, AnimationData.Create("static.land"));
        }
    }
}
