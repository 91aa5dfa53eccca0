using UnityEngine;

public class SingletonPrefab<T> : MonoBehaviour where T : MonoBehaviour
{
    // Thread safe
    static object _lock = new object();

    // Application close bool
    private static bool applicationIsQuitting = false;

    // Singleton pattern
    private static T _instance;
    public static T instance
    {
        get
        {
            // Once the application is quitting this returns null and never creates a replacement.
            if (applicationIsQuitting)
            {
                return default(T);
            }

            lock (_lock)
            {
                if (_instance == null)
                {
                    // Try getting the instance from static memory
                    _instance = (T) FindObjectOfType(typeof(T));

                    // If several instances exist, the error is logged and the first one found is
                    // returned as is, without DontDestroyOnLoad.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        Debug.LogError("[SingletonPrefab] Something went really wrong " +
                            " - there should never be more than 1 singleton! Reopenning the scene might fix it.");
                        return _instance;
                    }

                    // If that fails, create the instance
                    if (_instance == null)
                    {
                        // Load prefab from Resources/{name}.prefab
                        GameObject singleton = Resources.Load(typeof(T).ToString()) as GameObject;

                        // The prefab is loaded by the full type name from a Resources folder. If
                        // there is none, a bare GameObject gets the component.
                        if (singleton != null)
                        {
                            _instance = Instantiate(singleton).GetComponent<T>();
                        }
                        else
                        {
                            var singletonObject = new GameObject();
                            _instance = singletonObject.AddComponent<T>();
                        }

                        // Only objects created here are renamed and kept across scene loads. An
                        // instance found in the scene keeps its own lifetime.
                        _instance.name = "(singleton) " + typeof(T).ToString();

                        // Make it persistent
                        DontDestroyOnLoad(_instance);

                        Debug.Log("[SingletonPrefab] An instance of " + typeof(T) +
                            " is needed in the scene, so '" + _instance +
                                "' was created with DontDestroyOnLoad.");
                    }
                    else
                    {
                        Debug.Log("[SingletonPrefab] Using instance already created: " +
                            _instance.gameObject.name);
                    }
                }

                return _instance;
            }
        }
    }

    public void OnDestroy()
    {
        // A destroyed instance compares equal to null, so the getter finds or creates a new one.
    }

    private void OnApplicationQuit()
    {
        applicationIsQuitting = true;
    }
    
    public static bool IsApplicationQuitting(){
	    return applicationIsQuitting;
    }
}
