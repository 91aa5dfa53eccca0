/*
 * Holds an animal's movement settings, filled from serialized data (except fbxTurnAnimFrames,
 * which is JsonIgnore), plus small nested settings classes. Load registers the UI animation-speed
 * getter, turns behaviour weights into cumulative thresholds, reads the turnLeft animation length
 * from the loaded FBX model and fills zero-valued settings with derived defaults. GetBehaviour
 * depends on those thresholds, so Load must run first. The other helpers scale swim checks,
 * slowdowns and grouping distances by the animal's volume size factor, and BottomDwellerSpec mixes
 * a tank-relative and an absolute preferred height.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaRix.Fbx;
using UnityEngine;

public class AdvancedSpotMovementSpec : AbstractObjectSpec
{

    /// <summary>
    /// Running sum of all behaviour weights, built in Load; it is the upper bound of the random
    /// pick in GetBehaviour.
    /// </summary>
    private int behaviourTotal = 0;

    public int iterations = 1;
    public int loopTurningAnimation = 1;
    public float speed = 0;

    //valid keys:
    //swim - go round and round the boundaries sqrt(width^2 + height^2)
    //floatOnWater - goes up and down a fixed distance only, prefers to be at the surface, rotates on z as well
    //turn - turns on the spot between turnDegrees and turnUpToDegrees
    //chill - lays back and takes in the world.
    public Dictionary<string, int> behaviours;

    //Converted Y Distance
    public float flickMoveTurnMagnitude = 0;

    //Converted X Rotation
    public float flickRX = 0;

    //Converted Swim Length
    public int swimLength = 0;

    //Converted Ease Slow Down
    public float slowDownPeriod = 0;

    //Converted Ease Speeding Up Period
    public float speedingUpPeriod = 0;

    //Converted Waiting Length
    public int pauseLength = 0;

    //Converted Flick Distance
    public float flickMoveDistance = 0;

    //Converted Turn Frames
    public int turnFrames = 0;

    //Converted Bottom Dweller
    public bool groundDwelling = false;

    public BottomDwellerSpec bottomDweller;

    public float minDimensionToSwim = 0;
    public float prefDimensionToSwim = 0;

    public float swimFasterThanWalk = 1;

    [JsonIgnore]
    public int fbxTurnAnimFrames = 0;

    public float animationSpeedMultiplier = 0;

    public float adjustBoundsMaxHeight = 0;

    public float setBoundsDepth = 0;

    public float adjustBoundsYPosition = 0;

    public float adjustBoundsYSizeAdd = 0;

    public float adjustBoundsXZSizeAdd = 0;

    public bool dontSubtractAnimalHeightFromBoundsHeight = false;

    public int feedingAnimationCustomLength = 0;

    public float pulseSpeedMagnitude = 0;
    public float pulseSpeedPeriod = 0;
    public float pulseSpeedOffset = 0;

    public float turnAnimationAtTurnSpeed = 0;

    public float varySwimSpeedMagnitude = 0;
    public float varySwimSpeedCenter = 0;
    public float varySwimAnimationMagnitude = 0;
    public float varySwimAnimationCenter = 0;
    public float varySwimAnimationOffset = 0;
    public int varySwimSpeedPeriod = 0;
    public TurnUpDown turnUpDown;
    public FloatOnWater floatOnWater;
    public int leftRight = 0;
    public Grouping grouping;

    public float scaleUpMovementWithYouth = 0;
    public float transitionFromWalkToSwimHeight = 0;

    public override void Load(ObjectSpec spec)
    {

        spec.RegisterGet<float>(this, EventsSpec.GetUIAnimationSpeed, GetUIAnimationSpeed);

        if (behaviours != null)
        {
            // The keys are copied first because the loop writes into the dictionary, which would
            // break enumeration over Keys directly. For example, weights {swim:3, turn:1, chill:2}
            // become thresholds {swim:3, turn:4, chill:6} with a total of 6.
            List<string> keys = new List<string>(behaviours.Keys);

            foreach (string key in keys)
            {
                behaviourTotal += behaviours[key];
                behaviours[key] = behaviourTotal;
            }
        }

        try
        {

            FBXModel fbxModel;

            // Only the first geometry's turnLeft animation is measured. If the model is missing,
            // only a warning is logged and fbxTurnAnimFrames stays 0, so turnFrames below also
            // becomes 0. Any exception in this block sets it to 60 instead.
            if (Backbone.instance.meshStore.fbxModelById.TryGetValue(spec.fbx.name, out fbxModel))
            {
                Geometry geometry = fbxModel.geometries[0];
                string turnLeftAnimName = spec.fbx.GetAnimation("turnLeft");
                fbxTurnAnimFrames = geometry.GetAnimationLengthInFrames(turnLeftAnimName);
            }
            else
            {
                Debug.LogWarning("Could not find fbx model called " + spec.fbx.name + " for spec " + spec.id);
            }
        }
        catch (Exception e)
        {
            if (spec.fbx != null)
            {
                Debug.LogException(new Exception("Could not find a turnLeft animation for " + spec.fbx.name + " defaulting to 60 frames.", e));
            }

            fbxTurnAnimFrames = 60;
        }

        if (turnFrames == 0)
        {
            // Zero means unset, so the default is twice the animation length; for example, 30
            // frames gives 60.
            turnFrames = fbxTurnAnimFrames * 2;
        }

        if (flickRX == 0)
        {
            // The default is half of flickMoveTurnMagnitude rounded to an integer and capped at
            // 20; for example, 30 gives 15 and 60 gives 20.
            flickRX = Mathf.Min(Mathf.RoundToInt(flickMoveTurnMagnitude / 2), 20);
        }

        if (animationSpeedMultiplier == 0)
        {
            animationSpeedMultiplier = 1;
        }
    }

    public override void CreateData(ObjectData o)
    {
        // Existing data is left untouched; a new instance is created only when none is present.
        if (o.contained.advancedSpotMovement == null)
        {
            o.contained.advancedSpotMovement = new AdvancedSpotMovementData();
        }
    }

    public string GetBehaviour(Model m)
    {
        // The first key whose cumulative threshold is above r wins. With thresholds {swim:3,
        // turn:4, chill:6}, r=3 picks turn and r=5 picks chill. An empty dictionary leaves nothing
        // to match, so the method reaches the warning and returns null.
        int r = m.RandomRange(0, behaviourTotal);

        foreach (string key in behaviours.Keys)
        {
            if (r < behaviours[key])
            {
                return key;
            }
        }

        Debug.LogWarning(string.Format("Warning: No behaviour selected. This shouldn't happen. r={0}, behaviourTotal={1}", r, behaviourTotal));
        return null;
    }

    internal bool AreBoundsBigEnoughToSwim(Bounds b, ObjectData o)
    {
        // A zero minimum disables the check.
        if (minDimensionToSwim == 0) return true;

        return Mathf.Min(b.size.x, b.size.z) >= minDimensionToSwim * o.animal.GetVolumeSizeFactor();
    }

    internal float GetSmallSpaceSlowdown(Bounds b, ObjectData o)
    {
        if (prefDimensionToSwim == 0) return 1;

        // Blends 75% of the shorter horizontal side with 25% of the longer one. For bounds of 4 by
        // 8 this gives 5; with prefDimensionToSwim 10 and a size factor of 1, the result is 0.5.
        float sizeRatio = Mathf.Min(b.size.x, b.size.z) * 0.75f + Mathf.Max(b.size.x, b.size.z) * 0.25f;

        float animalSize = prefDimensionToSwim * GetVolumeSizeFactorAdjusted(o);

        return Mathf.Clamp(sizeRatio / animalSize, 0.1f, 1);
    }

    public float GetVolumeSizeFactorAdjusted(ObjectData o)
    {
        float sizeFactor = o.animal.GetVolumeSizeFactor();

        if (scaleUpMovementWithYouth != 0)
        {
            // Pulls the size factor toward 1 by scaleUpMovementWithYouth. For example, a factor of
            // 0.4 with a setting of 0.5 gives 0.7.
            return Mathf.Lerp(sizeFactor, 1, scaleUpMovementWithYouth);
        }

        return sizeFactor;
    }

    public float GetUIAnimationSpeed()
    {
        return animationSpeedMultiplier;
    }
}

public class BottomDwellerSpec
{
    public float distanceFromFloor = 0;
    public float turnUpAngle = 0;

    internal float GetTurnUpAngle()
    {
        // Returns the angle measured the other way round; for example, 30 becomes 330.
        return 360 - turnUpAngle;
    }

    /// <summary>
    /// This represents the proportion of a random seed that will be used to determine how tall this creature prefers to be
    /// </summary>
    public float heightVariance = 0.75f;

    /// <summary>
    /// The preferred floating height of this creature (Y) -1 is the tank floor, +1 is the tank ceiling.
    /// </summary>
    public float preferredHeight = 0;

    /// <summary>
    /// Should the creature not swim off of the floor.
    /// </summary>
    public bool feedOnlyOnFloor = false;
    public float scaleWithTank = 1;

    internal float GetPreferredHeight(Bounds adjustedBounds, float y, int randomComponent)
    {
        // The ^ operator is XOR, not a power. For example, randomComponent 2 gives 7, which shifts
        // y by 315 degrees.
        y += ((randomComponent ^ 5) * 45);

        // With t = (y mod 360)/360 in [0,1), factor = 0.5 - heightVariance*(1 - t). With the
        // default 0.75, it runs from -0.25 up to just under 0.5.
        float factor = 1 - (heightVariance * (1 - (Utility.Mod(y, 360) / 360))) - 0.5f;
        float preferredHeightScaleWithTank = adjustedBounds.center.y + factor * preferredHeight * adjustedBounds.size.y;

        float preferredHeightAbsolute = factor * preferredHeight;

        // scaleWithTank 1 uses only the height relative to the bounds' centre and height, while 0
        // uses only the absolute factor*preferredHeight; values in between mix the two linearly.
        return (preferredHeightScaleWithTank * scaleWithTank) + ((1 - scaleWithTank) * preferredHeightAbsolute);
    }
}

public class TurnUpDown
{
    public float maxBankDegrees = 0;
    public float maxBankSpeed = 0;
    public float fullAnimationAtTurnSpeed = 0;
    public float fullBankAtTurnSpeed = 0;
}

public class FloatOnWater
{
    public int floatPeriod = 0;
    public float howCloseToSurface = 0;
    public float zRotation = 0;
    public float floatTransitionPeriod = 0;
}

public class Grouping
{
    public float minDistance = 0;
    public float turnSpeed = 0;
    public float ySpeed = 0;
    public float catchUpSpeed = 0;

    internal float GetMinDistance(float volumeSizeRatio)
    {
        // Scales the configured minimum linearly; for example, 2 with a ratio of 0.5 gives 1.
        return minDistance * volumeSizeRatio;
    }
}
