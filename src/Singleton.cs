/*
 * Gives each type T one lazily built instance, made with its parameterless constructor on the
 * first read of instance.
 */
using UnityEngine;

public class Singleton<T> where T: new()
{
    // Singleton pattern
    static T _instance;
    public static T instance
    {
        get
        {
            if (_instance == null)
                _instance = new T();
            return _instance;
        }
    }
}
