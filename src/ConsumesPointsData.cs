/*
 * Makes an object spend points of one type every few ticks, and marks it broken down when the
 * player's stock of that type is too low. The spec supplies the point type, the spend period and
 * the point set to change. Update is hooked up only while equipment breakdown is enabled.
 * consumesPointOnTick is the absolute tick of the next attempt; it is set on creation, on arrival
 * from a message, and after every attempt, paid or not. Each change of brokenDown notifies the
 * host through HostUpdated.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;

public class ConsumesPointsData : ObjectDataChild
{
	private ConsumesPointsSpec spec;
	private bool brokenDown = false;
	
	/// <summary>
	/// Public, so it is saved with the object through Newtonsoft's default field serialization.
	/// </summary>
	public int consumesPointOnTick;

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Create, Create);
    	o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);
	    o.RegisterGet<bool>(this, Events.IsBrokenDown, IsBrokenDown);
		
		spec = o.GetSpec().consumesPoints;

	    if (!ChemistrySpec.IsEquipmentBreakdownDisabled())
	    {
	        o.OnUpdate += Update;
	        o.model.AddUpdateObject(o);
	    }
	    else
	    {
	        // With breakdown disabled no update is registered, so the object never breaks down.
	        brokenDown = false;
	    }
	}

	
	private void Create()
	{
		SetTicksToConsumesPoint();
	}
	
	private void AddedToGameWorld()
	{
		if (o.isFromMessage)
		{
			SetTicksToConsumesPoint();
		}
	}
	
	private void Update()
	{
		// Waits until the due tick and until the object is in the world and has a host unless it
		// can sit on the floor. For example, at tick 1000 with period 30 the next attempt is at
		// 1030.
		if (!o.inGameWorld || consumesPointOnTick > o.model.tickNumber || (!o.hosting.CanBeHostedOnFloor() && o.hosting.hostObject == null))
		{
			return;
		}
	
		// The stock must be strictly above the configured minimum for a spend to happen.
		if (o.model.playerData.resources.points[spec.pointType] > Parameters.values.minPointValueForConsumesPoints)
		{
			// The spend is shown at the object's position, plus the map cell for the spec's
			// position code at the current angle, plus the spec's height add-on.
			o.model.playerData.resources.ChangePointsAt(spec.pvs, o.Get<Vector3>(Events.GetPosition) + (o.GetSpec().map.GetFirstCoord(spec.codeOfPointConsumptionPosition, o.Get<int>(Events.GetAngle), null)).ToVector() + new Vector3(0f, spec.pointConsumptionHeightAddOn, 0f), 0, spec.periodBetweenPointConsumption);
			SetTicksToConsumesPoint();
            if (brokenDown)
            {
                brokenDown = false;
                o.hosting.HostUpdated();
            }
		}
		else
		{
            if (!brokenDown)
            {
                brokenDown = true;
                o.hosting.HostUpdated();
            }
			// A broken-down object retries after a full period rather than on every tick.
			SetTicksToConsumesPoint();
		}
    }

	public bool IsBrokenDown()
	{
		return brokenDown;
	}

	private void SetTicksToConsumesPoint()
	{
		consumesPointOnTick = o.model.tickNumber + spec.periodBetweenPointConsumption;
	}

	
	private List<StickerData> GetStickers()
	{
        List<StickerData> list = new List<StickerData>();
	    if (!ChemistrySpec.IsEquipmentBreakdownDisabled())
	    {
            list.Add(new StickerData("consumes" + spec.pointType, spec.totalConsumePerDay.ToString().SetColor("FF614CFF"), SS.Get("consumes" + spec.pointTypeString + "PointsStickerObject", spec.totalConsumePerDay), 100, 0));
        }

		return list;
    }

	/// <summary>
	/// Subtracts the whole daily consumption from the given set in place, or nothing when breakdown
	/// is disabled.
	/// </summary>
	internal void SubtractPoints(ref PointValueSet pvs)
	{
	    if (!ChemistrySpec.IsEquipmentBreakdownDisabled())
	    {
	        pvs[spec.pointType] -= spec.totalConsumePerDay;
        }
    }
}
