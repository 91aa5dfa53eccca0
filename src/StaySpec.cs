/*
 * Holds the placement and animation settings that StayData reads. Load turns off the perch and ice
 * placements when the matching extras are not installed. CreateData attaches a StayData to an
 * object only if the object has none yet.
 */
using UnityEngine;

public class StaySpec : AbstractObjectSpec {
    /// <summary>
    /// A height of 0 makes StayData place the object on the sand height. Any other value is an
    /// offset above the bottom of the bounds.
    /// </summary>
    public float height = 0;
    public bool centerOfTilesOnly = true;
    public bool appearOnLand = false;
    public bool appearOnPerch = false;
    public bool appearOnIce = false;
    /// <summary>
    /// The margin kept from each side of the bounds for random and clump placement.
    /// </summary>
    public float containerAnnulus = 0.4f;
    public DoAnimationPeriodically doAnimationPeriodically;
    public DoFeedAnimation doFeedAnimation;
    public Clump clump;
    /// <summary>
    /// Fractions of the bounds size on each axis. An all-zero value turns the fixed placement off.
    /// </summary>
    public SerializableVector3 fixedPositionInBounds;
    public float rotateConstantly = 0;
    /// <summary>
    /// Scales the free room inside the container into the wobble amplitude. 0 turns wobble off.
    /// </summary>
    public float addWaterWobble = 0;
    public int changeWaterPeriod = 0;

    public class DoAnimationPeriodically {
        public string animationId;
        public int pause = 20 * 60; // pause before beginning
        public int holdLastFrame = 0; // hold last frame of the animation for some number of frames
        public int cycles; // number of times to repeat. 
        public bool forwardAndReverse;
        public int blendPeriod = 30;
        public int period = 20 * 30; // time between animations
        public int outOfSyncFrames; // start this after a some delay.
    }

    public class DoFeedAnimation {
        public int pauseAtBeg;
        public int pauseOnCycle;
        public int cycles;
        public float rotateDuringFeed; // angle change per animation
    }

    public class Clump {
        public float distance;
        public bool copyAngle = false;
        public int angleVariance;
    }

    public override void Load (ObjectSpec spec) {
        if(!ModInfo.IsPerchDLCInstalled()) {
            appearOnPerch = false;
        }
        if(!ModInfo.IsAirConditioningInstalled()) {
            appearOnIce = false;
        }
    }

    public override void CreateData (ObjectData o) {
        if (o.contained.stay == null) {
            o.contained.stay = new StayData ();
        }
    }

}
