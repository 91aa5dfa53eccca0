/*
 * Makes equipment attract guests once the player's rank plus one reaches the dislike rank. A
 * percentage chance lets a guest ignore it instead, and it is then recorded as visited. A guest
 * who views it gets SetViewing(60) and is told which equipment it saw.
 */
using Newtonsoft.Json;
using UnityEngine;

public class UglyEquipmentData : ObjectDataChild
{
	public override void RegisterCallbacks() {
		o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
	}

	private bool IsAttractedByMe(ObjectData guestObject) {
		if(guestObject.HasSpec("guest") && o.model.playerData.resources.rankNumber + 1 >= o.model.gameParameters.GetGuestsDislikeEquipmentRank()) {
			if(o.model.RandomRange(0, 100) < o.model.gameParameters.GetGuestIgnoreEquipmentChance()) {
				guestObject.guest.attractionsVisitedUID.Add(o.uid);
				return false;
			}
			return true;
		}
		return false;
	}

	private void AttractionViewedBy(ObjectData viewingObject) {
		viewingObject.guest.SetViewing(60);
		viewingObject.guest.ViewedEquipment(o);
	}
}
