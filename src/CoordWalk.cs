/*
 * Produces a sequence of coordinates spreading out from a start point: the caller reads GetCoord
 * and then calls Next to advance. Next floods outward through non-diagonal neighbours until 500
 * coords are walked. After that it steps along the diagonal line from the start to the open coord
 * and then stays on the open coord.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CoordWalk
{
    private Coord startCoord;
    private Coord current;
    private Coord openCoord;
    private HashSet<Coord> walked = new HashSet<Coord>();
    private Queue<Coord> queue = new Queue<Coord>();
    private IEnumerator<Coord> betweenLineDiagonal;
    public CoordWalk(Coord startCoord, Coord openCoord)
    {
        this.startCoord = startCoord;
        current = startCoord;
        this.openCoord = openCoord;
    }

    public Coord GetCoord()
    {
        return current;
    }

    public void Next()
    {
        if (walked.Count < 500)
        {
            walked.Add(current);
            foreach (Coord coord in current.NonDiagonalAdjacents())
                if (!walked.Contains(coord))
                    queue.Enqueue(coord);
            current = queue.Dequeue();
        }
        else
        {
            if (betweenLineDiagonal == null)
                betweenLineDiagonal = Coord.BetweenLineDiagonal(startCoord, openCoord).GetEnumerator();
            if (betweenLineDiagonal.MoveNext())
                current = betweenLineDiagonal.Current;
            else
                current = openCoord;
        }
    }
}
