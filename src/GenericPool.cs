/*
 * Hands out reusable instances of T from a stack. GetInstance pops a returned object, or builds
 * one with new T() when the stack is empty, and Return pushes an object back unchanged. One static
 * pool per T is created lazily by the first GetInstance, so Return must not come before it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// GenericPool with static GetInstance and Return functions for direct usage.
/// </summary>
public class GenericPool<T> where T : new()
{
    private Stack<T> stack;
    private Func<T> creator;

    protected GenericPool(Func<T> creator){
        stack = new Stack<T>();
        this.creator = creator;
    }

    protected T GetInstancePrivate()
    {
        T inst;
        if(stack.Count > 0) {
            inst = stack.Pop();
        } else {
            inst = creator();
        }
        return inst;
    }

    protected virtual void ReturnToPool(T o)
    {
        stack.Push(o);
    }

    private static GenericPool<T> pool;

    private static T Creator() {
        return (new T());
    }

    public static T GetInstance() {
        if(pool == null) {
            pool = new GenericPool<T>(Creator);
        }
        return pool.GetInstancePrivate();
    }

    /// <summary>
    /// Pushes the object without resetting it, so the next GetInstance receives it in the state it
    /// was returned.
    /// </summary>
    public static void Return(T t) {
        pool.ReturnToPool(t);
    }
}
