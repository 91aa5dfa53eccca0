/*
 * Keeps a set of recent guest visit records and uses it to work out what percentage of them
 * visited a given object. The class is itself the HashSet of ViewData, with two indexes alongside
 * it: byTickBucket for expiring records and byTank for counting by visited uid. sum mirrors the
 * number of records. Update drops old records when the tick bucket changes, and GetViewRate
 * reports the higher of the live percentage and the rate from prestigeList.
 */
using System.Collections.Generic;
using UnityEngine;

public class ViewRateManager : HashSet<ViewData>
{
	private Model model;
	/// <summary>
	/// Records grouped by the tick bucket they were stored in.
	/// </summary>
	private AutoDictionary<int, HashSet<ViewData>> byTickBucket = new AutoDictionary<int, HashSet<ViewData>>();
	/// <summary>
	/// Records grouped by each visited uid, used to count the views for one object.
	/// </summary>
	private AutoDictionary<int, HashSet<ViewData>> byTank = new AutoDictionary<int, HashSet<ViewData>>();
	private int lastTickBucket;
	private	int sum;

	internal void Init(Model model)
	{
		this.model = model;
		// Rebuilds the indexes and sum from the set's existing contents. lastTickBucket is read
		// from the clock so the next Update does not expire the current bucket.
		foreach (ViewData viewData in this)
		{
			Cache(viewData);
		}
		lastTickBucket = model.dateAndTimeData.GetTickBucket();
	}

	void Cache(ViewData vd)
	{
		sum++;
		byTickBucket[vd.tickBucket].Add(vd);
		foreach (int viewedUID in vd.viewedUIDs)
		{
			byTank[viewedUID].Add(vd);
		}
	}

	public void AddView(ObjectData guest)
	{
		// The moodlet name is kept as the leave reason, except that "None" and "fun" are stored as
		// null.
		string leaveReason = GuestData.nameByMoodlet[guest.guest.currentMoodlet];
		if (leaveReason == "None" || leaveReason == "fun")
		{
			leaveReason = null;
		}

		ViewData vd = new ViewData
		{
			tickBucket = model.dateAndTimeData.GetTickBucket(),
			viewedUIDs = guest.guest.attractionsVisitedUID,
			specIds = new HashSet<string>(guest.guest.seen.unique.Keys),
			leaveReason = leaveReason
		};
		AddViewData(vd);
	}

	void AddViewData(ViewData vd)
	{
		Add(vd);
		Cache(vd);
	}

	public void Update()
	{
		int currentTickBucket = model.dateAndTimeData.GetTickBucket();
		if (currentTickBucket != lastTickBucket)
		{
			// Records already filed under the bucket being entered are removed before any new ones
			// are added to it.
			RemoveDataAssociatedWithTickBucket(currentTickBucket);
			lastTickBucket = currentTickBucket;
		}
	}

	void RemoveDataAssociatedWithTickBucket(int tickBucket)
	{
		// Iterates over a copy because RemoveViewData removes from this same bucket set.
		foreach (ViewData vd in new List<ViewData>(byTickBucket[tickBucket]))
		{
			RemoveViewData(vd);
		}
	}

	void RemoveViewData(ViewData vd)
	{
		Remove(vd);
		sum--;
		byTickBucket[vd.tickBucket].Remove(vd);
		foreach (int viewedUID in vd.viewedUIDs)
		{
			byTank[viewedUID].Remove(vd);
			// Empty uid entries are deleted, which is what makes the ContainsKey check in
			// GetViewRate return false.
			if (byTank[viewedUID].Count == 0)
			{
				byTank.Remove(viewedUID);
			}
		}
	}

	public int GetViewRate(ObjectData o)
	{
		int liveRate;
		if (!byTank.ContainsKey(o.uid) || sum == 0)
		{
			liveRate = 0;
		}
		else
		{
			// For example, 6 of 40 records visiting this object gives 15.
			liveRate = Mathf.RoundToInt(100 * byTank[o.uid].Count / (float)sum);
		}
		int saveRate = model.playerData.prestigeList.GetCurrentViewRate(o);
		return Mathf.Max(liveRate, saveRate);
	}
}

public class ViewData
{
	public int tickBucket;
	public HashSet<int> viewedUIDs;
	public HashSet<string> specIds;
	public string leaveReason;
}
