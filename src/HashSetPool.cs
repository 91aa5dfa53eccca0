/*
 * Pools HashSet<T> objects on top of ConcurrentGenericPool. GetHashSet creates the static pool on
 * first use and takes a set from it, and ReturnHashSet clears each set before pooling it, so a
 * fetched set is always empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class HashSetPool<T> : ConcurrentGenericPool<HashSet<T>>
{
    private static HashSetPool<T> hashSetPool;

    protected HashSetPool(System.Func<HashSet<T>> creator) : base(creator)
    { }

    protected override void ReturnToPool(HashSet<T> hashSet)
    {
        hashSet.Clear();
        base.ReturnToPool(hashSet);
    }

    private static HashSet<T> Creator()
    {
        return (new HashSet<T>());
    }

    public static HashSet<T> GetHashSet()
    {
        if (hashSetPool == null)
        {
            hashSetPool = new HashSetPool<T>(Creator);
        }
        return hashSetPool.GetInstancePrivate();
    }

    public static void ReturnHashSet(HashSet<T> hashSet)
    {
        // Relies on GetHashSet having already created the pool.
        hashSetPool.ReturnToPool(hashSet);
    }
}
