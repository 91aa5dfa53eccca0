/*
 * Runtime side of an aquascaping object. RegisterCallbacks hooks the pick-up and delete checks,
 * Init, and getters for stats, stickers, requirement status and prestige chance onto the object's
 * events, then caches the spec. Stats and stickers come from the spec's shared AnimalStats. One
 * stored reason string answers both the pick-up check and the delete check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AquascapingData : ObjectDataChild
{
	private AquascapingSpec spec;

	private string cannotPickUpReason;

	public override void RegisterCallbacks()
	{
		o.PickUpChecks += PickUpCheck;
		o.DeleteChecks += DeleteChecks;
		o.RegisterDo(this, Events.Init, Init);
		o.RegisterGet(this, Events.GetAnimalStats, GetAnimalStats);
		o.RegisterGet(this, Events.GetStickers, GetStickers);
		o.RegisterGet(this, Events.IsAllRequirementsMet, IsAllRequirementsMet);
		o.RegisterGet(this, Events.PrestigeEnjoyChance, PrestigeEnjoyChance);
		spec = o.GetSpec().aquascaping;
	}

	public void SetCannotPickUpReason(string reasonString)
	{
		cannotPickUpReason = reasonString;
	}

	private string PickUpCheck()
	{
		return cannotPickUpReason;
	}

	private string DeleteChecks()
	{
		return cannotPickUpReason;
	}

	private void Init()
	{
		if (o.pointGenerator != null)
		{
			// Delegate.Combine appends IsAttractedByMe to any checks already present instead of
			// replacing them.
			o.pointGenerator.OtherAttractedChecks = (Func<ObjectData, bool>)Delegate.Combine(o.pointGenerator.OtherAttractedChecks, new Func<ObjectData, bool>(IsAttractedByMe));
		}
	}

	public List<StickerData> GetStickers()
	{
		return spec.stats.GetStickers(o, o.GetSpec());
	}

	private AnimalStats GetAnimalStats()
	{
		return spec.stats;
	}

	internal bool IsAllRequirementsMet()
	{
		return GetAnimalStats().IsAllRequirementsMet(o);
	}

	internal Vector3 GetInteractionPosition()
	{
		// Spec offset is rotated by the object's angle and added to the object's position, then
		// made relative to the host's position; it needs a host.
		return ((Vector3)spec.interactionPosition).Rotate(o.Get<int>(Events.GetAngle)) + o.Get<Vector3>(Events.GetPosition) - o.hosting.hostObject.Get<Vector3>(Events.GetPosition);
	}

	internal int GetInteractionAngle()
	{
		return o.Get<int>(Events.GetAngle) + spec.interactionAngle;
	}

	public int PrestigeEnjoyChance()
	{
		GetAnimalStats();
		// The count is the number of objects on the same host sharing this modified id, or 1
		// without a host.
		return PrestigeCalculator.GetPrestigeChance(GetEquivalentSize(), (o.hosting.hostObject == null) ? 1 : o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Count((ObjectData child) => child.GetModifiedId() == o.GetModifiedId()), false, true);
	}

	internal int GetEquivalentSize()
	{
		return spec.GetEquivalentSize();
	}

	private bool IsAttractedByMe(ObjectData attractedObject)
	{
		if (attractedObject == null || attractedObject.guest == null)
		{
			return false;
		}
		if (o.tank == null)
		{
			// Outside a tank, a guest is attracted only if it has not yet seen this kind of
			// object; in a tank, any guest is attracted.
			return !attractedObject.guest.seen.unique.ContainsKey(o.GetModifiedId());
		}
		return true;
	}
}
