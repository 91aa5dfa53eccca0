/*
 * Records one prestige thought a guest had: its signed value, its text, its category and the spec
 * it concerns. Each record is tagged with the guest, the generator and the time bucket it was made
 * in. Value equality over these fields lets identical thoughts from the same bucket be recognised
 * as one.
 */
using System;
using Object = System.Object;

public class PrestigeData : IEquatable<Object>
{
    public string thought;
    public int value;
    public int guestUID;
    public int pointGeneratorUID;
    public int tickBucket;
    public string category;
    public string spec;

    public const string Animal = "Animal";
    public const string Decoration = "Decoration";
    public const string Facility = "Facility";
    public const string Talk = "Talk";
    public const string Poster = "Poster";
    public const string Tank = "Tank";
    public const string Misc = "Misc";

    public PrestigeData() { }
    /// <summary>
    /// A null pointGenerator leaves pointGeneratorUID at 0. The guest must be non-null, since its
    /// uid and its model's clock are read.
    /// </summary>
    public PrestigeData(int value, string thought, ObjectData pointGenerator, ObjectData guest, string category, string spec)
    {
        this.thought = thought;
        this.value = value;
        guestUID = guest.uid;
        if (pointGenerator != null) pointGeneratorUID = pointGenerator.uid;
        tickBucket = guest.model.dateAndTimeData.GetTickBucket();
        this.category = category;
        this.spec = spec;
    }

    internal string GetCategorySafe()
    {
        if (category == null) return Misc;
        return category;
    }

    public override string ToString()
    {
        return value.ToStringWithSign().ColoriseText(RecentThoughts.Col(value)) + Utility.PointSprite(PointType.Prestige) + ": " + thought;
    }

    public bool Equals(PrestigeData other)
    {
        if (other == null) return false;
        // Category is not compared, so two records that differ only in category are equal.
        return guestUID == other.guestUID && pointGeneratorUID == other.pointGeneratorUID && tickBucket == other.tickBucket
        && value == other.value && thought == other.thought && spec == other.spec; // Note spec does not affect gameplay, but might be useful for debugging
    }

    public override int GetHashCode()
    {
        // Combines the same fields as Equals using the 17/23 multiply-add pattern. spec is skipped
        // when null, which stays consistent because equal records have equal spec.
        int hash = 17;
        hash = hash * 23 + guestUID.GetHashCode();
        hash = hash * 23 + pointGeneratorUID.GetHashCode();
        hash = hash * 23 + tickBucket.GetHashCode();
        hash = hash * 23 + value.GetHashCode();
        hash = hash * 23 + thought.GetHashCode();
        if (spec != null) hash = hash * 23 + spec.GetHashCode();
        return hash;
    }

    public override bool Equals(Object obj)
    {
        return Equals(obj as PrestigeData);
    }
}
