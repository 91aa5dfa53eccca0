/*
 * Stacks bubble UI objects above world objects. Each ObjectData gets one pooled Spacer root under
 * this positioner, and its bubbles are parented to that root and spaced vertically. AssignBubble
 * works out a base height from the object's collider, adds the bubble to the object's list and
 * restacks it. RemoveBubble restacks the remaining bubbles, or returns the root to the pool and
 * drops the object's entries once its last bubble is gone. UpdateBubbleWorldPositions is called
 * repeatedly: it moves roots to follow free in-world objects, and alternates between starting a
 * thread-pool sort by camera distance and applying a finished sort as sibling order. CreateUI must
 * run first, since it builds the root pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BubblePositioner : UIObject
{
    /// <summary>
    /// An object's list exists from its first assigned bubble until RemoveBubble empties it, and
    /// then the entry is deleted.
    /// </summary>
    Dictionary<ObjectData, List<IBubble>> bubblesByObject = new Dictionary<ObjectData, List<IBubble>>();
    /// <summary>
    /// Objects in the order they got their first bubble, kept in step with bubblesByObject by
    /// GetBubbleList and RemoveBubbleList; this is the order UpdateBubbleWorldPositions walks.
    /// </summary>
    List<ObjectData> orderedObjectList = new List<ObjectData>();

    Dictionary<ObjectData, Spacer> rootByObject = new Dictionary<ObjectData, Spacer>();
    Dictionary<ObjectData, Vector3> positionByObject = new Dictionary<ObjectData, Vector3>();
    /// <summary>
    /// Squared camera distances taken when a sort job starts. The job's comparator reads them on
    /// the thread pool, so they are only cleared and written while no job is running.
    /// </summary>
    Dictionary<ObjectData, float> lastDistanceFromCamera = new Dictionary<ObjectData, float>();

    ObjectPoolContainer rootPool;

    /// <summary>
    /// startHeight is one field shared by all objects. UpdateBubbleHeights uses whatever value was
    /// set by the most recent AssignBubble, or the object's stored value when RemoveBubble reflows a stack.
    /// </summary>
    float startHeight, heightIncrement;

    Dictionary<ObjectData, float> startHeightByObject = new Dictionary<ObjectData, float>();

    int objectCycler = 0;

    /// <summary>
    /// Null when no sort is in flight; set when one is launched and cleared once its result has
    /// been applied.
    /// </summary>
    Job<List<ObjectData>> sortingJob = null;

    public override void CreateUI()
    {
        // Spacing between stacked bubbles, read once when the UI is built.
        heightIncrement = Parameters.values.bubbleSpacing;


        // Roots come from this pool, which builds new ones with CreateRoot.
        Add(out rootPool).SetCreateMethod(CreateRoot).Finish();
    }

    public override void Style() { }

    public void AssignBubble(IBubble bubble)
    {
        ObjectData o = bubble.GetObjectData();

        float addHeight = o.Get<float>(Events.GetBubbleAddHeight);

        Vector3 startPosition = default;
        // Objects with no free get a root start position of position plus center, with the sum's y
        // set to 0; the rest start at zero.
        if (o.free == null) startPosition = (o.Get<Vector3>(Events.GetPosition) + o.Get<Vector3>(Events.GetCenter)).SetY(0f);

        VisualObject vo = o.GetVisualObject();
        // With no visual object yet, the work is queued on the model thread and then the render
        // thread, and the visual object is looked up again there.
        if (vo == null)
        {
            ModelThread.Do(() =>
            {
                RenderThread.Do(() =>
                {
                    vo = o.GetVisualObject();

                    if (vo != null)
                    {
                        // Collider top minus 0.5 plus the extra height, relative to the
                        // transform's y. For example, bounds max y 3, transform y 1 and addHeight
                        // 0 give 3 - 0.5 + 0 - 1 = 1.5.
                        startHeight = vo.boxCollider.bounds.max.y - 0.5f + addHeight - vo.transform.position.y;
                    }
                    else
                    {
                        // Fallback when the object still has no visual object by the time the
                        // queued work runs.
                        startHeight = 1.3f + addHeight;
                    }
                    // Kept per object so RemoveBubble can restack with this object's own height.
                    startHeightByObject[o] = startHeight;
                    
                    var bubbleList = GetBubbleList(o);
                    bubbleList.Add(bubble);
            
                    bubble.GetUIObject().rectTransform.SetParent(GetOrCreateRoot(o, startPosition).rectTransform);
                    // A zero local position marks the bubble as new, so UpdateBubbleHeights snaps
                    // it into place instead of tweening it.
                    bubble.GetUIObject().rectTransform.localPosition = Vector3.zero;
            
                    UpdateBubbleHeights(bubbleList);
                });
            });
        }
        else
        {
            // Same height formula as the deferred branch, done at once because the visual object
            // already exists.
            startHeight = o.GetVisualObject().boxCollider.bounds.max.y - 0.5f + addHeight - vo.transform.position.y;
            startHeightByObject[o] = startHeight;
            var bubbleList = GetBubbleList(o);
            bubbleList.Add(bubble);
            
            bubble.GetUIObject().rectTransform.SetParent(GetOrCreateRoot(o, startPosition).rectTransform);
            bubble.GetUIObject().rectTransform.localPosition = Vector3.zero;
            
            UpdateBubbleHeights(bubbleList);
        }
    }

    /// <summary>
    /// Returns the object's list. On first use it creates the list and appends the object to
    /// orderedObjectList; this happens only when the key is missing, so the ordered list gets no
    /// duplicates.
    /// </summary>
    List<IBubble> GetBubbleList(ObjectData o)
    {
        List<IBubble> result;
        if (!bubblesByObject.TryGetValue(o, out result))
        {
            result = new List<IBubble>();
            bubblesByObject[o] = result;
            
            orderedObjectList.Add(o);
        }
        return result;
    }

    void RemoveBubbleList(ObjectData o)
    {
        bubblesByObject.Remove(o);
        orderedObjectList.Remove(o);
    }

    public void RemoveBubble(IBubble bubble)
    {
        ObjectData o = bubble.GetObjectData();
        // For an object with no list, this creates an empty one, and the count check below removes
        // it again at once.
        var bubbleList = GetBubbleList(o);
        bubbleList.Remove(bubble);

        if (bubbleList.Count == 0)
        {
            RemoveBubbleList(o);

            Spacer root = GetRoot(o);
            // Only the root goes back to the pool here; the object's root and height entries are
            // then removed.
            if (root != null) rootPool.ReturnToPool(root);
            rootByObject.Remove(o);
            startHeightByObject.Remove(o);
        }
        else
        {
            if (startHeightByObject.TryGetValue(o, out float storedHeight)) startHeight = storedHeight;
            // The remaining bubbles are re-sorted and tweened to their new heights.
            UpdateBubbleHeights(bubbleList);
        }
    }

    public void UpdateBubbleWorldPositions()
    {
        Vector3 cameraPosition = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.position;
        positionByObject.Clear();

        // Distances are only refreshed between jobs, so a running job never sees the dictionary
        // change under it.
        if (sortingJob == null)
        {
            lastDistanceFromCamera.Clear();
        }

        Vector3 position;

        foreach (var o in orderedObjectList)
        {
            if (!rootByObject.ContainsKey(o))
            {
                Debug.LogWarning("Warning: root does not exist for {0}.".Insert(o.name));
                continue;
            }
            Spacer root = GetRoot(o);
            
            // Only free objects that are in the game world are followed each pass. Other roots
            // stay where they were placed, and their current position is used for sorting.
            if (o.inGameWorld && o.free != null)
            {
                // Only the center's y is zeroed here, so the root keeps the y of the object's
                // position.
                position = o.Get<Vector3>(Events.GetPosition) + o.Get<Vector3>(Events.GetCenter).SetY(0);
                root.rectTransform.position = position;
            }
            else
            {
                position = root.rectTransform.position;
            }
            positionByObject[o] = position;

            if (sortingJob == null)
            {
                // Squared distance orders the same as true distance and needs no square root.
                lastDistanceFromCamera[o] = (position - cameraPosition).sqrMagnitude;
            }
        }


        if (orderedObjectList.Count > 0)
        {
            if (sortingJob == null)
            {
                // The job sorts its own copy, since orderedObjectList can change on this thread
                // while the job runs.
                var listToSort = new List<ObjectData>(orderedObjectList);
                sortingJob = Job<List<ObjectData>>.Create(() =>
                {
                    // Ascending, so the nearest object comes first.
                    listToSort.Sort((ObjectData x, ObjectData y) => lastDistanceFromCamera[x].CompareTo(lastDistanceFromCamera[y]));
                    return listToSort;
                });

                sortingJob.DoOnThreadPool();
            }
            else if (sortingJob.complete)
            {
                foreach (var o in sortingJob.result)
                {
                    if(rootByObject.ContainsKey(o))
                        GetRoot(o).rectTransform.SetSiblingIndex(1); // Specifically at 1, since earlier in the list must be at further distances
                }
                sortingJob = null;
            }
        }
    }

    /// <summary>
    /// Needs a non-empty list because it reads list[0]; both callers pass a list with at least one
    /// bubble. Bubbles are placed in ascending height priority, so the lowest priority sits nearest
    /// the start height.
    /// </summary>
    void UpdateBubbleHeights(List<IBubble> list)
    {
        list.Sort((b1, b2) => b1.GetHeightPriority().CompareTo(b2.GetHeightPriority()));

        // The first bubble sits one scaled increment above startHeight. For example, startHeight
        // 1.5, increment 0.4, x scale 1 and ScaleFactor 1 put bubbles at 1.9, 2.3, 2.7.
        float runningHeight = startHeight + heightIncrement * list[0].GetUIObject().rectTransform.localScale.x / WorldUI.ScaleFactor;
        foreach (var b in list)
        {
            var newRT = b.GetUIObject().rectTransform;
            // Moving each bubble to last in priority order makes higher-priority bubbles draw
            // later, on top.
            newRT.SetAsLastSibling();

            if (newRT.localPosition == Vector3.zero)
            {
                newRT.localPosition = new Vector3(0f, runningHeight, 0f);
            }
            else
            {
                // Bubbles already placed glide to their new height over 0.3 seconds.
                Go.to(newRT, 0.3f, new GoTweenConfig().localPosition(new Vector3(0f, runningHeight, 0f)).setEaseType(GoEaseType.QuadInOut));
            }
            runningHeight += heightIncrement * b.GetUIObject().rectTransform.localScale.x / WorldUI.ScaleFactor;
        }
    }

    /// <summary>
    /// startingPosition is only used when a root is created; an existing root is returned where it
    /// is.
    /// </summary>
    Spacer GetOrCreateRoot(ObjectData o, Vector3 startingPosition = default)
    {
        Spacer bubbleRoot;

        if (!rootByObject.TryGetValue(o, out bubbleRoot))
        {
            bubbleRoot = rootPool.GetInstance<Spacer>();
            bubbleRoot.rectTransform.SetParent(rectTransform);
            bubbleRoot.rectTransform.position = startingPosition;
            
            rootByObject[o] = bubbleRoot;
        }

        return bubbleRoot;
    }

    /// <summary>
    /// Returns null and logs a warning when the object has no root.
    /// </summary>
    Spacer GetRoot(ObjectData o)
    {
        Spacer root;
        if (!rootByObject.TryGetValue(o, out root))
        {
            Debug.LogWarning("Warning: root does not exist for {0}.".Insert(o.name));
            return null;
        }

        return root;
    }

    /// <summary>
    /// Pool factory: builds a bare Spacer as a child of this positioner.
    /// </summary>
    Spacer CreateRoot()
    {
        Add(out Spacer root).Finish();
        return root;
    }
}
