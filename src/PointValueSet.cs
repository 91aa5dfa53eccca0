/*
 * Keeps a float score for each PointType and provides arithmetic, rounding, scaling and text
 * output over those scores. The operators and Clone return new sets. Add, AddWithFactor,
 * RoundDown, NoNeg, DownScale and AddRemainder change the set in place, so a caller that needs the
 * original values must Clone first. DownScale is meant to be followed by AddRemainder: the first
 * shrinks values by PointRatio, the second turns the leftover fractions into whole points using
 * the model's random generator.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PointValueSet : AutoPrimitiveDictionary<PointType, float>
{
    public PointValueSet ()
    {
    }

    /// <summary>
    /// Only these three types are written; NegPrestige is left unset.
    /// </summary>
    public PointValueSet (int ecology, int science, int prestige)
    {
	this[PointType.Ecology] = ecology;
	this[PointType.Science] = science;
	this[PointType.Prestige] = prestige;
    }
    
    /// <summary>
    /// Changes this set and returns it, so calls can be chained.
    /// </summary>
    public PointValueSet Add(PointValue pointValue)
    {
	PointType pt = pointValue.type;
	this[pt] = this[pt] + pointValue.value;
	return this;
    }

    /// <summary>
    /// The result holds the keys of both operands. For a shared key, Ecology 5 minus Ecology 2
    /// gives 3. Neither operand is changed.
    /// </summary>
    static public PointValueSet operator -(PointValueSet a, PointValueSet b)
    {
	PointValueSet ret = new PointValueSet();
	foreach(PointType o in a.Keys)
	{
	    ret[o] += a[o];
	}
	foreach(PointType o in b.Keys)
	{
	    ret[o] -= b[o];
	}
	return ret;
    }

    /// <summary>
    /// A null operand is skipped, so null + b gives a copy of b.
    /// </summary>
    static public PointValueSet operator +(PointValueSet a, PointValueSet b)
    {
	PointValueSet ret = new PointValueSet();
	
	if(a != null)
	{
	    foreach(PointType o in a.Keys)
	    {
		ret[o] += a[o];
	    }
	}
	if(b != null)
	{
	    foreach(PointType o in b.Keys)
	    {
		ret[o] += b[o];
	    }
	}

	return ret;
    }

    public void RoundDown()
    {
	// Loops over a copy of the keys because the body writes back into this set. Floor rounds
	// downward, so -1.5 becomes -2.
	foreach(PointType o in new List<PointType>(this.Keys))
	{
	    this[o] = Mathf.Floor(this[o]);
	}
    }

    static public PointValueSet operator *(PointValueSet b, int a)
    {
	PointValueSet ret = new PointValueSet();
	foreach(PointType o in b.Keys)
	{
	    ret[o] = (b[o] * a);
	}
	return ret;
    }

    static public PointValueSet operator *(int a, PointValueSet b)
    {
	return b * a;
    }

    static public PointValueSet operator *(PointValueSet b, float a)
    {
	PointValueSet ret = new PointValueSet();
	foreach(PointType o in b.Keys)
	{
	    ret[o] = (b[o] * a);
	}
	return ret;
    }

    public override string ToString()
    {
	string pointString = string.Empty;
	foreach(PointType o in this.Keys)
	{
	    if(this[o] != 0)
	    {
		// The format "+#;-#; " signs each number and rounds it to whole units, so 3.6 shows as
		// "+4" and -2 as "-2". Zero entries never reach it.
		pointString +=  this[o].ToString("+#;-#; ")+Utility.TextSprite(o.ToString().ToLowerInvariant(), 1.0f, false)+" ";
	    }
	}
	return pointString;
    }
    
    static private Color posColor = Utility.ColorFromHex(0x8FD67CFF);
    static private Color negColor = Utility.ColorFromHex(0xD3644EFF);
    public string ToStringWithColor()
    {
	string pointString = string.Empty;
	// The whole string takes the colour of the last non-zero entry visited. A set with one
	// positive and one negative entry is therefore shown entirely in one colour.
	Color color = Color.white;
	foreach(PointType o in this.Keys)
	{
	    if(this[o] != 0)
	    {
		pointString +=  this[o].ToString("+#;-#; ") + Utility.TextSprite(o.ToString().ToLowerInvariant(), 1.0f, false) + " ";
		color = Col(this[o]);
	    }
	}
	return pointString.ColoriseText(color);
    }

    static Color Col(float value)
    {
	if(value < 0)
	{
	    return negColor;
	}
	else if(value > 0)
	{
	    return posColor;
	}
	return Color.white;
    }

    internal string ToStringNoPlus()
    {
	string pointString = string.Empty;
	foreach(PointType o in this.Keys)
	{
	    if(this[o] != 0)
	    {
		pointString +=  this[o].ToString("#;-#; ") + Utility.TextSprite(o.ToString().ToLowerInvariant(), 1.0f, false)+" ";
	    }
	}
	return pointString;
    }

    static public float PointRatio = 0.1f;

    /// <summary>
    /// Only these four types are checked; any other key is ignored.
    /// </summary>
    internal bool IsZero()
    {
	return this[PointType.Ecology] == 0 &&
	    this[PointType.Science] == 0 &&
	    this[PointType.Prestige] == 0 &&
	    this[PointType.NegPrestige] == 0;
    }

    internal PointValueSet Clone()
    {
	PointValueSet ret = new PointValueSet();
	foreach(PointType t in Keys)
	{
	    ret[t] = this[t];
	}
	return ret;
    }

    internal PointValueSet NoNeg()
    {
	foreach(PointType o in new List<PointType>(this.Keys))
	{
	    this[o] = Mathf.Max(0, this[o]);
	}
	return this;
    }

    public int Sum()
    {
	float total = 0;
	foreach(PointType o in this.Keys)
	{
	    total += this[o];
	}
	// Mathf.RoundToInt sends halves to the even integer, so a total of 2.5 gives 2.
	return Mathf.RoundToInt(total);
    }

    internal void DownScale()
    {
	foreach(PointType o in new List<PointType>(this.Keys))
	{
	    // With a ratio of 0.1, 7 becomes 0.7 and is then raised to 1. A value of 25 becomes 2.5
	    // and is kept.
	    this[o] = this[o] * PointRatio;
	    if(this[o] > 0 && this[o] < 1)
	    {
		this[o] = 1;
	    }
	}
    }

    public void AddRemainder(Model model)
    {
	foreach(PointType o in new List<PointType>(this.Keys))
	{
	    if(this[o] > 0 && this[o] < 1)
	    {
		this[o] = 1;
	    }
	    else
	    {
		// For 2.3 the remainder is 0.3, so the value becomes 3 when the draw is below 0.3 and 2
		// otherwise. The int cast truncates toward zero.
		float rem = this[o] % 1;
		if(model.RandomRange(0, 1f) < rem)
		{
		    this[o] = (int) this[o] + 1;
		}
		else
		{
		    this[o] = (int) this[o];
		}
	    }
	}
    }

    internal void Add(PointValueSet pointValueSet)
    {
	if(pointValueSet != null)
	{
	    foreach(var kvp in pointValueSet)
	    {
		this[kvp.Key] += kvp.Value;
	    }
	}
    }

    internal void AddWithFactor(PointValueSet pointValueSet, float v)
    {
	if(pointValueSet != null)
	{
	    foreach(var kvp in pointValueSet)
	    {
		this[kvp.Key] += (kvp.Value * v);
	    }
	}
    }
}
