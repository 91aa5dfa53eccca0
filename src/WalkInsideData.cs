/*
 * Runs the visit to a walk-in facility: a guest walks into the object, stays for the spec's
 * insideTime, turns around, walks back out and is put back where they started. AttractionViewedBy
 * starts a visit by setting timer to 0, and Update advances the timer with the game speed each
 * tick and picks the phase from it. The saved fields allow a visit to resume after loading,
 * because Load recomputes the unsaved cached values from them. While personUID is nonzero, the
 * object attracts no other guest.
 */
using UnityEngine;
using System.Collections.Generic;

public class WalkInsideData : ObjectDataChild {
	//SAVE
	public int personUID;
	/// <summary>
	/// -1 means idle; any other value counts game ticks since the visit began.
	/// </summary>
	public int timer = -1;
	public int price;

	public Coord originalPosition;
	public int originalAngle;

	public bool beingCleaned;
	public bool resetMoodlet;
	public bool spun180;

	private WalkInsideSpec spec;

	//do not save
	private ObjectData person;
	private Coord rotatedWalkToCoord;
	private float speed;
	/// <summary>
	/// Ticks needed to walk between the guest's start point and the walk-to coordinate, rounded to
	/// a whole number.
	/// </summary>
	private float walkPeriod;

	public override void RegisterCallbacks() {
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterDo(this, Events.Load, Load);
		o.OnUpdate += Update;
		o.model.AddUpdateObject(o);

		o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
		o.RegisterDo<bool>(this, Events.BeingCleaned, BeingCleaned);

		o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);

		spec = o.GetSpec().walkInside;
	}

	private void AddedToGameWorld() {
		CacheWalkToCoord();
	}

	/// <summary>
	/// The walk-to coordinate is cached before the person because CachePerson derives walkPeriod
	/// from it.
	/// </summary>
	private void Load () {
		if (o.inGameWorld) {
			CacheWalkToCoord();
		}
		if (personUID != 0) {
			CachePerson();
		}
	}

	private void CacheWalkToCoord() {
		// The spec's walkToCoord is relative to the object, so it is rotated by the object's angle
		// and added to its position.
		rotatedWalkToCoord = o.Get<Coord>(Events.GetPositionCoord) + spec.walkToCoord.Rotate(o.Get<int>(Events.GetAngle));
	}

	private void CachePerson() {
		person = o.model.GetObjectByUID(personUID);

		if (person != null) {
			speed = person.GetSpec().free.move.speed;
			// For example, a distance of 5 at speed 0.5 gives a walkPeriod of 10.
			walkPeriod = Mathf.RoundToInt((rotatedWalkToCoord.ToVector() - originalPosition.ToVector()).magnitude / speed);
		} else {
			// If the guest no longer exists, the slot is freed.
			personUID = 0;
		}
	}

	private void Update() {
		// With walkPeriod 10 and insideTime 50, the guest walks in from tick 1 to 9, the moodlet
		// resets at 10, the walk out runs from 60 to 69, and Leave runs at 70. The leave check
		// must come before the walk-out check, because both ranges overlap once the timer reaches
		// the end.
		if (personUID != 0 && timer != -1) {
			timer += ModelThread.GetGameSpeed();

			if (timer > 0 && timer < walkPeriod) {
				WalkIn(timer / walkPeriod);
			} else if (timer >= spec.insideTime + walkPeriod * 2) {
				Leave();
			} else if (timer >= spec.insideTime + walkPeriod) {
				if (!spun180) {
					person.free.SetAngle(Utility.Mod(originalAngle + 180, 360));
					o.Do(Events.SetAnimation, AnimationData.Create("open").Speed(2.5f).Cycles(1).ForwardAndReverse().PauseOnCycle(1.6f));
					o.Do(Events.PlaySound, "finish");
					spun180 = true;
				}

				// At timer 65 in the example above, |65 - 70| / 10 = 0.5, so the guest moves back
				// from the walk-to point toward the start.
				WalkIn(Mathf.Abs((timer - (spec.insideTime + walkPeriod * 2)) / walkPeriod));
			} else if (timer >= walkPeriod && !resetMoodlet) {
				person.guest.ResetMoodlet(spec.fixesMoodlet);
				if (spec.prestige > 0) {
					person.guest.AddThought(spec.prestige, SS.Get("unique", SS.Get(o.specId)), "Facility", o.GetCountsAsSpec().GetModifiedId());
				}
				person.Do(Events.SetAnimation, AnimationData.Create("static"));
				resetMoodlet = true;
			}
		}
	}

	private void WalkIn(float t) {
		person.Do(Events.SetAnimation, AnimationData.Create("move").Speed(speed).IsMovement());

		Vector3 position = Vector3.Lerp(originalPosition.ToVector(), rotatedWalkToCoord.ToVector(), t);
		person.free.SetPosition(position);
	}

	private bool IsAttractedByMe(ObjectData viewingObject) {
		// A guest is attracted only while the object is free and not being cleaned, the spec fixes
		// some moodlet that is an issue for that guest, and the guest carries no guestUseItem.
		return !beingCleaned && personUID == 0 && viewingObject.HasSpec("guest") && spec.fixesMoodlet != GuestData.Moodlet.None && viewingObject.guest.IsMoodletIssue(spec.fixesMoodlet) && !ItemData.DoesHostHaveItemOfClass(viewingObject, "guestUseItem");
	}

	private void AttractionViewedBy(ObjectData viewingObject) {
		// A second viewer is ignored while a visit is in progress.
		if (personUID != 0) {
			return;
		}

		timer = 0; //Starts the process
		resetMoodlet = false;
		spun180 = false;
		o.Do(Events.SetAnimation, AnimationData.Create("open").Speed(2.5f).Cycles(1).ForwardAndReverse().PauseOnCycle(1.6f));

		originalPosition = viewingObject.Get<Coord>(Events.GetPositionCoord);
		originalAngle = viewingObject.Get<int>(Events.GetAngle);
		personUID = viewingObject.uid;
		// CachePerson uses the walk-to coordinate cached when the object was added to the world.
		CachePerson();

		viewingObject.Do(Events.AttachToHost, o);
		viewingObject.free.move.LiftOutOfWalkSpaceTemporarily();
	}

	private void Leave() {
		timer = -1;
		resetMoodlet = false;
		spun180 = false;

		person.hosting.DetachFromHost();

		// The guest is put back exactly where they were standing when the visit started.
		person.free.SetPosition(originalPosition.ToVector());

		person = null;
		personUID = 0;
		originalPosition = null;
		originalAngle = 0;
	}

	private void RemovedFromGameWorld() {
		// An active visit is ended normally; a person recorded while the timer is idle is simply
		// cleared.
		if (personUID != 0 && timer != -1) {
			Leave();

		} else if (personUID != 0) {
			person = null;
			personUID = 0;
			originalPosition = null;
			originalAngle = 0;
		}
	}

	private void BeingCleaned(bool v) {
		beingCleaned = v;
	}

	private List<StickerData> GetStickers() {
		return spec.GetStickers(o.model);
	}
}
