/*
 * Reuses MonoBehaviour instances from a stack. ReturnToPool deactivates the object's GameObject
 * and stacks it, and GetInstance reactivates a stacked one or, when none is left, calls the
 * creator. Instances from the creator are returned in whatever state it produced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class ObjectPool<T> where T : MonoBehaviour
{
    private Stack<T> stack;
    private Func<T> creator;

    public ObjectPool(Func<T> creator)
    {
        stack = new Stack<T>();
        this.creator = creator;
    }

    public T GetInstance()
    {
        T inst;
        if (stack.Count > 0)
        {
            inst = stack.Pop();
            inst.gameObject.SetActive(true);
        }
        else
        {
            inst = creator();
        }
        return inst;
    }

    public void ReturnToPool(T o)
    {
        // Deactivated before stacking, so pooled objects are hidden and skip updates until taken
        // again.
        o.gameObject.SetActive(false);
        stack.Push(o);
    }
}
