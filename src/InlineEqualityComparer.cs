/*
 * Turns two delegates into an IEqualityComparer<T> for dictionaries and sets. The delegates must
 * agree: any two items the equals function accepts must get the same hash.
 */
using System;
using System.Collections.Generic;

public class InlineEqualityComparer<T> : IEqualityComparer<T>
{
    private readonly Func<T, T, bool> equals;
    private readonly Func<T, int> getHashCode;

    public InlineEqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
    {
        this.equals = equals;
        this.getHashCode = getHashCode;
    }

    public bool Equals(T x, T y)
    {
        return equals(x, y);
    }

    public int GetHashCode(T obj)
    {
        return getHashCode(obj);
    }
}
