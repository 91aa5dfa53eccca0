/*
 * Holds the per-type hosting rules read from spec data and decides whether objects of this type
 * may sit on, or connect beside, a given parent. Load merges the hostedOnAdvanced entries into
 * hostedOn and records each tag's required map character; CreateData gives each object a
 * HostingData. CanBeHostedOn runs its checks in a fixed order: the parent must host at all, the
 * cell must be free, the parent's extra checks must pass, the cell must not carry the blocking
 * character, and no dontHost tag may match; tag matching comes last. A failed check may fill
 * whyInvalid with a localized message.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;

public class HostingSpec : AbstractObjectSpec {
	
		
	/// <summary>
	/// Tags this type offers as a host, matched against a child's hostedOn, buildOver or
	/// hostedAdjacent.
	/// </summary>
	public HashSet<string> hostTags;
	public HashSet<string> dontHost;
	public HashSet<string> hostedOn;
	/// <summary>
	/// Parent map cells with this character refuse hosted children.
	/// </summary>
	public char hostingBlockingChar;
	/// <summary>
	/// Fallback tags, tried only when hostedOn matches none of the parent's tags.
	/// </summary>
	public HashSet<string> buildOver;

	public HostedOn[] hostedOnAdvanced;
	
	/// <summary>
	/// Non-null marks the type as externally hosted, which gives it a pump range of 1 and the
	/// connect handlers.
	/// </summary>
	public HashSet<string> hostedAdjacent;
	public bool hostedAdjacentToFloor;

	public bool hostedOnTop;
	public bool hostedOnWater;

	public int limitPerHost;

	public bool passAnimationToChildren;
	public bool childrenCanAffectAnimation;
	public bool childrenCanAffectPatternTextures;
	public bool childrenCanHideMeshes;
	public Dictionary<int, int> childLayerConverter;

	public bool showChildObjectsInGridEvenWhenHosted;

	/// <summary>
	/// Maps a hostedOnAdvanced tag to the map character the child's cell on the parent must carry.
	/// </summary>
	private Dictionary<string, char> requiredChars = new Dictionary<string, char>();

	public class HostedOn {
		public string tag;
		public char mapChar;
		public bool faceOpenTile;
	}

	public override void Load (ObjectSpec spec)
	{
		// Data interface

		if (IsExternallyHosted()) {
			spec.RegisterGet(this, EventsSpec.GetPumpRange, GetPumpRange);
			spec.RegisterGet<ObjectData, bool>(this, EventsSpec.CanConnectTo, CanConnectTo);
		}

		if (hostedOnAdvanced != null) {
			if (hostedOn == null) {
				hostedOn = new HashSet<string>();
			}
			for (int i = 0; i < hostedOnAdvanced.Length; i++) {
				hostedOn.Add(hostedOnAdvanced[i].tag);
				// If two entries share a tag, the later entry's character replaces the earlier
				// one.
				requiredChars[hostedOnAdvanced[i].tag] = hostedOnAdvanced[i].mapChar;
			}
		}

		this.spec = spec;
	}

	public override void CreateData(ObjectData o) 
	{
		if (o.hosting == null) {
			o.hosting = new HostingData();
		}
	}

	/// <summary>
	/// The owning spec, set at the end of Load. Its tags feed CheckDontHost, and it is the spec
	/// passed to OtherHostingChecks.
	/// </summary>
	ObjectSpec spec;

	public bool CanBeHostedOn(ObjectData parent, Coord globalCoord) 
	{
		string whyInvalid = string.Empty;
		return CanBeHostedOn(parent, null, globalCoord, ref whyInvalid);
	}

	/// <summary>
	/// A null globalCoord skips every position-based test. Offsets are the global coordinate minus
	/// the parent's position.
	/// </summary>
	public bool CanBeHostedOn(ObjectData parent, ObjectData child, Coord globalCoord, ref string whyInvalid)
	{
		if (parent.GetSpec().hosting == null || parent.GetSpec().hosting.hostTags == null || 
			(globalCoord != null && parent.hosting.IsOccupied(globalCoord - parent.Get<Coord>(Events.GetPositionCoord), false))) {
			return false;
		}
		if (parent.hosting.OtherHostingChecks != null) {
			foreach (Func<ObjectSpec, ObjectData, Coord, string> check in parent.hosting.OtherHostingChecks.GetInvocationList()) {
				string invalidMsg = check(spec, child, (globalCoord != null ? (globalCoord - parent.Get<Coord>(Events.GetPositionCoord)) : null));
				if (invalidMsg != null) {
					whyInvalid = invalidMsg;
					return false;
				}
			}
		}
		if (globalCoord != null && parent.GetSpec().map.IsCoord((globalCoord - parent.Get<Coord>(Events.GetPositionCoord)).Rotate(-parent.Get<int>(Events.GetAngle)), hostingBlockingChar)) {
			return false;
		}

		if (CheckDontHost(parent, ref whyInvalid)) return false;

		var intersect = parent.GetSpec().hosting.hostTags.Intersect(hostedOn);
		// Building over is not allowed onto another instance of the same spec.
		if (intersect.Count() == 0 && buildOver != null
			// can't build over self
			&& parent.GetSpec() != spec
			) 
		{
			intersect = parent.GetSpec().hosting.hostTags.Intersect(buildOver);
		}

		// Only the first matching tag decides. A tag with no required character accepts the
		// placement, and one with a character accepts only if the cell carries it.
		foreach (string tag in intersect) {
			char requiredChar;
			return !requiredChars.TryGetValue(tag, out requiredChar) || (globalCoord == null || parent.map.IsCoordAnyOfTheseCodes(globalCoord - parent.Get<Coord>(Events.GetPositionCoord), requiredChar));
		}
		
		// Builds the key from the sorted tags: hostedOn {"table","floor"} gives
		// notificationNeedsHostingOn_floor_table. It becomes the reason only if the string table
		// holds that key.
		if (hostedOn!=null && hostedOn.Count>0) {
			StringBuilder builder=new StringBuilder();
			builder.Append ("notificationNeedsHostingOn");
			foreach (string s in hostedOn.OrderBy (s=>s)) {
				builder.Append("_");
				builder.Append(s);
			}
			string res;
			if (SS.TryGet(builder.ToString(),out res)) {
				whyInvalid=res;
			}
		}

		return false;
	}

	bool CheckDontHost(ObjectData parent, ref string whyInvalid)
	{
		// Returns true when any of this type's tags appears in the parent's dontHost, and sets the
		// reason from cannotHost_ plus that tag when that string exists.
		if (parent.GetSpec().hosting.dontHost != null && spec.tags != null) {
			foreach (string dontHostTag in parent.GetSpec().hosting.dontHost) {
				foreach (string tag in spec.tags) {	
					if (dontHostTag == tag) {
						if (SS.TryGet("cannotHost_" + tag, out string reason)) {
							whyInvalid = reason;
						}
						return true;
					}
				}
			}
		}
		return false;
	}

	internal bool CanBeHostedOnFloor() {
		return hostedOn.Contains("floor");
	}

	internal bool CanBeHostedAdjacent(ObjectData parent, ObjectData child, Coord globalCoord, ref string whyInvalid)
	{
		// Floor-adjacent types are valid only when there is no parent object at all.
		if (hostedAdjacentToFloor) {
			return parent == null;
		}
		if (parent.GetSpec().hosting == null || parent.GetSpec().hosting.hostTags == null) {
			return false;
		}
		if (parent.hosting.OtherHostingChecks != null) {
			foreach (Func<ObjectSpec, ObjectData, Coord, string> check in parent.hosting.OtherHostingChecks.GetInvocationList()) {
				// Extra checks get a null offset here, because adjacent hosting has no cell on the
				// parent.
				string invalidMsg = check(spec, child, null);
				if (invalidMsg != null) {
					whyInvalid = invalidMsg;
					return false;
				}
			}
		}
		if (globalCoord != null && parent.GetSpec().map.IsCoord((globalCoord - parent.Get<Coord>(Events.GetPositionCoord)).Rotate(-parent.Get<int>(Events.GetAngle)), hostingBlockingChar)) {
			return false;
		}
		
		if (CheckDontHost(parent, ref whyInvalid)) return false;

		if (parent.GetSpec().hosting != null && parent.GetSpec().hosting.hostTags != null && parent.GetSpec().hosting.hostTags.Overlaps(hostedAdjacent)) {
			return true;
		}

		if (hostedAdjacent!=null && hostedAdjacent.Count>0) {
			StringBuilder builder=new StringBuilder();
			builder.Append ("notificationNeedsHostingOn");
			foreach (string s in hostedAdjacent.OrderBy (s=>s)) {
				builder.Append("_");
				builder.Append(s);
			}
			string res;
			if (SS.TryGet(builder.ToString(),out res)) {
				whyInvalid=res;
			}
		}
		return false;
	}

	public int GetPumpRange() {
		return hostedAdjacent != null ? 1 : 0;
	}

	public bool CanConnectTo(ObjectData other) {
		return other.GetSpec().hosting != null && other.GetSpec().hosting.hostTags != null && Utility.ContainsOneOf(other.GetSpec().hosting.hostTags, hostedAdjacent);
	}

	public bool IsExternallyHosted() {
		return hostedAdjacent != null;
	}

	/// <summary>
	/// Tag-only test with no coordinates, occupancy or extra checks; unlike CanBeHostedOn, the
	/// buildOver fallback applies even when the parent has the same spec.
	/// </summary>
	internal bool CanBeHostedOnAtAll(ObjectData parent)
	{
		if (parent.GetSpec().hosting == null || parent.GetSpec().hosting.hostTags == null) {
			return false;
		}
		var intersect = parent.GetSpec().hosting.hostTags.Intersect(hostedOn);
		if (intersect.Count() == 0 && buildOver != null) {
			intersect = parent.GetSpec().hosting.hostTags.Intersect(buildOver);
		}
		return intersect.Count() > 0;
	}

	/// <summary>
	/// Follows hostObject links until one is null and returns the last object; an object without
	/// hosting data is its own top host.
	/// </summary>
	public static ObjectData GetTopHostOf(ObjectData o) {
		if (o.hosting == null) {
			return o;
		}
		ObjectData top = o;
		while (top.hosting.hostObject != null) {
			top = top.hosting.hostObject;
		}
		return top;
	}
}
