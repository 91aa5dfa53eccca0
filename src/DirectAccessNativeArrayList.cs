/*
 * The same direct-access growable list, backed by a Unity NativeArray of structs allocated with
 * Allocator.Temp. Count tracks the used prefix, and writing at index Count appends. Growth
 * allocates a new zeroed array of twice the index, copies the old contents and disposes the old
 * array.
 */
using System;
using Unity.Collections;
using UnityEngine;

public class DirectAccessNativeArrayList<T> where T : struct
{
    public DirectAccessNativeArrayList(int capacity)
    {
        // ClearMemory makes every slot start zeroed.
        array = new NativeArray<T>(capacity, Allocator.Temp, NativeArrayOptions.ClearMemory);
    }

    public T this[int index]
    {
        get
        {
            if (internalCount <= index)
            {
                throw new IndexOutOfRangeException();
            }
            return array[index];
        }
        set
        {
            if (internalCount < index)
            {
                throw new IndexOutOfRangeException();
            }
            else if (internalCount == index)
            {
                internalCount++;
            }
            if (array.Length <= index)
            {
                // Example: Count 4 at length 4, setting [4] allocates length 8. The old array is
                // disposed after the copy, so any handle taken earlier from GetUnderlyingArray no
                // longer points to valid memory.
                NativeArray<T> newArray = new NativeArray<T>(index * 2, Allocator.Temp, NativeArrayOptions.ClearMemory);
                NativeArray<T>.Copy(array, newArray, array.Length);
                array.Dispose();
                array = newArray;
            }

            try
            {
                array[index] = value;
            }
            catch (Exception e)
            {
                Debug.LogException(new Exception("array.Length = {1}, index = {0}, internalCount = {2}".Insert(index, array.Length, internalCount), e));
            }
        }
    }

    public int Count
    {
        get
        {
            return internalCount;
        }
    }

    public void Add(T t)
    {
        this[internalCount] = t;
    }

    public void AddMany(T value, int howMany)
    {
        for (int i = 0; i < howMany; ++i)
        {
            Add(value);
        }
    }

    /// <summary>
    /// Resets Count only. blankContents writes default over the used slots first.
    /// </summary>
    public virtual void Clear(bool blankContents)
    {
        if (blankContents)
        {
            for (int i = 0; i < internalCount; ++i)
            {
                array[i] = default(T);
            }
        }
        internalCount = 0;
    }

    /// <summary>
    /// Returns a handle to the same native memory, not a copy. It becomes invalid once growth
    /// disposes that array.
    /// </summary>
    public virtual NativeArray<T> GetUnderlyingArray()
    {
        return array;
    }

    protected NativeArray<T> array;
    int internalCount;
}
