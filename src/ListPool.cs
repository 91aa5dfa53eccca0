/*
 * Pools List<T> objects. GetList creates the static pool lazily and takes a list from it;
 * ReturnList clears the list before pooling it, so a fetched list is empty but keeps its earlier
 * capacity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ListPool<T> : ConcurrentGenericPool<List<T>>
{
    private static ListPool<T> listPool;

    protected ListPool(Func<List<T>> creator) : base(creator)
    { }

    protected override void ReturnToPool(List<T> list)
    {
        list.Clear();
        base.ReturnToPool(list);
    }

    private static List<T> Creator()
    {
        return (new List<T>());
    }

    public static List<T> GetList()
    {
        if (listPool == null)
        {
            listPool = new ListPool<T>(Creator);
        }
        return listPool.GetInstancePrivate();
    }

    public static void ReturnList(List<T> list)
    {
        // Relies on GetList having already created the pool.
        listPool.ReturnToPool(list);
    }
}
