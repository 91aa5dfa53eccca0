/*
 * A scenario goal made of conditions, counted as met once every condition holds, with an optional
 * latch that keeps it met afterwards.
 */
using System.Collections.Generic;

public class Objective
{
	public string id;
	public Condition[] conditions;
	public bool sticks;
	public bool complete;

	public void Load(ScenarioSection section)
	{
		if(conditions != null)
		{
			for (int i = 0; i < conditions.Length; i++)
			{
				conditions[i].Load(section);
			}
		}

	}

	/// <summary>
	/// With no conditions this returns true at once. When sticks is set, the first success is
	/// latched in complete, so later calls skip the conditions even if they stop holding.
	/// </summary>
	public bool IsComplete(Model model)
	{
		if (complete)
			return true;

		if (conditions != null)
		{
			for (int i = 0; i < conditions.Length; i++)
			{
				if (!conditions[i].IsComplete(model))
					return false;
			}
		}
		if (sticks)
			complete = true;

		return true;
	}
	public override string ToString()
	{
		return id;
	}

	/// <summary>
	/// changed starts false and each condition may set it through ref; the loop stops at the first
	/// condition reporting inserts.
	/// </summary>
	internal bool HasInserts(out bool changed)
	{
		changed = false;
		if (conditions != null)
		{
			for (int i = 0; i < conditions.Length; i++)
			{
				if (conditions[i].HasInserts(ref changed))
					return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Collects text inserts from all conditions in order into one array.
	/// </summary>
	internal string[] GetInserts(Model model)
	{
		List<string> list = new List<string>();
		for (int i = 0; i < conditions.Length; i++)
		{
			conditions[i].AddInserts(list, model);
		}

		return list.ToArray();
	}
	public void SetModInfo(ModInfo modInfo)
	{
	}
	internal Objective Clone()
	{
		return Newtonsoft.Json.JsonConvert.DeserializeObject<Objective>(Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None, Model.SETTINGS));
	}
}
