/*
 * A talk is a localization key name, an optional insert key and its point values. Two talks are
 * equal when name and insert match, so list lookups ignore pvs and instance identity.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class TalkData : IEquatable<object>
{
    public string name;
    public string insert;
    public PointValueSet pvs;

    /// <summary>
    /// Joins name and insert with no separator. Guests' seen history is keyed by this id.
    /// </summary>
    public string id {
        get {
            if(insert == null)
            {
                return name;
            }
            return name + insert;
        }
    }

    public string GetDisplayString(bool withPoints)
    {
        if(withPoints)
        {
            if(insert != null)
            {
                // With points, the point text comes first and the label is indented after it.
                return pvs.ToStringNoPlus() + "<indent=16em>" + SS.Get(name, SS.Get(insert)) + "</indent>";
            }
            return pvs.ToStringNoPlus() + "<indent=16em>" + SS.Get(name);
        }
        if(insert != null)
        {
            return SS.Get(name, SS.Get(insert));
        }
        return SS.Get(name);
    }

    public bool Equals(TalkData other)
    {
        return other != null && this.name == other.name && this.insert == other.insert;
    }

    public override int GetHashCode()
    {
        // Combines only name and insert, matching Equals, so equal talks hash the same.
        return (unchecked((17 * 23) + (this.name != null ? this.name.GetHashCode() : 0)) * 23) + (this.insert != null ? this.insert.GetHashCode() : 0);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as TalkData);
    }
}
