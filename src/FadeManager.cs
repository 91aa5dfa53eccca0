/*
 * Runs alpha fades on groups of VisualObjects. Each call creates a FadeSet that asks every object
 * to switch to fade materials, collecting material/value pairs, and sets each material's alpha to
 * startAlpha times that pair's value. FadeManager.Update advances every set each frame and drops
 * the sets whose Update reports completion. A finished set restores default materials, runs its
 * callback and destroys its fade materials. Sets created by FadeToManualFinish keep the fade
 * materials until ManualFinish is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FadeManager : MonoBehaviour
{
    void Update()
    {
        // Decrementing i after RemoveAt makes sure the element shifted into slot i is not skipped.
        for (int i = 0; i < fadeSets.Count; ++i)
        {
            if (fadeSets[i].Update())
            {
                fadeSets.RemoveAt(i);
                --i;
            }
        }
    }

    /// <summary>
    /// Drops every set without restoring materials or running callbacks.
    /// </summary>
    public void Clear()
    {
        fadeSets.Clear();
    }

    public void FadeIn(ICollection<VisualObject> toFade, float duration, Action callback)
    {
        fadeSets.Add(new FadeSet(this, toFade, 0, 1, duration, callback, false));
    }

    public void FadeOut(ICollection<VisualObject> toFade, float duration, Action callback)
    {
        fadeSets.Add(new FadeSet(this, toFade, 1, 0, duration, callback, false));
    }

    /// <summary>
    /// When the duration ends the callback runs and the manager drops the set, but the objects keep
    /// their fade materials. ManualFinish restores them and destroys the fade materials.
    /// </summary>
    public FadeSet FadeToManualFinish(ICollection<VisualObject> toFade, float startAlpha, float targetAlpha, float duration, Action callback)
    {
        FadeSet fadeSet = new FadeSet(this, toFade, startAlpha, targetAlpha, duration, callback, true);
        fadeSets.Add(fadeSet);
        return fadeSet;
    }

    public FadeSet FadeTo(ICollection<VisualObject> toFade, float startAlpha, float targetAlpha, float duration, Action callback)
    {
        FadeSet fadeSet = new FadeSet(this, toFade, startAlpha, targetAlpha, duration, callback, false);
        fadeSets.Add(fadeSet);
        return fadeSet;
    }

    public void FadeOut(VisualObject toFade, float duration, Action callback)
    {
        // Single objects are wrapped in a new HashSet because FadeSet.Update removes deactivated
        // objects from its collection.
        fadeSets.Add(new FadeSet(this, new HashSet<VisualObject>() { toFade }, 1, 0, duration, callback, false));
    }

    public void FadeIn(VisualObject toFade, float duration, Action callback)
    {
        fadeSets.Add(new FadeSet(this, new HashSet<VisualObject>() { toFade }, 0, 1, duration, callback, false));
    }

    List<FadeSet> fadeSets = new List<FadeSet>();

    public class FadeSet
    {
        public FadeSet(FadeManager manager, ICollection<VisualObject> set, float startAlpha, float targetAlpha, float duration, Action callback, bool manualFinish)
        {
            this.manager = manager;
            this.set = set;
            // SwitchToFadeMaterials fills this shared set with the materials to animate, each
            // paired with a per-material factor.
            fadeMats = new HashSet<MaterialValue>();
            foreach (var s in set)
            {
                s.SwitchToFadeMaterials(fadeMats);
            }
            this.startAlpha = startAlpha;
            this.targetAlpha = targetAlpha;

            foreach (var fadeMat in fadeMats)
            {
                // Each material's alpha is the fade alpha times its factor; startAlpha 1 with
                // factor 0.8 gives 0.8.
                fadeMat.m.color = fadeMat.m.color.SetAlpha(startAlpha * fadeMat.value);
            }

            this.duration = duration;
            timer = 0;
            this.callback = callback;
            stay = manualFinish;
        }

        public bool Update()
        {
            // Clamping the timer to duration makes the final step land on targetAlpha.
            timer += Time.deltaTime;
            timer = Mathf.Min(timer, duration);

            // The ease receives elapsed time, start alpha, the change (target minus start) and the
            // duration.
            float alpha = GoEaseQuadratic.EaseInOut(timer, startAlpha, targetAlpha - startAlpha, duration);
            foreach (var fadeMat in fadeMats)
            {
                fadeMat.m.color = fadeMat.m.color.SetAlpha(alpha * fadeMat.value);
            }

            // Deactivated objects are collected first and removed after the loop, because changing
            // a collection while enumerating it breaks the enumeration.
            HashSet<VisualObject> removedObjects = null;
            foreach (VisualObject s in set)
            {
                if (!s.gameObject.activeSelf)
                {
                    if (removedObjects == null)
                    {
                        removedObjects = new HashSet<VisualObject>();
                    }
                    removedObjects.Add(s);
                }
            }

            if (removedObjects != null)
            {
                foreach (VisualObject removedObject in removedObjects)
                {
                    set.Remove(removedObject);
                    // A removed object gets its default materials back at once and takes no
                    // further part in the end-of-fade handling.
                    removedObject.SwitchToDefaultMaterials(false);
                }
            }

            if (timer >= duration)
            {
                // Default materials are restored before the callback runs, so the callback sees
                // objects already back on their normal materials.
                if (!stay)
                {
                    foreach (var s in set)
                    {
                        s.SwitchToDefaultMaterials(false);
                    }
                }

                if (callback != null)
                {
                    callback();
                }

                if (!stay)
                {
                    foreach (var fadeMat in fadeMats)
                    {
                        GameObject.Destroy(fadeMat.m);
                    }
                    fadeMats = null;
                }

                // True tells FadeManager.Update to remove this set.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Restores default materials, destroys the fade materials, unregisters the set from the
        /// manager and returns the objects to the caller.
        /// </summary>
        public ICollection<VisualObject> ManualFinish()
        {
            foreach (var s in set)
            {
                s.SwitchToDefaultMaterials(false);
            }

            foreach (var fadeMat in fadeMats)
            {
                GameObject.Destroy(fadeMat.m);
            }

            fadeMats = null;
            manager.fadeSets.Remove(this);
            return set;
        }

        FadeManager manager;
        ICollection<VisualObject> set;
        HashSet<MaterialValue> fadeMats;
        float startAlpha;
        float targetAlpha;
        float duration;
        float timer;
        Action callback;
        bool stay;
    }

    /// <summary>
    /// Pairs a fade material with the factor that scales every alpha written to it.
    /// </summary>
    public class MaterialValue
    {
        public MaterialValue(Material m, float v)
        {
            this.m = m;
            value = v;
        }

        public Material m;
        public float value;
    }
}
