/*
 * Keeps breeding records (ParentData) indexed by uid and uses them to pick a newborn's hue and
 * pattern. PreInit must run first to set the model and rebuild the index from the parents list.
 * Records are created through AddParent. The child uids of each parent are cached lazily, and
 * those cached sets are dropped when a child's uid or parents change. AddHybridInfo draws random
 * outcomes from the model, using chances from Parameters.values.
 */
using Breeding;
using System.Collections.Generic;
using UnityEngine;

public class BreedingManager  {

    public List<ParentData> parents;
    Dictionary<int,ParentData> parentByUID = new Dictionary<int,ParentData>();
    /// <summary>
    /// Lazily built cache from a parent uid to the uids of records that name it as a parent;
    /// entries are dropped when they may be stale.
    /// </summary>
    Dictionary<int,HashSet<int>> childrenByUID = new Dictionary<int,HashSet<int>>();

    Model m;
    ObjectData firstToBreed;

    /// <summary>
    /// Must run before any lookup, since the index starts empty; if two stored records share a uid,
    /// the later one takes the index slot while both stay in the list.
    /// </summary>
    public void PreInit (Model m) {
        this.m = m;

        if (parents == null) {
            parents = new List<ParentData>();
        } else {
            foreach (ParentData p in parents) {
                p.Init(m);
                parentByUID [p.uid] = p;
            }
        }
    }

    /// <summary>
    /// An unknown uid with no live object gets a fresh record with empty name and spec id that is
    /// added to neither the list nor the index, so each such call returns a new instance.
    /// </summary>
    internal ParentData AddParent (int uid) {
        ParentData p;
        if (parentByUID.TryGetValue(uid, out p))
            return p;
        ObjectData o = m.GetObjectByUID(uid);
        if (o != null)
            return AddParent(o);
        p = new ParentData();
        p.name = "";
        p.specId = "";
        return p;
    }
    public ParentData AddParent (ObjectData o) {
        ParentData p;
        if (parentByUID.TryGetValue(o.uid, out p)) {
            return p;
        }
        p = new ParentData(o);

        parents.Add(p);
        parentByUID [p.uid] = p;

        return p;
    }

    internal ParentData GetParentData (int uid) {
        ParentData parentData;
        if (parentByUID.TryGetValue(uid, out parentData)) {
            return parentData;
        }
        return null;
    }

    internal bool TryGetParentData (int uid, out ParentData pd) {
        return parentByUID.TryGetValue(uid, out pd);
    }

    internal void RegisterRelationships (ParentData child, ParentData mother, ParentData father) {
        child.parentA = mother.uid;
        child.parentB = father.uid;
    }

    /// <summary>
    /// The cached child sets of both parents still hold the old uid, so they are discarded for
    /// GetChildren to rebuild; a missing record changes nothing.
    /// </summary>
    internal void SwapChildUID (int from, int to) {
        ParentData pd = GetParentData(from);
        if (pd != null) {
            parentByUID.Remove(pd.uid);
            pd.uid = to;
            parentByUID[pd.uid] = pd;
            if (childrenByUID.ContainsKey(pd.parentA)) childrenByUID.Remove(pd.parentA);
            if (childrenByUID.ContainsKey(pd.parentB)) childrenByUID.Remove(pd.parentB);
        }
    }

    /// <summary>
    /// Gives the to record the parents of the from record, then drops those parents' cached child
    /// sets so to is included when they are rebuilt.
    /// </summary>
    internal void CopyRelationships (int from, int to) {
        ParentData parent = GetParentData(from);
        if (parent != null) {
            AddParent(to).CopyParentsFrom(parent);
            if (childrenByUID.ContainsKey(parent.parentA)) childrenByUID.Remove(parent.parentA);
            if (childrenByUID.ContainsKey(parent.parentB)) childrenByUID.Remove(parent.parentB);
        }
    }

    /// <summary>
    /// Linear scan over all records on the first request for a parent; the result, even an empty
    /// set, stays cached until a relationship change removes it.
    /// </summary>
    HashSet<int> GetChildren (int parent) {
        HashSet<int> children;
        if (childrenByUID.TryGetValue(parent, out children))
            return children;
        children = new HashSet<int>();
        foreach (ParentData p in parents) {
            if (p.parentA == parent || p.parentB == parent)
                children.Add(p.uid);
        }
        childrenByUID [parent] = children;
        return children;
    }

    /// <summary>
    /// Snapshots the object's name and spec id into its record so the record can still be shown
    /// after the object is gone.
    /// </summary>
    internal void OnObjectRemoved (ObjectData o) {
        ParentData p = GetParentData(o.uid);
        if (p != null) {
            p.name = o.name;
            p.specId = o.GetCountsAsSpec().GetModifiedId();
        }
    }

    /// <summary>
    /// Expects records for the child and both parents. Matching hues (with more than one hue)
    /// either keep the hue or shift it, and pass differing patterns to SameColorDifPattern.
    /// Matching patterns use one banded roll. Otherwise each trait is rolled separately, except
    /// that a single available hue falls back to SameColorDifPattern.
    /// </summary>
    internal void AddHybridInfo (ObjectData child, ObjectSpec spec) {
        ParentData childPD = GetParentData(child.uid);
        ParentData parentA = childPD.GetParentA();
        ParentData parentB = childPD.GetParentB();
        AnimalStats stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        int numberOfHues = stats.hybridiser.hues.Length;
        int numberOfPatterns = stats.hybridiser.patterns.Length;

        if (parentA.hue == parentB.hue && numberOfHues > 1) {
            if (parentA.pattern == parentB.pattern) {
                if (m.RandomRange(0f, 1f) < Parameters.values.identicalNewHueChance) {
                    childPD.hue = GetIndexDifferentTo(parentA.hue, parentB.hue, numberOfHues);
                    childPD.pattern = parentA.pattern;
                    return;
                }
                childPD.hue = parentA.hue;
                childPD.pattern = parentA.pattern;
                return;
            }
            SameColorDifPattern(childPD, parentA, parentB, numberOfPatterns);
            return;
        }
        if (parentA.pattern == parentB.pattern) {
            // One roll split into bands: with samePatternNewHueChance 0.1 and
            // samePatternNewPatternChance 0.2, a roll of 0.05 gives a new hue, 0.25 a new pattern,
            // and 0.5 keeps the shared pattern.
            float rand = m.RandomRange(0f, 1f);
            if (rand < Parameters.values.samePatternNewHueChance) {
                childPD.hue = GetIndexDifferentTo(parentA.hue, parentB.hue, numberOfHues);
                childPD.pattern = parentA.pattern;
                return;
            }
            if (rand < Parameters.values.samePatternNewHueChance + Parameters.values.samePatternNewPatternChance) {
                childPD.pattern = GetIndexDifferentTo(parentA.pattern, parentB.pattern, numberOfPatterns);
                if (m.CoinFlip()) {
                    childPD.hue = parentA.hue;
                } else {
                    childPD.hue = parentB.hue;
                }
                return;
            }
            childPD.pattern = parentA.pattern;
            if (m.CoinFlip()) {
                childPD.hue = parentA.hue;
            } else {
                childPD.hue = parentB.hue;
            }
            return;
        }
        if (numberOfHues <= 1) {
            SameColorDifPattern(childPD, parentA, parentB, numberOfPatterns);
            return;
        }

        if (m.RandomRange(0f, 1f) < Parameters.values.difHueAndPatternNewPatternChance) {
            childPD.pattern = GetIndexDifferentTo(parentA.pattern, parentB.pattern, numberOfPatterns);
        } else {
            if (m.CoinFlip())
                childPD.pattern = parentA.pattern;
            else
                childPD.pattern = parentB.pattern;
        }
        if (m.RandomRange(0f, 1f) < Parameters.values.difHueAndPatternNewHueChance) {
            childPD.hue = GetIndexDifferentTo(parentA.hue, parentB.hue, numberOfHues);
        } else {
            if (m.CoinFlip())
                childPD.hue = parentA.hue;
            else
                childPD.hue = parentB.hue;
        }
    }

    /// <summary>
    /// The hue always comes from parentA; only the pattern varies.
    /// </summary>
    void SameColorDifPattern (ParentData childPD, ParentData parentA, ParentData parentB, int numberOfPatterns) {
        if (m.RandomRange(0f, 1f) < Parameters.values.difPatternNewPatternChance) {
            childPD.pattern = GetIndexDifferentTo(parentA.pattern, parentB.pattern, numberOfPatterns);
            childPD.hue = parentA.hue;
            return;
        }
        childPD.hue = parentA.hue;
        if (m.CoinFlip()) {
            childPD.pattern = parentA.pattern;
        }else {
            childPD.pattern = parentB.pattern;
        }
    }

    /// <summary>
    /// Steps one index from the parents' values via Utility.Mod. Neighbouring values step away from
    /// each other: with maxIndex 5, a 1 and b 2, picking 1 first gives 0 and picking 2 first gives
    /// 3. Equal or non-neighbouring values step up or down from a.
    /// </summary>
    int GetIndexDifferentTo (int a, int b, int maxIndex) {
        if (a == b)
            return Utility.Mod(a + m.RandomMinusOneOrOne(), maxIndex);

        int firstRand, lastRand;
        if (m.CoinFlip()) {
            firstRand = a;
            lastRand = b;
        } else {
            firstRand = b;
            lastRand = a;
        }
        if (Utility.Mod(firstRand - 1, maxIndex) == lastRand) {
            return Utility.Mod(firstRand + 1, maxIndex);
        }
        if (Utility.Mod(firstRand + 1, maxIndex) == lastRand) {
            return Utility.Mod(firstRand - 1, maxIndex);
        }
        // 50% it counts down, 50% it counts up
        return Utility.Mod(a + m.RandomMinusOneOrOne(), maxIndex);
    }

}
