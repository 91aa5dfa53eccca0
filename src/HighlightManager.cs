/*
 * Tracks which visual objects are highlighted and forwards each highlight change to a per-object
 * callback. The VisualObject overloads also look up the object's window through the window manager
 * and remember it so it can be unhighlighted later. The ObjectData overloads resolve the visual
 * object and skip window handling. RemoveAllHighlights clears every tracked highlight through the
 * VisualObject path with primary set to true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HighlightManager
{
    HashSet<VisualObject> currentlyHighlighted = new HashSet<VisualObject>();
    Dictionary<VisualObject, ObjectWindow> windowByVisualObject = new Dictionary<VisualObject, ObjectWindow>();

    /// <summary>
    /// Callbacks keyed by object. UpdateUIStuff calls them with the object, whether it is now
    /// highlighted, and the primary flag.
    /// </summary>
    public Dictionary<ObjectData, Action<ObjectData, bool, bool>> doOnHighlight = new Dictionary<ObjectData, Action<ObjectData, bool, bool>>();
    
    /// <summary>
    /// n is passed straight to VisualObject.Highlight.
    /// </summary>
    public void AddHighlight(VisualObject vo, bool primary = true, int n = 0)
    {
        if (vo == null)
        {
            Debug.LogWarning("Warning: vo was null. Safely return to avoid null pointer other issues.");
            return;
        }
        
        currentlyHighlighted.Add(vo);

        AddHighlightInternal(vo, n);

        var o = vo.GetAssignedObjectData();

        if(o != null)
        {
            UpdateUIStuff(o, true, primary);
            HighlightWindowIfExists(o, vo);
        }

    }

    public void RemoveHighlight(VisualObject vo, bool primary)
    {
        // Removing from the set and RemoveHighlightInternal both accept null, so these two steps
        // run before the null check.
        currentlyHighlighted.Remove(vo);

        RemoveHighlightInternal(vo);

        if (vo == null)
        {
            Debug.LogWarning("Warning: vo was null. Safely return to avoid null pointer and freeze.");
            return;
        }
        
        var o = vo.GetAssignedObjectData();

        if(o != null)
        {
            UpdateUIStuff(o, false, primary);
        }

        // The window link recorded by HighlightWindowIfExists is dropped along with the highlight.
        if (windowByVisualObject.TryGetValue(vo, out var window))
        {
            RemoveHighlightInternal(window);
            windowByVisualObject.Remove(vo);
        }
    }


    public void AddHighlight(ObjectData o, bool primary = true, int n = 0)
    {
        // Does nothing when the object has no visual object yet.
        VisualObject vo = o.GetVisualObject();
        if(vo != null)
        {
            currentlyHighlighted.Add(vo);
            
            UpdateUIStuff(o, true, primary);
            AddHighlightInternal(vo, n);
        }
    }

    public void RemoveHighlight(ObjectData o, bool primary = true)
    {
        VisualObject vo = o.GetVisualObject();
        if(vo != null)
        {
            currentlyHighlighted.Remove(vo);

            UpdateUIStuff(o, false, primary);
            RemoveHighlightInternal(vo);
        }
    }

    void HighlightWindowIfExists(ObjectData o, VisualObject vo)
    {
        ObjectWindow window = SingletonPrefab<Backbone>.instance.gameUI.windowManager.GetObjectWindowAssociatedWithObject(o);
        if(window != null)
        {
            // Remembered per visual object so RemoveHighlight(VisualObject) can find the window
            // again.
            windowByVisualObject[vo] = window;
            AddHighlightInternal(window);
        }
    }

    void AddHighlightInternal(VisualObject vo, int n)
    {
        vo.Highlight(n);
    }

    void RemoveHighlightInternal(VisualObject vo)
    {
        if (vo != null)
        {
            vo.Unhighlight();
        }
    }

    void AddHighlightInternal(ObjectWindow w) { }

    void RemoveHighlightInternal(ObjectWindow w) { }



    void UpdateUIStuff(ObjectData o, bool isHighlighted, bool primary)
    {
        if(doOnHighlight.TryGetValue(o, out var method))
        {
            method(o, isHighlighted, primary);
        }
    }

    internal void RemoveAllHighlights()
    {
        // Iterates a copy, because RemoveHighlight removes from currentlyHighlighted, and changing
        // a HashSet during foreach throws.
        foreach(var vo in new HashSet<VisualObject>(currentlyHighlighted))
            RemoveHighlight(vo, true);
    }
}
