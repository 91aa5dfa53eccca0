/*
 * Turns an object's stats, plus those of anything hosted on it, into point values and an estimated
 * daily income. It grants points to viewing guests and decides whether guests are attracted.
 * Prestige is kept out of cachedPointValues and tracked by a flag instead. Viewers are counted as
 * fractional sums per day, and the larger of today's and yesterday's counts, floored, scales the
 * estimated income. Other components can veto attraction through the OtherAttractedChecks chain.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class PointGeneratorData : ObjectDataChild
{
    /// <summary>
    /// Both counts sum view percentages, so a guest who sees half a talk adds 0.5.
    /// </summary>
    public float nViewersYesterday;
    public float nViewersToday;
    
    PointGeneratorSpec spec;

    private PointValueSet cachedPointValues;

    private PointValueSet cachedPointIncome;

    /// <summary>
    /// Set when the computed value has prestige, which is then removed from cachedPointValues. It
    /// keeps a prestige-only object attractive and viewable.
    /// </summary>
    private bool generatingPrestige;

    /// <summary>
    /// Not saved; subscribers such as the podium add their checks again in Init.
    /// </summary>
    [JsonIgnore]
    public Func<ObjectData, bool> OtherAttractedChecks;

    public override void RegisterCallbacks()
    {
        o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
        o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
        o.RegisterDo(this, Events.NewDay, NewDay);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMeOrChild, ObjectAttachedToMeOrChild);
        o.RegisterDo<ObjectData>(this, Events.ObjectDetachedFromMeOrChild, ObjectDetachedFromMeOrChild);
        o.RegisterDo(this, Events.PostInit, PostInit);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.SystemUpdated, SystemUpdated);
        o.RegisterGet(this, Events.GetStickers, GetStickers);

        spec = o.GetSpec().pointGenerator;
    }

    private void PostInit()
    {
        UpdatePointValue();
    }

    private void AddedToGameWorld()
    {
        UpdatePointValue();
    }

    private bool IsAttractedByMe(ObjectData o)
    {
        if (o.guest != null
            && o.guest.IsNoOtherMoodletIssue(GuestData.Moodlet.fun)
            && (!cachedPointValues.IsZero() || generatingPrestige))
        {
            if(OtherAttractedChecks != null)
            {
                // Each delegate is invoked on its own, because invoking a multicast Func returns
                // only the last result. Every check must pass.
                foreach(var check in OtherAttractedChecks.GetInvocationList())
                {
                    if(!((Func<ObjectData, bool>)check).Invoke(o))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        return false;
    }
    
    private void AttractionViewedBy(ObjectData viewingObject)
    {
        if(!cachedPointValues.IsZero() || generatingPrestige)
        {
            PointValueSet pvs = cachedPointIncome.Clone();
            float viewPercentage = o.GetWithDefault(Events.GetViewPercentage, 1f);
            // Income is scaled by how much of the attraction is left to see, defaulting to 1.
            pvs *= viewPercentage;
            viewingObject.Do(Events.ViewedPointGenerator, o, pvs);
            pvs.AddRemainder(o.model);
            int viewPeriod = Parameters.values.minViewPeriod;
            if (!pvs.IsZero())
            {
                int defViewPeriod = o.Get<int>(Events.GetViewPeriod);
                
                // A zero period, such as a podium with no talk running, falls back to
                // minViewPeriod plus round(sum^viewPeriodPower × viewPeriodMultiplier).
                if(defViewPeriod == 0)
                {
                    viewPeriod += Mathf.RoundToInt(Mathf.Pow(pvs.Sum(), Parameters.values.viewPeriodPower) *
                        Parameters.values.viewPeriodMultiplier);
                }
                else
                {
                    viewPeriod += defViewPeriod;
                }
                o.model.playerData.resources.ChangePointsAt(pvs, viewingObject.Get<Vector3>(Events.GetPosition), 0, viewPeriod);
            }
            viewingObject.guest.SetViewing(viewPeriod);
            viewingObject.Do(Events.SetAnimation, AnimationData.Create("viewing"));

            nViewersToday += viewPercentage;
            // The estimate is raised at once when today beats yesterday, but lowered only at
            // NewDay.
            if(nViewersToday > nViewersYesterday)
            {
                o.model.playerData.resources.UpdateEstimatedPointIncome(o, Mathf.FloorToInt(nViewersToday) * cachedPointIncome);
            }
        }
    }

    private void NewDay()
    {
        if(o.hosting != null && o.hosting.hostObject != null)
        {
            // We are on another object, so do nothing on day new, we also don't want to update the point value right now
            // Our point value will get updated when that other object does something which will cause the daily estimated points to update
            return;
        }
        
        // At day change, a drop in viewers lowers the estimate before today's count becomes
        // yesterday's.
        if(nViewersYesterday > nViewersToday)
        {
            o.model.playerData.resources.UpdateEstimatedPointIncome(o, Mathf.FloorToInt(nViewersToday) * cachedPointIncome);
        }
        nViewersYesterday = nViewersToday;
        nViewersToday = 0;
    }

    internal PointValueSet GetPointSums()
    {
        return cachedPointValues;
    }

    private void SystemUpdated()
    {
        if(o.hosting != null && o.hosting.hostObject != null)
        {
            // This pointgen belongs to an object on an animal. We want the animal to handle the points, as otherwise
            // we can have duplication of the value (because someone could be viewing the animal and this thing).
            return;
        }
        UpdatePointValue();
    }

    private void ObjectAttachedToMeOrChild(ObjectData child)
    {
        UpdatePointValue();
    }

    private void ObjectDetachedFromMeOrChild(ObjectData child)
    {
        UpdatePointValue();
    }

	/// <summary>
	/// Recomputes the values and estimated income. For example, 3.6 viewers today and 2 yesterday
	/// give floor(3.6) = 3 times the per-view income, less whatever consumesPoints subtracts.
	/// </summary>
	public void UpdatePointValue(bool dontUpdateIncome = false)
	{
		cachedPointValues = GetCurrentPointValue();
		if (cachedPointValues[PointType.Prestige] > 0)
		{
			cachedPointValues[PointType.Prestige] = 0;
			generatingPrestige = true;
		}
		else
		{
			generatingPrestige = false;
		}
        // With dontUpdateIncome set, the previous per-view income is kept unless none exists yet.
        if(!dontUpdateIncome || cachedPointIncome == null)
        {
            cachedPointIncome = cachedPointValues.Clone();
            cachedPointIncome.DownScale();
        }
        PointValueSet income = Mathf.FloorToInt(Mathf.Max(nViewersToday, nViewersYesterday)) * cachedPointIncome;
        if(o.consumesPoints != null)
        {
            o.consumesPoints.SubtractPoints(ref income);
        }
        o.model.playerData.resources.UpdateEstimatedPointIncome(o, income);
    }

    /// <summary>
    /// Sums the object's own adjusted stats, each hosted child, and an optional extra object or
    /// spec. The extras let callers preview a value without attaching anything.
    /// </summary>
    private PointValueSet GetCurrentPointValue(ObjectData addObject = null, ObjectSpec addSpec = null)
    {
        PointValueSet pvs = new PointValueSet();
        AnimalStats animalData = o.Get<AnimalStats>(Events.GetAnimalStats);
        if (animalData != null)
        {
            animalData.AddAdjustedPoints(pvs, o);
        }
        if(o.hosting != null)
        {
            var objectsOnUs = o.hosting.GetObjectsHostedOnMe();
            if (objectsOnUs != null)
            {
                foreach (ObjectData child in objectsOnUs)
                {
                    AddPoints(ref pvs, child);
                }
            }
        }
        if (addObject != null)
        {
            AddPoints(ref pvs, addObject);
        }
        if (addSpec != null)
        {
            addSpec.Get<AnimalStats>(Events.GetAnimalStats)?.AddAdjustedPoints(pvs, null);
        }

        return pvs;
    }

    private static void AddPoints(ref PointValueSet pvs, ObjectData obj)
    {
        AnimalStats animalData = obj.Get<AnimalStats>(Events.GetAnimalStats);
        if (animalData != null) {
            animalData.AddAdjustedPoints(pvs, obj);
        }
    }

    internal PointValueSet GetPointSumsWithAddition(ObjectData addObject)
    {
        return GetCurrentPointValue(addObject, null);
    }

    internal PointValueSet GetPointSumsWithAddition(ObjectSpec addSpec)
    {
        return GetCurrentPointValue(null, addSpec);
    }


    private void RemovedFromGameWorld()
    {
        o.model.playerData.resources.RemovePointGenerator(o);
    }

    private List<StickerData> GetStickers()
    {
        // Only nonzero ecology and science get stickers; prestige never does.
        if(spec.noPointStickers)
        {
            return null;
        }

        List<StickerData> sds = new List<StickerData>();

        int ecology = Mathf.RoundToInt(cachedPointValues[PointType.Ecology]);
        if(ecology != 0)
        {
            sds.Add(new StickerData("ecology", ecology.ToString(), SS.Get("pointSticker", SS.Get("ecology"), "ecology"), 1));
        }

        int science = Mathf.RoundToInt(cachedPointValues[PointType.Science]);
        if(science != 0)
        {
            sds.Add(new StickerData("science", science.ToString(), SS.Get("pointSticker", SS.Get("science"), "science"), 2));
        }

        return sds;
    }
}
