/*
 * Growable list that hands out its backing array directly, so callers can read or fill storage
 * without copying. Count tracks how many leading slots are in use, and the array may be longer
 * than Count. Writing at index Count appends, and writing past the end of the array first grows it
 * to twice the index.
 */
using System;
using UnityEngine;

public class DirectAccessList<T>
{
    public DirectAccessList(int capacity)
    {
        array = new T[capacity];
    }

    /// <summary>
    /// Reads are allowed below Count, and writes at or below Count. Example: with Count 3 and array
    /// length 3, setting [3] makes Count 4 and grows the array to 6, copying the 3 existing items.
    /// </summary>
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
                // Math.Max makes a zero-capacity list grow to length 1 on its first add.
                T[] newArray = new T[Math.Max(index * 2, 1)];
                Array.Copy(array, newArray, array.Length);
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
    /// Resets Count only. blankContents writes default over the used slots, dropping their
    /// references; otherwise the old values stay in the array.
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
    /// Returns the live array, which may be longer than Count. Growth replaces it, so a reference
    /// held across adds can go stale.
    /// </summary>
    public virtual T[] GetUnderlyingArray()
    {
        return array;
    }

    /// <summary>
    /// Allocates a new array without copying when the current one is too short, so all contents are
    /// discarded either way and Count becomes 0.
    /// </summary>
    internal void ClearAndEnsureAtLeast(int reqLength)
    {
        if (array.Length < reqLength)
        {
            array = new T[reqLength];
        }
        internalCount = 0;
    }

    /// <summary>
    /// Sets Count with no bounds check; used after a caller has written directly into the
    /// underlying array.
    /// </summary>
    internal void ManuallySetCount(int vLength)
    {
        internalCount = vLength;
    }

    protected T[] array;
    int internalCount;
}
