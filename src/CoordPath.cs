/*
 * Holds a queue of waypoints that follow a start point, and works out a travel cost for the route.
 * The cost is the straight-line length of each leg plus a penalty for each change of heading. It
 * is computed once, on the first GetDistance call, so SetStartingCoord and the queue must be
 * filled before that call.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoordPath : Queue<CoordHeight>
{
    private CoordHeight startingCoord;
    float distance;

    public void SetStartingCoord(CoordHeight c)
    {
        startingCoord = c;
    }

    public float GetDistance()
    {
        // A zero total is read as not yet computed. Enqueue or Dequeue calls made after a nonzero
        // total has been cached do not refresh it.
        if (distance == 0) CalculateDistance();
        return distance;
    }

    private void CalculateDistance()
    {
        CoordHeight start = startingCoord;
        float? startAngle = null;
        foreach (CoordHeight dest in this)
        {
            Coord diff = dest.coord - start.coord;
            distance += diff.magnitude;
            float destAngle = diff.ToVector().ToAngle();
            if (startAngle != null)
            {
                // DeltaAngle gives the shortest signed turn. A 90° turn adds Sector.TurnCost and a
                // full reversal adds twice that.
                float turnCost = Sector.TurnCost * Mathf.Abs(Mathf.DeltaAngle(startAngle.Value, destAngle)) / 90f;
                if (turnCost != 0) distance += turnCost;
            }
            startAngle = destAngle;
            start = dest;
        }
    }
}
