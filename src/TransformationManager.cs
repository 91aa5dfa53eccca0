/*
 * Runs timed y-scale animations on groups of VisualObjects, one TransformationSet per request. All
 * sets are ticked each frame, and each is dropped once it reports that it has finished. Each set
 * eases every object's scale by progress and drops objects that have been deactivated. At the end
 * it applies a final value and calls the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TransformationManager : MonoBehaviour
{
    List<TransformationSet> transformationSets = new List<TransformationSet>();

    private void Update()
    {
        for(int i=0; i<transformationSets.Count; i++)
        {
            if(transformationSets[i].Update())
            {
                // Stepping i back keeps the loop from skipping the set that moved into the removed
                // slot.
                transformationSets.RemoveAt(i);
                i--;
            }
        }
    }

    public void Clear()
    {
        transformationSets.Clear();
    }

    public void ShrinkOut(ICollection<VisualObject> toTransform, float duration, Action callback)
    {
        // Y scale eases from 1 down to 0. At the end, the final value 0 is passed as progress,
        // which sets the y scale back to 1.
        transformationSets.Add(new TransformationSet(toTransform, duration, 0, callback, (progress, vo) =>
        {
            vo.SetScale(new Vector3(1, GoEaseQuadratic.EaseInOut(progress, 1, -1, 1), 1), true, false);
        }));
    }

    public void ShrinkFromTo(ICollection<VisualObject> toTransform, float duration, float from, float to, Action callback)
    {
        transformationSets.Add(new TransformationSet(toTransform, duration, 1, callback, (progress, vo) =>
        {
            // Y scale eases from the from value to the to value; at the end, progress 1 leaves it
            // at the to value.
            vo.SetScale(new Vector3(1, GoEaseQuadratic.EaseInOut(progress, from, to - from, 1), 1), false, false);
        }));
    }

    public void StretchIn(ICollection<VisualObject> toTransform, float duration, Action callback)
    {
        transformationSets.Add(new TransformationSet(toTransform, duration, 1, callback, (progress, vo) =>
        {
            // Y scale eases from 0 up to 1 and ends at 1.
            vo.SetScale(new Vector3(1, GoEaseQuadratic.EaseInOut(progress, 0, 1, 1), 1), false, false);
        }));
    }
    
    class TransformationSet
    {
        ICollection<VisualObject> set;
        float duration;
        float timer;
        float returnToValue;
        Action<float, VisualObject> onUpdate;
        Action callback;
        
        public TransformationSet(ICollection<VisualObject> set, float duration, float returnToValue, Action callback, Action<float, VisualObject> onUpdate)
        {
            this.set = set;
            this.duration = duration;
            this.returnToValue = returnToValue;
            this.timer = 0;
            this.callback = callback;
            this.onUpdate = onUpdate;
        }

        public bool Update()
        {
            timer += Time.deltaTime;
            // Clamping keeps progress at most 1: with duration 0.5 and 0.6 seconds elapsed,
            // progress is 1.
            timer = Mathf.Min(timer, duration);
            float progress = timer / duration;
            HashSet<VisualObject> vosToRemove = null;
            foreach (VisualObject vo in set)
            {
                // A deactivated object still gets this frame's update. After the loop, because
                // removing during foreach would break the enumeration, it is removed from the
                // caller's collection and its scale is reset to one.
                if(! vo.gameObject.activeSelf)
                {
                    if(vosToRemove == null)
                    {
                        vosToRemove = new HashSet<VisualObject>();
                    }
                    vosToRemove.Add(vo);
                }
                onUpdate(progress, vo);
            }
            if(vosToRemove != null)
            {
                foreach(VisualObject closed in vosToRemove)
                {
                    set.Remove(closed);
                    closed.SetScale(Vector3.one, false, false);
                    
                }
            }

            // On the final tick, each remaining object gets returnToValue as progress, then the
            // callback runs and the set reports that it has finished.
            if (timer >= duration)
            {
                foreach (VisualObject vo in set)
                {
                    onUpdate(returnToValue, vo);
                }
                if(callback != null)
                {
                    callback();
                }
                return true;
            }
            return false;
        }
    }
}
