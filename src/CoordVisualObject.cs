/*
 * Pairs a coordinate with a visual object and gives the pair value equality, so two separately
 * built instances holding equal parts compare equal and hash alike.
 */
using System;
using UnityEngine;

public class CoordVisualObject
{
    public VisualObject vo;
    public Coord c;

    public CoordVisualObject(Coord c, VisualObject vo)
    {
        this.vo = vo;
        this.c = c;
    }

    public bool Equals(CoordVisualObject other)
    {
        if (other is null)
            return false;
        return vo == other.vo && c == other.c;
    }

    public override int GetHashCode()
    {
        // Summing the part hashes, with a null part adding 0, stays consistent with Equals, which
        // compares the same two parts.
        int result = 0;
        if (c != null)
            result = result + c.GetHashCode();

        if (vo != null)
            result = result + vo.GetHashCode();

        return result;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as CoordVisualObject);
    }

    public static bool operator ==(CoordVisualObject one, CoordVisualObject two)
    {
        // Two null references are equal, and a null compared with a non-null instance is unequal.
        if ((object)one == null || (object)two == null)
            return object.Equals(one, two);

        return one.Equals(two);
    }

    public static bool operator !=(CoordVisualObject one, CoordVisualObject two)
    {
        return !(one == two);
    }
}
