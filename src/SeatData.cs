/*
 * Lets guests sit on any of several seats to reset a moodlet. Each seat index has matching entries
 * in timers, objectsUIDs, objects, resetMoodlet and originalPositions. IsAttractedByMe reserves a
 * random free seat, and AttractionViewedBy attaches the guest and starts its timer at 0. Update
 * then advances the timer by game speed: it blends the guest in over SitDuration, resets the
 * moodlet once, blends the guest out near sitTime and then stands them up. A reservation never
 * taken up counts down from -1 and is freed at -1200.
 */
using System.Collections.Generic;
using UnityEngine;

public class SeatData : ObjectDataChild {
    private SeatSpec spec;
    /// <summary>
    /// A timer of -1 or below means the seat is empty or only reserved. A timer of 0 or above
    /// counts sitting time.
    /// </summary>
    public int[] timers;
    public bool[] resetMoodlet;

    /// <summary>
    /// Zero means the seat is free. These uids are saved, and objects is rebuilt from them on Load.
    /// </summary>
    public int[] objectsUIDs;

    public Coord[] originalPositions;

    /// <summary>
    /// Length, in timer units, of both the sit-down and get-up blends.
    /// </summary>
    private const float SitDuration = 30;
    private Coord[] rotatedSeats;
    private Vector3[] rotatedSeatPositions;

    private ObjectData[] objects;

    public override void RegisterCallbacks () {
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.PostAssignToGameScene2, PostAssignToGameScene2);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.Load, Load);
		o.OnUpdate += Update;
		o.model.AddUpdateObject(o);

        // Attraction stuff
        o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
        o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
        o.RegisterGet<ObjectData, ICollection<CoordAccess>>(this, Events.GetAttractionCoordAngles, GetAttractionCoordAngles);
		o.RegisterGet(this, Events.GetAddToFaceAngle, GetAddToFaceAngle);
        o.RegisterGet(this, Events.GetStickers, GetStickers);
        this.spec = o.GetSpec().seat;
        }

    void Create() {
        // Every seat starts with its timer at -1, so it is not sitting.
        this.timers = new int[spec.seats.Length];
        for (int i = 0; i < timers.Length; i++) {
            this.timers[i] = -1;
        }
        this.resetMoodlet = new bool[spec.seats.Length];
        this.objectsUIDs = new int[spec.seats.Length];
        this.originalPositions = new Coord[spec.seats.Length];
    }

	void AddedToGameWorld() {
		CacheSeatPositions();
    }

    private void Init() {
        this.objects = new ObjectData[spec.seats.Length];
    }

    private void Load() {
        if (resetMoodlet == null)
            resetMoodlet = new bool[spec.seats.Length];
        if (o.inGameWorld) CacheSeatPositions();
        // Relinks occupants by uid and frees seats whose occupant no longer exists. This relies on
        // Init having already allocated objects.
        for (int i = 0; i < objectsUIDs.Length; i++) {
            objects[i] = o.model.GetObjectByUID(objectsUIDs[i]);
            if(objects[i] == null) objectsUIDs[i] = 0;
        }
    }

	void PostAssignToGameScene2() {
		for (int i = 0; i < objectsUIDs.Length; i++) {
			// Restores poses after loading with the same thresholds as Update, but without
			// advancing timers or resetting moodlets.
			if (objectsUIDs[i] != 0 && timers[i] > -1) {
				if (timers[i] > 0 && timers[i] < SitDuration)
					DoSit(i, timers[i] / SitDuration);
				else if (timers[i] >= spec.sitTime)
					GetUp(i);
				else if (timers[i] > spec.sitTime - SitDuration)
					DoSit(i, Mathf.Abs((timers[i] - spec.sitTime) % SitDuration / SitDuration));
				else if (timers[i] >= SitDuration)
					DoSit(i, 1);
			}
		}
	}

	void CacheSeatPositions() {
        rotatedSeats = new Coord[spec.seats.Length];
        rotatedSeatPositions = new Vector3[spec.seats.Length];

        // Seat coordinates and the seat offset are rotated by the object's angle. The stored
        // positions are relative to the object, and DoSit adds its position.
        var rotation = o.Get<int>(Events.GetAngle);
        for (int i = 0; i < timers.Length; i++) {
            rotatedSeats[i] = spec.seats[i].Rotate(rotation);
            rotatedSeatPositions[i] = rotatedSeats[i].ToVector() + Quaternion.Euler(0, rotation, 0) * spec.seatPositionOffset;
        }
    }
	
	void Update() {
        for (int i = 0; i < objectsUIDs.Length; i++) {
            if (objectsUIDs[i] != 0 && timers[i] > -1) {
                // Timers grow by the game speed on each update, so sitting lasts sitTime in game
                // time.
                timers[i] += ModelThread.GetGameSpeed();
                if (timers[i] > 0 && timers[i] < SitDuration) { 
                    DoSit(i, timers[i] / SitDuration);
                } else if (timers[i] >= spec.sitTime) {
					GetUp(i);
				} else if (timers[i] > spec.sitTime - SitDuration) {
					// This is the blend out. For example, with sitTime 300 and a timer of 271,
					// (271 − 300) % 30 is -29, giving a blend of about 0.97 that falls toward 0 as
					// the timer nears 300.
					DoSit(i, Mathf.Abs((timers[i] - spec.sitTime) % SitDuration / SitDuration));
				} else if (timers[i] >= SitDuration) {
					// The moodlet reset and the prestige thought happen once per sit, guarded by
					// resetMoodlet.
					if (objects[i] != null && !resetMoodlet[i]) {
						objects[i].guest.ResetMoodlet(spec.moodlet, spec.moodResetMultiplier);
						if (spec.prestige > 0) {
							objects[i].guest.AddThought(spec.prestige, SS.Get("unique", SS.Get(o.GetModifiedId())), "Facility", o.GetCountsAsSpec().GetModifiedId());
						}
						DoSit(i, 1);
						resetMoodlet[i] = true;
					}
                }
			} else if (objectsUIDs[i] != 0 && timers[i] <= -1) {
				// A reservation not taken up counts down from -1. At game speed 1 it is dropped
				// after about 1200 updates.
				timers[i] -= ModelThread.GetGameSpeed();
				if (timers[i] <= -1200) {
					objectsUIDs[i] = 0;
					objects[i] = null;
					timers[i] = -1;
					resetMoodlet[i] = false;
				}
			}
        }
    }

    private void DoSit(int i, float blend) {
		var seat = objects[i];
		if (seat != null) {
			// Moves the guest between its saved floor position and the seat with eased
			// interpolation, and blends the sit animation by the same amount.
			Vector3 result = Vector3.Lerp(originalPositions[i].ToVector(), o.Get<Vector3>(Events.GetPosition) + rotatedSeatPositions[i], GoEaseQuadratic.EaseInOut(blend));
			seat.free.SetPosition(result);
			seat.Do<AnimationData>(Events.SetAnimation, AnimationData.Create("static").ManualBlend(spec.sitAnimation, GoEaseQuadratic.EaseInOut(blend)));
        }
    }

    private bool IsAttractedByMe(ObjectData sitter) {
		// Reserving happens as a side effect of this query. A seat index takes the sitter's uid
		// before the broken-down check.
		return sitter.HasSpec("guest") && sitter.guest.IsMoodletIssue(spec.moodlet) && ReserveSeatPosition(sitter) >= 0 && !o.GetWithDefault(Events.IsBrokenDown, false);
    }

	private ICollection<CoordAccess> GetAttractionCoordAngles(ObjectData sitter) {
        var position = GetSeatPosition(sitter);
        var result = new List<CoordAccess>();
        if (position >= 0) {
            var seatPos = rotatedSeats[position] + o.Get<Coord>(Events.GetPositionCoord);
            // Keeps only the accessible coords that point at the sitter's reserved seat, in
            // shuffled order.
            foreach (CoordAccess coordAccess in o.map.CycleAccessibleCoords(o.attraction.GetAttractionChar(), !o.GetWithDefault<bool>(Events.GetAttractionIgnoreHeight, false))) {
                if (coordAccess.GetCoordAngle().GetPointsToCoord() == seatPos) {
                    result.Add(coordAccess);
                }
            }
			result.Shuffle(o.model.RandomRange);
			return result;
		} else {
            Debug.LogException(new System.Exception("Error: No seat reserved for this sitter"));
		}
        return result;
    }
	private void AttractionViewedBy(ObjectData sitter) {
		var position = GetSeatPosition(sitter);
		if (position < 0) return;
		// While broken down, the sitter's reservation is freed and the sitter does not sit.
		if (o.GetWithDefault(Events.IsBrokenDown, false)) {
			objectsUIDs[position] = 0;
			objects[position] = null;
			timers[position] = -1;
			return;
		}

        if (position >= 0) {
            sitter.Do(Events.AttachToHost, o);
            sitter.free.move.LiftOutOfWalkSpaceTemporarily();
            // Saves the floor position so that DoSit and GetUp can return the guest there.
            originalPositions[position] = sitter.Get<Coord>(Events.GetPositionCoord);
            timers[position] = 0;
        }
    }

	private int ReserveSeatPosition(ObjectData sitter) {
        var a = ListPool<int>.GetList();
        for (int i = 0; i < objectsUIDs.Length; i++) {
            a.Add(i);
        }
		// Seat indices are shuffled, so a random free seat is chosen.
		a.Shuffle(o.model.RandomRange);
		foreach (var index in a) {
            if (objectsUIDs[index] == 0) {
                objectsUIDs[index] = sitter.uid;
                objects[index] = sitter.model.GetObjectByUID(sitter.uid);
                return index;
            }
        }
        return -1;
    }

    private int GetSeatPosition(ObjectData o) {
        for (int i = 0; i < objectsUIDs.Length; i++) {
            if (objectsUIDs[i] == o.uid) {
                return i;
            }
        }
        return -1;
    }

    private void GetUp(int i) {
        // The slot is cleared first. If the guest no longer exists, only the seat is freed.
        var user = o.model.GetObjectByUID(objectsUIDs[i]);
		objectsUIDs[i] = 0;
		objects[i] = null;
		timers[i] = -1;
		resetMoodlet[i] = false;
		if (user != null) {
			user.hosting.DetachFromHost();
			user.free.SetPosition(originalPositions[i].ToVector());
            user.Do<AnimationData>(Events.SetAnimation, AnimationData.Create("static"));

            if (user.hosting != null) {
                // Objects hosted on the guest are told to move so they follow the guest down.
                foreach (var child in user.hosting.GetObjectsHostedOnMe()) {
                    child.Do(Events.DoMovement);
                }
            }
        }
    }

	void RemovedFromGameWorld() {
		// Seated guests are stood up, and every slot is cleared, including reservations not yet
		// taken up.
		for (int i = 0; i < timers.Length; i++) {
			if (objectsUIDs[i] != 0 && timers[i] > -1) {
				GetUp(i);
			}
			objectsUIDs[i] = 0;
			objects[i] = null;
			timers[i] = -1;
			resetMoodlet[i] = false;
		}
	}

	private int GetAddToFaceAngle() { return 180; }

	private List<StickerData> GetStickers() {
		return spec.GetStickers(o.model);
	}
}
