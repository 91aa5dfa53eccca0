/**
 * The data of the object. Has Spec, ObjectData.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Holds one object's container boxes in a single list, allBounds, indexed by number. Index 0 is
/// the main box from spec.min and spec.max. Indices 1 and up follow spec.extra in order, so every
/// by-number query below reads spec.extra[boundsNumber - 1]. Climb and perch points are sorted into
/// these boxes by number, and callers pick boxes or points from them at random.
/// </summary>
public class ContainerData : ObjectDataChild
{
    /// <summary>
    /// Set in Init. CalculateBounds and every by-number query read it, so Init must run before
    /// AddedToGameWorld or Load.
    /// </summary>
    ContainerSpec spec;

    /// <summary>
    /// Cleared and rebuilt on every CalculateBounds call, so calling it from both AddedToGameWorld
    /// and Load does not add the same boxes twice.
    /// </summary>
    private List<Bounds> allBounds = new List<Bounds>();// Allocation. Done once at load.

    /// <summary>
    /// Keyed by bounds number. A climb point is added under every box that holds its position or
    /// its top, so one point can sit under several keys. It stays null unless CalculateBounds runs
    /// on an immobile object whose spec has climbPoints.
    /// </summary>
    private AutoDictionary<int, List<ClimbPoint>> climbPointByContainer;
    /// <summary>
    /// Same keying as the climb points, but here the test uses the point reached by taking off from
    /// the perch.
    /// </summary>
    private AutoDictionary<int, List<PerchPoint>> perchPointByContainer;
    /// <summary>
    /// Holds the rotated copies made in CalculateBounds. These copies are also the keys of the
    /// occupancy map.
    /// </summary>
    private List<PerchPoint> allPerchPoints;
    /// <summary>
    /// A new map is made each time the perch points are rebuilt, so every occupancy flag is lost
    /// when the bounds are recalculated.
    /// </summary>
    private AutoPrimitiveDictionary<PerchPoint, bool> perchPointOccupiedByIndex;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo<AnimationData>(this, Events.AnimationHasBeenSet, AnimationHasBeenSet);
        o.RegisterGet<bool>(this, Events.HasCustomColliders, HasCustomColliders);
        o.RegisterGet<IEnumerable<Bounds>>(this, Events.CycleCustomColliders, CycleCustomColliders);
    }

    private void Init()
    {
        spec = o.GetSpec().container;
    }

    private void AddedToGameWorld()
    {
        // This needs to have happened before any container asks where it can do its animations.
        CalculateBounds();
    }

    private void Load()
    {
        // Sometimes by now origin has already been set.
        CalculateBounds();
    }

    /// <summary>
    /// Turns only the two stored corners by the object's angle about Y, then takes their per-axis
    /// min and max so the box stays axis-aligned. Example: angle 90, min (0,0,0), max (2,1,1). The
    /// max turns to (1,1,-2), which gives the box min (0,0,-2) and max (1,1,0).
    /// </summary>
    private void CalculateBounds()
    {
        allBounds.Clear();

        Bounds basicBounds = new Bounds();
        // Objects that are not immobile get only the unrotated main box: no extras, climb points
        // or perch points.
        if (o.immobile != null)
        {
            // This one angle turns the boxes, the climb points and the perch points alike, so all
            // of them share one frame.
            int angle = o.Get<int>(Events.GetAngle);
            Quaternion rotation = Quaternion.Euler(0, angle, 0);

            Vector3 startMin = rotation * spec.min;
            Vector3 startMax = rotation * spec.max;

            basicBounds.min = Utility.MinVector3(startMin, startMax);
            basicBounds.max = Utility.MaxVector3(startMin, startMax);

            // Added first so the main box is always index 0, which the by-number queries assume.
            allBounds.Add(basicBounds);

            if (spec.extra != null)
            {
                for (int i = 0; i < spec.extra.Length; i++)
                {
                    ContainerSpec.ExtraContainer extraSpec = spec.extra[i];
                    allBounds.Add(extraSpec.GetRotatedBounds(rotation));
                }
            }

            if(spec.climbPoints != null)
            {
                climbPointByContainer = new AutoDictionary<int, List<ClimbPoint>>();
                // Counts along with the foreach over allBounds so it equals the index of b. It is
                // reset to 0 for each point.
                int boundsNumber = 0;
                foreach(ClimbPoint immutableClimbPoint in spec.climbPoints)
                {
                    ClimbPoint climbPoint = immutableClimbPoint.GetRotatedClimbPoint(angle);

                    foreach(Bounds b in allBounds)
                    {
                        // The second test uses the point's climb-from position plus its climb,
                        // which is the top of the climb. A point therefore belongs to the box at
                        // its base and also to the box it climbs into.
                        if (b.Contains(climbPoint.position) || b.Contains(climbPoint.GetAdjustedClimbFromPosition() + climbPoint.climb))
                        {
                            climbPointByContainer[boundsNumber].Add(climbPoint);
                        }
                        boundsNumber++;
                    }
                    boundsNumber = 0;
                }
            }

            if (spec.perchPoints != null)
            {
                perchPointByContainer = new AutoDictionary<int, List<PerchPoint>>();
                allPerchPoints = new List<PerchPoint>();
                int boundsNumber = 0;
                foreach (PerchPoint immutablePerchPoint in spec.perchPoints)
                {
                    PerchPoint perchPoint = immutablePerchPoint.GetRotatedPerchPoint(angle);
                    allPerchPoints.Add(perchPoint);
                    foreach (Bounds b in allBounds)
                    {
                        // Tests where the take-off vector leads, not the perch spot itself.
                        if (b.Contains((Vector3)perchPoint.position + perchPoint.takeOffVector))
                        {
                            perchPointByContainer[boundsNumber].Add(perchPoint);
                        }
                        boundsNumber++;
                    }
                    boundsNumber = 0;
                }
                perchPointOccupiedByIndex = new AutoPrimitiveDictionary<PerchPoint, bool>();
            }
        }
        else
        {
            // Without immobile, allBounds holds only index 0. Any call with a higher number then
            // fails on the list.
            basicBounds.min = spec.min;
            basicBounds.max = spec.max;

            allBounds.Add(basicBounds);
        }
    }

    bool currentAddBobToHeld;
    internal bool GetAddBobToHeld()
    {
        // True only while the spec allows it and the current animation is move, turnLeft or
        // turnRight.
        return spec.addBobToHeld && currentAddBobToHeld;
    }

    /// <summary>
    /// Yields every box in index order, disabled ones included.
    /// </summary>
    internal IEnumerable<Bounds> CycleBounds()
    {
        foreach(Bounds b in allBounds)
        {
            yield return b;
        }
    }

    public int GetNumberOfBounds()
    {
        return allBounds.Count;
    }

    internal Bounds GetBoundsByNumber(int boundsNumber)
    {
        return allBounds[boundsNumber];
    }

    /// <summary>
    /// The main box at index 0 is never land-only, never fly-only and always normal. Index n reads
    /// spec.extra[n-1].
    /// </summary>
    public bool IsLandOnlyByNumber(int boundsNumber)
    {
        if (boundsNumber == 0)
        {
            return false;
        }
        return spec.extra[boundsNumber - 1].landOnly;
    }

    public bool IsFlyOnlyByNumber(int boundsNumber)
    {
        if (boundsNumber == 0)
        {
            return false;
        }
        return spec.extra[boundsNumber - 1].flyOnly;
    }

    /// <summary>
    /// Normal means neither flyOnly nor landOnly. An extra with both flags set is not normal.
    /// </summary>
    public bool IsNormalByNumber(int boundsNumber)
    {
        if (boundsNumber == 0)
        {
            return true;
        }
        ContainerSpec.ExtraContainer extra = spec.extra[boundsNumber - 1];
        return !extra.flyOnly && !extra.landOnly;
    }

    internal bool IsIceByNumber(int boundsNumber)
    {
        if (boundsNumber == 0)
        {
            return false;
        }
        // On a bad index it logs the number and spec.extra.Length, then throws again.
        try
        {
            return spec.extra[boundsNumber - 1].isIce;
        }
        catch(System.IndexOutOfRangeException e)
        {
            Debug.LogError("boundsNumber = " + boundsNumber + ", spec.extra.Length = " + spec.extra.Length);
            throw e;
        }
        
    }

    public bool IsBoundsEnabledByNumber(int boundsNumber)
    {
        if(boundsNumber == 0)
        {
            return true;
        }

        // An extra with no switch counts as enabled; otherwise its switch decides.
        return spec.extra[boundsNumber - 1].IsEnabled(o);
    }

    /// <summary>
    /// Both heights come from the main box. For an immobile object that box is already rotated.
    /// </summary>
    public float GetFloorHeight()
    {
        return allBounds[0].min.y;
    }

    public float GetTopHeight()
    {
        return allBounds[0].max.y;
    }

    // This is sent after the animationData has changed.
    private void AnimationHasBeenSet(AnimationData animationData)
    {
        // A null animation counts as not moving, so the bob is turned off.
        if (animationData != null && (animationData.id == "move" || animationData.id == "turnLeft" || animationData.id == "turnRight"))
        {
            currentAddBobToHeld = true;
        }
        else
        {
            currentAddBobToHeld = false;
        }
    }

    /// <summary>
    /// Gathers the enabled points for that box into a pooled list and picks one of them at random.
    /// It returns null if there is no map, no entry for the number, or no enabled point. The pick
    /// is read before the list goes back to the pool.
    /// </summary>
    internal ClimbPoint GetRandomClimbPointInContainerNumber(int myBoundsNumber)
    {
        List<ClimbPoint> climbPoints;
        List<ClimbPoint> available = ListPool<ClimbPoint>.GetList();
        if (climbPointByContainer != null && climbPointByContainer.TryGetValue(myBoundsNumber, out climbPoints))
        {
            foreach(ClimbPoint immutableClimbPoint in climbPoints)
            {
                if(immutableClimbPoint.IsEnabled(o))
                {
                    available.Add(immutableClimbPoint);
                }
            }
        }
        ClimbPoint climbPoint = null;
        if (available.Count > 0)
        {
            climbPoint = available[o.model.RandomRange(0, available.Count)];
        }

        available.ReturnToListPool();
        return climbPoint;
    }

    internal PerchPoint GetRandomUnoccupiedPerchPoint()
    {
        return GetRandomUnoccupiedPerchPointInList(allPerchPoints);
    }

    /// <summary>
    /// Works in two passes. The first counts the free points, then k is drawn from 0 up to that
    /// count. The second walks the list to the k-th free point, marks it occupied and returns it.
    /// Example: [A taken, B, C] with k=1: A is skipped, B lowers k to 0, and C is marked and
    /// returned.
    /// </summary>
    internal PerchPoint GetRandomUnoccupiedPerchPointInList(List<PerchPoint> list)
    {
        int numberOfUnoccupiedPerchPoints = 0;
        foreach (PerchPoint perchPoint in list)
        {
            // if it's not occupied.
            if (!perchPointOccupiedByIndex[perchPoint])
            {
                numberOfUnoccupiedPerchPoints++;
            }
        }
        // When every point is taken, a random one is returned and nothing is marked.
        if(numberOfUnoccupiedPerchPoints <= 0)
        {
            // All of them are occupied.
            return list[o.model.RandomRange(0, list.Count)];
        }
        int randomUnoccupiedIndex = o.model.RandomRange(0, numberOfUnoccupiedPerchPoints);
        foreach (PerchPoint perchPoint in list)
        {
            if (!perchPointOccupiedByIndex[perchPoint])
            {
                if (randomUnoccupiedIndex == 0)
                {
                    perchPointOccupiedByIndex[perchPoint] = true;
                    return perchPoint;
                }
                randomUnoccupiedIndex--;
            }
        }
        return list[o.model.RandomRange(0, list.Count)];
    }

    /// <summary>
    /// Returns null when there is no map, no entry for the number, or an empty list. Otherwise the
    /// point it returns has been marked occupied.
    /// </summary>
    internal PerchPoint GetRandomPerchPointInContainerNumber(int myBoundsNumber)
    {
        List<PerchPoint> perchPoints;
        if (perchPointByContainer != null && perchPointByContainer.TryGetValue(myBoundsNumber, out perchPoints))
        {
            if (perchPoints.Count > 0)
            {
                return GetRandomUnoccupiedPerchPointInList(perchPoints);
            }

        }

        return null;
    }

    /// <summary>
    /// The first rotated point whose position matches wins and is marked occupied; null if none
    /// matches. Unity's Vector3 == compares approximately.
    /// </summary>
    internal PerchPoint OccupyPerchPointByPosition(Vector3 pos)
    {
        foreach (PerchPoint perchPoint in allPerchPoints)
        {
            if(perchPoint.GetFinalLandingPosition() == pos)
            {
                perchPointOccupiedByIndex[perchPoint] = true;
                return perchPoint;
            }
        }
        return null;
    }

    internal void SetPerchPointUnoccupied(PerchPoint pp)
    {
        // Pass the same instance these methods returned, since the map is keyed by those rotated
        // copies.
        perchPointOccupiedByIndex[pp] = false;
    }

    /// <summary>
    /// Yields only enabled boxes whose kind is included. Every box is land-only, fly-only or
    /// normal, so with all defaults false nothing is yielded. A box flagged both land and fly needs
    /// both flags. boundsNumber goes up on every path so it stays matched to b.
    /// </summary>
    public IEnumerable<Bounds> CycleBoundsThat(bool includeLand = false, bool includeFly = false, bool includeNormal = false)
    {
        int boundsNumber = 0;
        foreach (Bounds b in allBounds)
        {
            if (!IsBoundsEnabledByNumber(boundsNumber))
            {
                // It's not enabled
                boundsNumber++;
                continue;
            }

            if (!includeLand && IsLandOnlyByNumber(boundsNumber))
            {
                // It's land only and we aren't including land
                boundsNumber++;
                continue;
            }
            if (!includeFly && IsFlyOnlyByNumber(boundsNumber))
            {
                // It's fly only and we aren't including fly
                boundsNumber++;
                continue;
            }
            if (!includeNormal && IsNormalByNumber(boundsNumber))
            {
                // It's normal and we aren't including normal
                boundsNumber++;
                continue;
            }

            yield return b;
            boundsNumber++;
        }
    }

    /// <summary>
    /// Of the boxes that hold p and pass the filters, one is chosen at random, so overlapping boxes
    /// share the pick. Returns -1 if none qualify.
    /// </summary>
    internal int GetContainerContainingPosition(Vector3 p, bool includeLand = false, bool includeFly = false, bool includeNormal = false, bool includeDisabled = false)
    {
        int boundsNumber = 0;
        List<int> possibilities = ListPool<int>.GetList();
        foreach (Bounds b in allBounds)
        {
            if (!b.Contains(p))
            {
                boundsNumber++;
                continue;
            }

            if (!includeDisabled && !IsBoundsEnabledByNumber(boundsNumber))
            {
                // It's not enabled
                boundsNumber++;
                continue;
            }

            if(!includeLand && IsLandOnlyByNumber(boundsNumber))
            {
                // It's land only and we aren't including land
                boundsNumber++;
                continue;
            }
            if (!includeFly && IsFlyOnlyByNumber(boundsNumber))
            {
                // It's fly only and we aren't including fly
                boundsNumber++;
                continue;
            }
            if (!includeNormal && IsNormalByNumber(boundsNumber))
            {
                // It's normal and we aren't including normal
                boundsNumber++;
                continue;
            }

            possibilities.Add(boundsNumber);
            boundsNumber++;
        }
        if (possibilities.Count > 0)
        {
            int toReturn = possibilities[o.model.RandomRange(0, possibilities.Count)];
            possibilities.ReturnToListPool();
            return toReturn;
        }
        possibilities.ReturnToListPool();
        return -1;
    }

    internal int GetRandomContainer(bool includeLand = false, bool includeFly = false, bool includeNormal = false, bool includeIce = false)
    {
        int boundsNumber = 0;
        List<int> possibilities = ListPool<int>.GetList();
        bool includeDisabled = false;

        // A request for ice alone also lets disabled boxes through.
        if(includeIce && !includeLand && !includeFly && !includeNormal)
        {
            includeDisabled = true;
        }

        foreach (Bounds b in allBounds)
        {
            if (!includeDisabled && !IsBoundsEnabledByNumber(boundsNumber))
            {
                // It's not enabled
                boundsNumber++;
                continue;
            }

            // An ice box is not dropped here even when it is land-only. Example: with only
            // includeIce, an extra that is landOnly, isIce and disabled passes every check and can
            // be returned. An ice extra that is neither land-only nor fly-only counts as normal
            // and is dropped.
            if (!includeLand && IsLandOnlyByNumber(boundsNumber) && !IsIceByNumber(boundsNumber))
            {
                // It's land only and we aren't including land
                boundsNumber++;
                continue;
            }
            if(!includeIce && IsIceByNumber(boundsNumber))
            {
                // It's ice and we aren't including ice.
                boundsNumber++;
                continue;
            }
            if (!includeFly && IsFlyOnlyByNumber(boundsNumber))
            {
                // It's fly only and we aren't including fly
                boundsNumber++;
                continue;
            }
            if (!includeNormal && IsNormalByNumber(boundsNumber))
            {
                // It's normal and we aren't including normal
                boundsNumber++;
                continue;
            }

            possibilities.Add(boundsNumber);
            boundsNumber++;
        }
        if (possibilities.Count > 0)
        {
            int toReturn = possibilities[o.model.RandomRange(0, possibilities.Count)];
            possibilities.ReturnToListPool();
            return toReturn;
        }
        possibilities.ReturnToListPool();
        // If nothing qualifies it warns and returns the main box, 0, never -1.
        Debug.LogWarning(o + ": Could not find a valid container, defaulting to container 0.");
        return 0;
    }

    bool HasCustomColliders()
    {
        return spec.useContainersForColliders;
    }

    /// <summary>
    /// Yields the spec's unrotated boxes, not the rotated allBounds.
    /// </summary>
    IEnumerable<Bounds> CycleCustomColliders()
    {
        return spec.CycleBounds();
    }
}
