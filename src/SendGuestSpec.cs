/*
 * Gives an object a component that lures guests and then sends visitors off in a set direction.
 * SendGuestSpec holds the tuning values and makes the data component; SendGuestData registers
 * event handlers with its object and reads its tuning from the spec during registration. Both
 * sides describe the floor-arrow sticker the same way, through the spec.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class SendGuestData : ObjectDataChild {

	SendGuestSpec spec;

	public override void RegisterCallbacks () {
		o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
		o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);
		spec = o.GetSpec().sendGuest;
	}

	/// <summary>
	/// Accepts only objects that are guests and for which IsNoOtherMoodletIssue holds with the fun
	/// moodlet.
	/// </summary>
	bool IsAttractedByMe(ObjectData other) {
		return (other.guest != null && other.guest.IsNoOtherMoodletIssue(GuestData.Moodlet.fun));
	}

	void AttractionViewedBy(ObjectData other) {
		if(other.guest != null) other.guest.attractionsVisitedUID.Add(o.uid);
		// critter should move on now
		if (other.free != null && other.free.move != null) {
			// Adds the object's facing to sendAngle and wraps it into 0 to 359: facing 300 plus
			// sendAngle 90 gives 30.
			int angle = Utility.Mod(o.Get<int>(Events.GetAngle) + spec.sendAngle, 360);
			// Searches up to maxSendDistance in that direction for a coordinate that is not
			// blocked, starting from the visitor's own position and height.
			CoordHeight coordHeight = Coord.GetNotBlockedCoordInDirection(o.model, new CoordHeight(other.Get<Coord>(Events.GetPositionCoord), other.Get<int>(Events.GetPositionHeight)), angle, spec.maxSendDistance, false);
			CoordAccess c = new CoordAccess(coordHeight.coord, angle, coordHeight.height);
			other.free.move.PathfindTo(new MoveData.Pathfind(c, PathFinding.Parameters.moveNoBiomeDamage, spec.sendStrength));
		}
	}

	List<StickerData> GetStickers() {
		return spec.GetStickers(o.model);
	}
}

public class SendGuestSpec : AbstractObjectSpec {

	ObjectSpec spec;

	public int sendAngle;
	public int maxSendDistance;
	public int sendStrength;

	public override void Load(ObjectSpec spec) {
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
		this.spec = spec;
	}

	public override void CreateData(ObjectData o) {
		// Adds data only when none exists, so calling this again keeps the existing component.
		if(o.sendGuest == null) o.sendGuest = new SendGuestData();
	}

	public List<StickerData> GetStickers(Model m) {
		List<StickerData> list = new List<StickerData>();
		// When the attraction allows only one visit, a suffix saying so is added to the sticker
		// text.
		bool attraction = spec.attraction != null && spec.attraction.limit1Visit;
		list.Add(new StickerData("sendGuest", maxSendDistance, SS.Get("floorArrowSticker", maxSendDistance) + (attraction ? SS.Get("floorArrowLimit1VisitAddOn") : string.Empty), 1));
		return list;
	}
}
