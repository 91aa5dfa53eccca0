/*
 * Holds the loaded description of a container: a main box, optional extra boxes, and climb and
 * perch points. Load builds unrotated Bounds from the min and max values of the main box and of
 * each extra. SetMax resizes the main box, the extras and every point for a larger object size.
 * CreateData attaches a ContainerData, which later rotates these values for each placed object.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class ContainerSpec : AbstractObjectSpec
{
    public bool useContainersForColliders;
    public SerializableVector3 min;
    public SerializableVector3 max;
    /// <summary>
    /// SetMax adds the x of the first changeX entries and the z of the first changeZ entries, so
    /// each array needs at least as many entries as the larger change.
    /// </summary>
    public SerializableVector3[] minMultisize;
    public SerializableVector3[] maxMultisize;
    public ClimbPoint[] climbPoints;
    public PerchPoint[] perchPoints;
    /// <summary>
    /// The dontScale and moveOrigin flags are read only when the matching multisize array is null.
    /// </summary>
    public bool dontScaleZ;
    public bool dontScaleX;
    public bool moveOriginZ;
    public bool moveOriginX;
    public bool addBobToHeld;

    public class ExtraContainer
    {
        public SerializableVector3 min;
        public SerializableVector3 max;
        public bool dontScaleZ;
        public bool dontScaleX;
        public bool moveOriginZ;
        public bool moveOriginX;

        public SerializableVector3[] minMultisize;
        public SerializableVector3[] maxMultisize;
        public bool landOnly;
        public bool flyOnly;
        public bool isIce;
        public SystemListenerSwitch enabledWithSystemListenerParameter;

        /// <summary>
        /// Built from min and max by the spec-level ProcessSpec, or by this class's own
        /// ProcessSpec.
        /// </summary>
        [JsonIgnore]
        public Bounds unrotatedBounds;

        /// <summary>
        /// Uses the same rules as ContainerSpec.SetMax. Example with multisize: maxMultisize
        /// [(1,0,0.5),(2,0,1)] with changeX 2 and changeZ 1 adds (3,0,0.5) to max. Without it and
        /// with no flags, max (3,1,2) with changeX 1 becomes (2,1,2).
        /// </summary>
        internal void SetMax(int changeX, int changeZ)
        {
            if (maxMultisize != null)
            {
                for (int i = 0; i < changeX; i++)
                {
                    max += new Vector3(maxMultisize[i].x, 0, 0);
                }
                for (int i = 0; i < changeZ; i++)
                {
                    max += new Vector3(0, 0, maxMultisize[i].z);
                }
            }
            else {
                max = new Vector3(dontScaleX ? max.x : max.x - changeX, max.y, dontScaleZ ? max.z : max.z - changeZ);
            }

            if (minMultisize != null)
            {
                for (int i = 0; i < changeX; i++)
                {
                    min += new Vector3(minMultisize[i].x, 0, 0);
                }
                for (int i = 0; i < changeZ; i++)
                {
                    min += new Vector3(0, 0, minMultisize[i].z);
                }
            }
            else {
                // Without multisize, min moves only on the axes whose moveOrigin flag is set.
                min = new Vector3(moveOriginX ? min.x - changeX : min.x, min.y, moveOriginZ ? min.z - changeZ : min.z);
            }
        }

        public void ProcessSpec()
        {
            unrotatedBounds = new Bounds();
            unrotatedBounds.min = min;
            unrotatedBounds.max = max;
        }

        /// <summary>
        /// Takes the per-axis min and max of the two turned corners, the same way ContainerData
        /// builds the main box.
        /// </summary>
        internal Bounds GetRotatedBounds(Quaternion q)
        {
            Bounds thisBounds = new Bounds();
            Vector3 thisStartMin = q * min;
            Vector3 thisStartMax = q * max;

            thisBounds.min = Utility.MinVector3(thisStartMin, thisStartMax);
            thisBounds.max = Utility.MaxVector3(thisStartMin, thisStartMax);
            return thisBounds;
        }

        public bool IsEnabled(ObjectData o)
        {
            if(enabledWithSystemListenerParameter == null)
            {
                return true;
            }
            return enabledWithSystemListenerParameter.Is(o);
        }
    }

    /// <summary>
    /// Order matters: extra[i] becomes bounds number i+1 in ContainerData.
    /// </summary>
    public ExtraContainer[] extra;

    /// <summary>
    /// The main box, unrotated, as built from min and max by ProcessSpec.
    /// </summary>
    [JsonIgnore]
    public Bounds bounds;

    public override void Load(ObjectSpec spec)
    {
        ProcessSpec();
    }

    /// <summary>
    /// Adds data only if none exists, so a second call keeps the existing ContainerData.
    /// </summary>
    public override void CreateData(ObjectData o)
    {
        if (o.container == null)
        {
            o.container = new ContainerData();
        }
    }

    void ProcessSpec()
    {
        bounds = new Bounds();
        bounds.min = min;
        bounds.max = max;

        if (extra != null)
        {
            for (int i = 0; i < extra.Length; i++)
            {
                extra[i].unrotatedBounds = new Bounds();
                extra[i].unrotatedBounds.min = extra[i].min;
                extra[i].unrotatedBounds.max = extra[i].max;
            }
        }
    }

    /// <summary>
    /// Applies the box rules to the main box, then to each climb point, perch point and extra.
    /// Points clear their multisize after one use, but the box arrays are not cleared, so each
    /// further call changes the boxes again.
    /// </summary>
    internal void SetMax(int changeX, int changeZ)
    {
        if(maxMultisize != null)
        {
            for(int i = 0; i < changeX; i++)
            {
                max += new Vector3(maxMultisize[i].x, 0, 0);
            }
            for (int i = 0; i < changeZ; i++)
            {
                max += new Vector3(0, 0, maxMultisize[i].z);
            }
        }
        else
        {
            max = new Vector3(dontScaleX ? max.x : max.x - changeX, max.y, dontScaleZ ? max.z : max.z - changeZ);
        }
        if (minMultisize != null)
        {
            for (int i = 0; i < changeX; i++)
            {
                min += new Vector3(minMultisize[i].x, 0, 0);
            }
            for (int i = 0; i < changeZ; i++)
            {
                min += new Vector3(0, 0, minMultisize[i].z);
            }
        }
        else
        {
            min = new Vector3(moveOriginX ? min.x - changeX : min.x, min.y, moveOriginZ ? min.z - changeZ : min.z);
        }

        if(climbPoints != null)
        {
            foreach (ClimbPoint thisClimbPoint in climbPoints)
            {
                thisClimbPoint.SetMax(changeX, changeZ);
            }
        }

        if (perchPoints != null)
        {
            foreach (PerchPoint thisPerchPoint in perchPoints)
            {
                thisPerchPoint.SetMax(changeX, changeZ);
            }
        }

        if (extra != null)
        {
            foreach(ExtraContainer extraContainer in extra)
            {
                extraContainer.SetMax(changeX, changeZ);
            }
        }
    }

    /// <summary>
    /// This allocates because of yield return.
    /// </summary>
    internal IEnumerable<Bounds> CycleBounds()
    {
        // Yields the main box first, then each extra, matching ContainerData's numbering but
        // unrotated.
        yield return bounds;
        if (extra != null)
        {
            foreach (ExtraContainer extraContainer in extra)
            {
                yield return extraContainer.unrotatedBounds;
            }
        }
    }
}

public class ClimbPoint
{
    public SerializableVector3 position;
    public SerializableVector3 climb;
    public float climbStartHeight;
    public SerializableVector3[] multisize;
    public SystemListenerSwitch enabledWithSystemListenerParameter;

    /// <summary>
    /// The same as GetAdjustedClimbFromPosition(0) + climb.
    /// </summary>
    [JsonIgnore]
    public Vector3 topOfClimb
    {
        get
        {
            return GetDefaultClimbFromPosition() + climb;
        }
    }

    /// <summary>
    /// Filled the first time it is asked for. A value of default(Vector3) means not yet computed,
    /// so a result that is exactly zero is simply computed again.
    /// </summary>
    [JsonIgnore]
    private Vector3 defaultClimbFromPosition;

    /// <summary>
    /// Scales climb by (1 - p). Example: p 0.25 with climb (0,2,0) gives (0,1.5,0).
    /// </summary>
    public Vector3 GetAdjustedClimb(float ignoreXPercentOfClimb = 0)
    {
        if(ignoreXPercentOfClimb == 0)
        {
            return climb;
        }
        else
        {
            return (Vector3)climb * (1 - ignoreXPercentOfClimb);
        }
    }

    /// <summary>
    /// Moves the start forward by p of the climb. Added to GetAdjustedClimb with the same p, the
    /// sum is always topOfClimb.
    /// </summary>
    public Vector3 GetAdjustedClimbFromPosition (float ignoreXPercentOfClimb = 0)
    {
        Vector3 climbFromPosition = GetDefaultClimbFromPosition();
        if (ignoreXPercentOfClimb == 0)
        {
            return climbFromPosition;
        }
        else
        {
            return climbFromPosition + ignoreXPercentOfClimb * (Vector3)climb;
        }
    }

    private Vector3 GetDefaultClimbFromPosition()
    {
        if(defaultClimbFromPosition == default(Vector3))
        {
            defaultClimbFromPosition = ((Vector3)position).SetY(climbStartHeight);
        }

        return defaultClimbFromPosition;
    }

    /// <summary>
    /// When I need to be in the right position while climbing this makes sure I'm not lower than must be.
    /// </summary>
    internal Vector3 GetAdjustedPosition(float ignoreXPercentOfClimb)
    {
        // Moves the position by p times climb. The height is kept at least climbStartHeight plus
        // that share of the climb. Example: y 0, start 0.5, climb (0,2,0), p 0.5 gives y = max(0,
        // 1.5) = 1.5.
        if(ignoreXPercentOfClimb == 0)
        {
            return position;
        }
        Vector3 add = ignoreXPercentOfClimb * (Vector3)climb;
        return new Vector3(position.x + add.x, Mathf.Max(position.y, climbStartHeight + add.y), position.z + add.z);
    }

    /// <summary>
    /// Shifts the position once, then clears multisize, so later calls leave the point unchanged.
    /// </summary>
    public void SetMax(int changeX, int changeZ)
    {
        if (multisize != null)
        {
            for (int i = 0; i < changeX; i++)
            {
                position += new Vector3(multisize[i].x, 0, 0);
            }
            for (int i = 0; i < changeZ; i++)
            {
                position += new Vector3(0, 0, multisize[i].z);
            }
        }
        multisize = null;
    }

    /// <summary>
    /// The copy has no multisize and shares the same switch instance.
    /// </summary>
    public ClimbPoint GetRotatedClimbPoint(int a)
    {
        return new ClimbPoint
        {
            position = position.Rotate(a),
            climb = climb.Rotate(a),
            climbStartHeight = climbStartHeight,
            enabledWithSystemListenerParameter = enabledWithSystemListenerParameter
        };
    }

    public bool IsEnabled(ObjectData o)
    {
        if (enabledWithSystemListenerParameter == null)
        {
            return true;
        }
        return enabledWithSystemListenerParameter.Is(o);
    }
}

public class PerchPoint
{
    public SerializableVector3 position;
    public SerializableVector3 takeOffVector;
    public int sitAngle;
    public SerializableVector3[] multisize;

    /// <summary>
    /// The take-off vector is turned by the new sit angle, not by a. Example: sitAngle 90 and a 300
    /// give sitAngle 30, and takeOffVector is turned by 30.
    /// </summary>
    public PerchPoint GetRotatedPerchPoint(int a)
    {
        return new PerchPoint
        {
            position = position.Rotate(a),
            sitAngle = (sitAngle + a).Mod(360),
            takeOffVector = takeOffVector.Rotate((sitAngle + a).Mod(360))
        };
    }

    internal Vector3 GetFinalLandingPosition()
    {
        return position;
    }

    /// <summary>
    /// Uses the same speed * 24 factor as GetLandingVectorMagnitude, so the two results agree.
    /// </summary>
    internal Vector3 GetAdjustedTakeOffVector(float speed)
    {
        return (Vector3)takeOffVector * speed * 24;
    }

    internal float GetLandingVectorMagnitude(float speed)
    {
        return ((Vector3)takeOffVector).magnitude * speed * 24;
    }

    public void SetMax(int changeX, int changeZ)
    {
        if (multisize != null)
        {
            for (int i = 0; i < changeX; i++)
            {
                position += new Vector3(multisize[i].x, 0, 0);
            }
            for (int i = 0; i < changeZ; i++)
            {
                position += new Vector3(0, 0, multisize[i].z);
            }
        }
        multisize = null;
    }

    public override string ToString()
    {
        return "Perch Point: position = {0}, takeOffVector = {1}, sitAngle = {2}".Insert(position, takeOffVector, sitAngle);
    }
}
