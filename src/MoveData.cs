/*
 * Moves a free-walking object one step per update, in one of two modes. With a Pathfind set, it
 * follows that path's queued coords to a destination. With none set, it explores: it picks an
 * adjacent sector by weighted visit counts and walks to a random unreserved coord in it. The
 * methods share targetVector, where zero means no step is under way, along with the single
 * reserved coord and sectorVisitCounts. RegisterCallbacks must run first because it caches spec,
 * which Create and Load read; PostInit rebuilds a saved Pathfind's route.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class MoveData : ObjectDataChild {

	#region saved
	/// <summary>
	/// Height that goes with the current step target; it is reset to 0 each time targetVector is
	/// cleared.
	/// </summary>
	public int targetHeight;
	/// <summary>
	/// Visit counts by sector uid. In ChooseNewExplorerTarget a lower count makes a sector more
	/// likely to be picked, so each visit or inspection raises the count.
	/// </summary>
	public AutoPrimitiveDictionary<string,int> sectorVisitCounts;
	/// <summary>
	/// When non-null, Update follows this path; when null, the object explores.
	/// </summary>
	public Pathfind currentPathfind;
	/// <summary>
	/// Ticks left before movement resumes; Update subtracts the game speed each tick, so a pause of
	/// 60 at speed 2 lasts 30 updates.
	/// </summary>
	public int pauseCount;
    /// <summary>
    /// Multiplier on topSpeed; Create sets it to 1 and UpdateSpeed replaces it.
    /// </summary>
    public float speedFactor;
    /// <summary>
    /// Direction of the last chosen sector, used to prefer coords in line with travel; PathfindTo
    /// resets it to None.
    /// </summary>
    public Sector.Direction lastExploreDirection;
	#endregion saved

	#region not saved
	MoveSpec spec;
	[JsonIgnore]
	public Vector3 targetVector;
	Coord currentCoord;
	[JsonIgnore]
	public CoordHeight currentlyReservedCoord;
	[JsonIgnore]
	public float topSpeed;
	bool walkAnimationStarted;
	[JsonIgnore]
	public Action<CoordHeight> EnteredCoord;
	#endregion not saved

	public override void RegisterCallbacks() {
		o.RegisterDo(this, Events.Load,Load);
		o.RegisterDo(this, Events.PostInit, PostInit);
		o.RegisterDo(this, Events.Create,Create);
		o.OnUpdate+=Update;
		o.model.AddUpdateObject(o);
		o.RegisterDo(this, Events.SectorMapUpdated,SectorMapUpdated);
		o.RegisterDo<Coord,int>(this, Events.PlaceAtCoordWithAngle, PlaceAtCoordWithAngle);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo<float>(this, Events.UpdateSpeed, UpdateSpeed);
        o.RegisterDo<AnimationData>(this, Events.AnimationHasBeenSet, AnimationHasBeenSet);
		spec=o.GetSpec().free.move;

	}

	public SerializableVector3 sTargetVector{
		set{targetVector=value;}
		get{return targetVector;}
	}

	/// <summary>
	/// Distance per update, which scales with game speed: for example topSpeed 0.1, speedFactor 1
	/// and game speed 2 give 0.2.
	/// </summary>
	float moveSpeedPerUpdate{
		get{return topSpeed*speedFactor*(ModelThread.GetGameSpeed());}
	}
	float moveSpeed {
		get{return topSpeed*speedFactor;}
	}	
	float animationSpeed{
		get{return topSpeed*speedFactor;}
	}
	/// <summary>
	/// Uses the turnSpeed left by the last DoTurn.
	/// </summary>
	float animationTurnSpeed{
		get{return turnSpeed*.75f/ModelThread.GetGameSpeed();}
	}

	Vector3 position{
		get{return o.free.position;}
		set{o.free.position=value;}
	}

	float positionY{
		set{o.free.position.y=value;}
	}

	int currentHeight{
		get{return o.free.GetPositionHeight();}
	}

	float angle {
		get{ return o.free.angle; }
		set{ 
			o.free.angle = value; }
	}

	void Create(){
		speedFactor=1f;
		topSpeed=spec.speed;
	}

	/// <summary>
	/// Does nothing while hosted. Otherwise it clears the step target and starts visit counts
	/// fresh: 1 for the placement sector and 10 for the entrance's walkable sectors.
	/// </summary>
	public void PlaceAtCoordWithAngle(Coord c, int angle){
		if (o.hosting.hostObject != null) {
			return;	
		}

		targetVector=Vector3.zero;
		targetHeight=0;
		// targetVector is zero here, so this reserves the coord under the object at height 0 and
		// sets currentCoord.
		ReserveExplorerTargetCoords();

		sectorVisitCounts=new AutoPrimitiveDictionary<string,int>();
		Sector sector=o.model.pathfinding.GetSectorForCoord(c,currentHeight);
		if(sector!=null){
			sectorVisitCounts[sector.uid]=1;
		}

		// ensure entrance sector visit count is bigger to encourage guests to leave
		ObjectData entrance=o.model.GetObjectByTag("entrance");

		IEnumerable<Coord> walkableCoords = entrance.entrance.CycleAllWalkableCoords();
		foreach(Coord coord in walkableCoords){
			Sector sector2=o.model.pathfinding.GetSectorForCoord(coord,entrance.Get<int>(Events.GetAccessHeight));
			if(sector2!=null){
				sectorVisitCounts[sector2.uid]=10;
			}else{
				Debug.LogError("Error: Null sector returned from GetSectorForCoord. Sector map null? "+(o.model.pathfinding.sectorMap==null));
			}
		}

	}

	/// <summary>
	/// path is not saved, so Init recomputes the route from the current position. If no route is
	/// found the pathfind is dropped; otherwise its destination is reserved again.
	/// </summary>
	void PostInit(){
		if (currentPathfind != null) {
			currentPathfind.Init (o.model, new Coord (position), currentHeight,o);
			if (currentPathfind.destinationCoord == null) {
                Debug.LogWarning("{0}: No route to target destination ({1}) on load, cancelling pathfind".Insert(o.ToString(),currentPathfind.destinationObject!=null?currentPathfind.destinationObject.ToString():string.Empty));
				currentPathfind = null;
				return;
			}
			ReserveCoord(new CoordHeight(currentPathfind.destinationCoord,currentPathfind.destinationHeight));
		}
	}

	/// <summary>
	/// topSpeed and the reservation are not saved, so both are restored here.
	/// </summary>
	void Load(){
		topSpeed=spec.speed;
		if (o.inGameWorld) {
			ReserveExplorerTargetCoords();
		}

	}

	/// <summary>
	/// Checks run in order: out of the world, hosted (which also clears any pause), dashing,
	/// pausing, and only then pathfind or explore.
	/// </summary>
	void Update(){
		if (!o.inGameWorld) {
			return;
		}
		if (o.hosting.hostObject != null) {
			pauseCount=0;
			return;
		}
		if (o.free.IsDashing ()) {
			return;
		}
		if (pauseCount > 0) {
			pauseCount-=ModelThread.GetGameSpeed();
		}else if (currentPathfind != null) {

			if (targetVector == Vector3.zero) {
				// Interruptable pathfinds raise FinishedMove at every step, so handlers can swap
				// in another route.
				if(currentPathfind.IsInterruptable()){
					o.Do(Events.FinishedMove);
				}

				// CheckArrived also returns true while the object turns and waits at the
				// destination, and no new step is taken then.
				if (currentPathfind.CheckArrived(o)) {
					o.Do(Events.ViewPositionUpdated,position);
					return;
				}
				CoordHeight targetCoord = currentPathfind.GetNextTargetCoord ();
				SetTargetCoord (targetCoord,false);
				Move ();

			} else {
				Move ();
			}
		} else {
			if (targetVector == Vector3.zero) {
				// FinishedMove handlers and EnteredCoord subscribers may call PathfindTo, so
				// currentPathfind is checked again after each of them before exploring.
				o.Do(Events.FinishedMove);
				if (currentPathfind == null) {
					if (currentCoord != null) {
						EnteredNewCoord ();
					}
					if (currentPathfind == null) {
						ChooseNewExplorerTarget ();
					}


				}
			} else {
				Move ();
			}
		}
	}

	/// <summary>
	/// Init runs first; on failure this returns false and leaves the current state untouched.
	/// Leaving explore mode drops its reservation and bumps the current sector's count. Clearing
	/// targetVector makes the next Update take the first path step.
	/// </summary>
	public bool PathfindTo(Pathfind pathfindTo){
		pathfindTo.Init (o.model, new Coord (position), currentHeight,o);
		if (pathfindTo.destinationCoord == null) {
			return false;
		}
		if (currentPathfind == null) {
			ManualUnreserveCoord ();
			if (currentCoord != null) {
				Sector sector = o.model.pathfinding.GetSectorForCoord (currentCoord, currentHeight);
				if(sector!=null){
					sectorVisitCounts [sector.uid]++;
				}
			}
		}
		currentPathfind = pathfindTo;
		ReserveCoord (new CoordHeight(currentPathfind.destinationCoord,currentPathfind.destinationHeight));
		targetVector = Vector3.zero;
		targetHeight = 0;
        lastExploreDirection = Sector.Direction.None;
        return true;
	}

    /// <summary>
    /// If no sector is found under the object, it only runs a dash check. Staff explore within
    /// their zone unless ignoreZones is set.
    /// </summary>
    private void ChooseNewExplorerTarget(bool ignoreZones=false){
        Coord locatedCoord = new Coord(position);
        Sector currentSector = o.model.pathfinding.GetSectorForCoord(locatedCoord, currentHeight);

        if(currentSector == null) {
            o.free.DoDashCheck();
            return;
        }

        // Choose a adjacent sector to explore. (Randomly if there are same number of visits available)

        Sector targetSector;
        Zone targetZone = null;
        if(o.staff != null && !ignoreZones){
            targetZone = o.staff.GetZone();
        }

        if (currentSector.adjacents.Count == 0){
            targetSector = currentSector;
        } else{
            List<Sector> bestAdjacents=new List<Sector>();
            int leastVisits = 0;

            foreach (Sector sector in currentSector.adjacents.Keys){
                bool IsPosFromCurrent = sector.IsPositiveFrom(currentSector);
                //Staff can see through all rooms, so let staff through all rooms.
                if (o.staff != null ||
                   (currentSector.connectionBySector[sector] != Sector.ConnectionType.StaffOnly
                     && (currentSector.connectionBySector[sector] != Sector.ConnectionType.PosOnly || IsPosFromCurrent)
                     && !(currentSector.connectionBySector[sector] == Sector.ConnectionType.NegOnly && IsPosFromCurrent))){
                    if(!sector.nonExplorable){
                        CoordHeight unreservedRandomCoord=sector.GetUnreservedRandomCoord(o.model,targetZone);
                        if(unreservedRandomCoord.coord!=null){
                            // Score is visits minus distance. For example, sector A with 3 visits
                            // at distance 2 scores 1, and sector B with 1 visit at distance 1
                            // scores 0, so B wins. Equal scores collect in bestAdjacents.
                            int visitDiff=sectorVisitCounts[sector.uid] - currentSector.adjacents[sector]; //Subtract the distance between the sectors.
                            // The first candidate is always taken, so the initial leastVisits of 0
                            // never rules anyone out.
                            if(visitDiff < leastVisits || bestAdjacents.Count==0){
                                bestAdjacents.Clear();
                                bestAdjacents.Add(sector);
                                leastVisits=visitDiff;
                            }else if(visitDiff==leastVisits){
                                bestAdjacents.Add(sector);
                            }

                            // Every explorable sector examined is counted, whether or not it has a
                            // free coord, so sectors that keep failing drift out of favour.
                            sectorVisitCounts[sector.uid]++;
                        }else{
                            sectorVisitCounts [sector.uid]++;
                        }
                    }
                }
            }
            if (bestAdjacents.Count==0) {
                targetSector = currentSector;
            }else { 
                // If even the best score is positive, the current sector gets 2 more visits to
                // discourage coming back.
                if(leastVisits>0){
                    sectorVisitCounts[currentSector.uid]+=2;
                }
                targetSector=bestAdjacents[o.model.RandomRange(0,bestAdjacents.Count)];
            }
        }

        //If we've got a sector to go explore, choose a uniformly random coord to walk to.

        CoordHeight targetCoord=new CoordHeight();

        // When continuing in the same direction, a coord in line with currentCoord is tried first,
        // with any unreserved coord as the fallback.
        if(IsSameDirectionAsTravel(currentSector, targetSector)) {
            targetCoord = targetSector.GetUnreservedRandomCoordInLine(o.model, targetZone, currentCoord, lastExploreDirection);
        }
        if(targetCoord.coord == null) {
            targetCoord = targetSector.GetUnreservedRandomCoord(o.model, targetZone);
        }

        lastExploreDirection = currentSector.GetDirectionByAdjacentSector(targetSector);
        
        //If there is no available location, stand still
        if (targetCoord.coord == null) {
            // With no free coord, staff in a limited zone path back into it. If that fails, the
            // retry ignores zones, so targetZone is null and the recursion stops. Otherwise the
            // object pauses.
            if (targetZone != null && !targetZone.IsEverywhere()) {
                Coord newTarget = targetZone.GetWalkableCoord(o.model);
                if (newTarget != null) {
                    if (newTarget == currentCoord) {
                        StartPause();
                    }
                    else {
                        if (!PathfindTo(new Pathfind(new CoordAccess(newTarget, 0, o.model.GetLowestHeightLevel(newTarget)), PathFinding.Parameters.Interruptable))) {
                            ChooseNewExplorerTarget(true);
                        }
                    }
                }
                else {
                    StartPause();
                }
            }
            else {
                StartPause();
            }
        }
        else {
            // Communicate Target to Move and Continue Update.
            SetTargetCoord(targetCoord,true);
        }
    }

    /// <summary>
    /// True only if prospectiveSector is adjacent in the direction equal to lastExploreDirection.
    /// </summary>
    private bool IsSameDirectionAsTravel(Sector currentSector, Sector prospectiveSector) {
        Sector.Direction direction;
        return currentSector.directionByAdjacentSector.TryGetValue(prospectiveSector, out direction) && direction == lastExploreDirection;
    }

    /// <summary>
    /// Turns toward the target first and steps only when close enough in angle. It then snaps to
    /// the ground height and tracks integer coord changes.
    /// </summary>
    void Move(){
		DoTurn(Mathf.Rad2Deg*(Mathf.Atan2(targetVector.x,targetVector.z)));

		if (angleDifAbs <= SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle) {
			// Speed shrinks with heading error: with a 30 degree threshold and 15 degrees off, the
			// step is half speed. A threshold of 0 means full speed.
			move=targetVector.normalized*moveSpeedPerUpdate*(SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle == 0f  ? 1f :1f-angleDifAbs/SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle);
			// A step that would overshoot snaps to the target, clears it and bumps the sector's
			// visit count.
			if (targetVector.magnitude < move.magnitude) {
				move = targetVector;
				targetVector = Vector3.zero;
				Sector sector = o.model.pathfinding.GetSectorForCoord (currentCoord, currentHeight);
				if(sector!=null){
					sectorVisitCounts [sector.uid]++;
				}
				walking = false;
			} else {
				targetVector -= move;
				walking = true;
			}
			position +=move;
			positionY=o.model.pathfinding.GetNearestHeight(position.x,position.z,currentHeight*.35f);
			o.Do(Events.ViewPositionUpdated,position);
		} else {
			walking=false;
		}

		if(walking){
			if(!turning){
				// The plain walk animation is sent once, until AnimationHasBeenSet or UpdateSpeed
				// clears the flag. While turning, it is resent each update with a turn blend that
				// grows with the angle.
				if(!walkAnimationStarted){
					o.Do(Events.SetAnimation, AnimationData.Create("move").Speed(animationSpeed).IsMovement());
					walkAnimationStarted=true;
				}
			}else{
				o.Do(Events.SetAnimation, AnimationData.Create("move").ManualBlend(Mathf.Sign(angleDif)>0?"turnRight":"turnLeft",Mathf.Clamp01(angleDifAbs/SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle),animationTurnSpeed).Speed(animationSpeed).IsMovement());
			}
		}else{
			DoTurnAnimationIfAppropriate();
		}

		int newX=Mathf.RoundToInt(position.x);
		int newY=Mathf.RoundToInt(position.z);
		// Position rounds to the nearest coord, so x 3.4 maps to 3 and x 3.6 maps to 4. A change
		// raises ObjectEntered, plus ObjectCrossed when there was a previous coord.
		if (currentCoord == null || currentCoord.m != newX || currentCoord.n != newY) {
			Coord previousCoord = currentCoord;
			currentCoord = new Coord (newX, newY);
			EnteredNewCoord ();
			if (previousCoord != null){
				o.model.interaction.EmitToAllListenersAtEdge<ObjectData>(previousCoord,currentCoord,Events.ObjectCrossed,o);
			}
		}
	}

	void DoTurnAnimationIfAppropriate(){
		if (turning) {
			o.Do(Events.SetAnimation, AnimationData.Create("move").ManualBlend(Mathf.Sign(angleDif)>0?"turnRight":"turnLeft",1,animationTurnSpeed).Speed(animationSpeed).IsMovement());
		}
	}

	/// <summary>
	/// Pathfind.CheckArrived uses this to face angleToFace; it returns true while still turning.
	/// </summary>
	bool DoTurnAndAnimate(float targetAngle){
		DoTurn (targetAngle);
		DoTurnAnimationIfAppropriate ();
		return turning;
	}

	/// <summary>
	/// Explorers reserve their step target; pathfinds keep their destination reserved instead.
	/// </summary>
	void ReserveExplorerTargetCoords(){
		if (currentPathfind == null) {
			ReserveCoord(new CoordHeight(new Coord(position+targetVector),targetHeight));
		}
		currentCoord = new Coord(position);
	}

	/// <summary>
	/// Releases the old reservation first, so at most one coord is held at a time.
	/// </summary>
	void ReserveCoord(CoordHeight rc){
		ManualUnreserveCoord ();
		o.model.pathfinding.ReserveTargetCoord (rc,o);
		currentlyReservedCoord = rc;

	}

	void ManualUnreserveCoord(){

		if (currentlyReservedCoord.coord!=null) {
			o.model.pathfinding.UnreserveTargetCoord (currentlyReservedCoord,o);
			currentlyReservedCoord = new CoordHeight();
		}
	}


	/// <summary>
	/// Scratch state from the last DoTurn and Move, read by the animation methods.
	/// </summary>
	float angleDif;
	float angleDifAbs;
	bool turning;
	bool walking;
	Vector3 move;
	float turnSpeed;
	/// <summary>
	/// Rotates the shortest way by turnSpeed per update, and snaps to targetAngle once within one
	/// step. turnSpeed grows with moveSpeedPerUpdate.
	/// </summary>
	void DoTurn(float targetAngle){
		angleDif=Mathf.DeltaAngle(angle, targetAngle);
		angleDifAbs = Mathf.Abs (angleDif);

        turnSpeed= SingletonPrefab<Backbone>.instance.store.parameters.moveSpecTurnSpeed*moveSpeedPerUpdate;
		if (angleDifAbs<turnSpeed) {
			angle=targetAngle;
			angleDif = 0;
			angleDifAbs = 0;
			turning=false;
			o.Do(Events.ViewAngleUpdated, Mathf.RoundToInt (angle ));
		}else{
			if(!turning){
				turning=true;
			}
			angle+=Mathf.Sign(angleDif)*turnSpeed;
			o.Do(Events.ViewAngleUpdated, Mathf.RoundToInt (angle ));
		}
	}

	public void SetTargetCoord(CoordHeight targetCoord,bool reserveCoord){

		// The Y of position is dropped, so targetVector stays horizontal.
		targetVector = targetCoord.coord.ToVector()-position.WithY(0f);
		targetHeight = targetCoord.height;
		if(reserveCoord){
			ReserveCoord (targetCoord);
		}

	}

	void SectorMapUpdated(){
		if (o.inGameWorld && o.hosting.hostObject == null) {
			CheckTargetIsWalkable ();
		}
	}

	/// <summary>
	/// If the target, or for a pathfind any remaining path step, is no longer walkable, the target
	/// and pathfind are dropped. The next Update then picks a new one.
	/// </summary>
	void CheckTargetIsWalkable(){
		CoordHeight targetDestination = new CoordHeight(new Coord(position+targetVector),targetHeight);
		if (currentPathfind != null) {
			if(currentCoord==null){
				currentCoord=new Coord(position);
			}
			if(!o.model.pathfinding.IsWalkableBetweenCoords(new CoordHeight(new Coord(position),currentHeight),targetDestination,o.staff!=null,false) || !currentPathfind.IsWalkable(targetDestination, o)){
				ManualUnreserveCoord();
				currentPathfind=null;
				targetVector=Vector3.zero;
				targetHeight=0;
			}
		} else {
			if(!o.model.pathfinding.IsWalkableBetweenCoords(new CoordHeight(new Coord(position),currentHeight),targetDestination,o.staff!=null,false)){
				ManualUnreserveCoord();
				targetVector=Vector3.zero;
				targetHeight=0;
			}
		}
	}

	/// <summary>
	/// 60 ticks, drained by game speed in Update.
	/// </summary>
	void StartPause(){
		o.Do(Events.SetAnimation, AnimationData.Create("static"));
		SetPause(60);
	}

	/// <summary>
	/// Pauses the movement for the specified amount of time.
	/// </summary>
	/// <param name="ticks">Amount of time in update cycles.</param>
	public void SetPause(int ticks){
		pauseCount=ticks;
	}


	/// <summary>
	/// Emits to listeners at the coord first, then to each EnteredCoord subscriber.
	/// </summary>
	void EnteredNewCoord(){
		CoordHeight newCoordHeight=new CoordHeight(currentCoord,currentHeight);
		o.model.interaction.EmitToAllListenersAtCoord<ObjectData>(newCoordHeight, Events.ObjectEntered,o);
		if (EnteredCoord != null) {
			foreach (Action<CoordHeight> entered in EnteredCoord.GetInvocationList()) {
				entered (newCoordHeight);
			}
		}

	}

	public float GetAdjustedSpeed(){
		return moveSpeed;
	}

    /// <summary>
    /// With currentCoord cleared, the next Move treats its coord as a fresh entry and raises no
    /// crossing event.
    /// </summary>
    internal void LiftOutOfWalkSpaceTemporarily() {
        ManualUnreserveCoord();
        currentCoord=null;
    }

    private void RemovedFromGameWorld() {
        ManualUnreserveCoord();
        currentPathfind = null;
    }

    private void AnimationHasBeenSet(AnimationData ad) {
        walkAnimationStarted = false;
    }

    /// <summary>
    /// Multiplies newSpeed by each hosted child's speed modifier, which defaults to 1. For example,
    /// 1.2 × 0.5 × 0.8 gives 0.48. Clearing the flag makes the walk animation get resent at the new
    /// speed.
    /// </summary>
    private void UpdateSpeed(float newSpeed) {
        float libraryPace = 1.0f;
        foreach(ObjectData child in o.hosting.GetObjectsHostedOnMe()) {
            libraryPace *= child.GetWithDefault(Events.GetSpeedModifier, 1f);
        }
        speedFactor = newSpeed * libraryPace;
        walkAnimationStarted = false;
	}

	#region pathfind reference object
	/// <summary>
	/// A saved route request; path and model are rebuilt by Init.
	/// </summary>
	public class Pathfind{

		public ICollection<CoordAccess> accessCoords;
		public Coord destinationCoord;
		public int destinationHeight;
		[JsonIgnore]
		public ObjectData destinationObject;
		public string eventId;
		public int destinationUID;
		public bool arrived;
		public bool complete;
		public int timer;
		public int angleToFace;
		public int addToFaceAngle;
		public PathFinding.Parameters parameters;
		public int strength;

		[JsonIgnore]
		public CoordPath path;
		[JsonIgnore]
		Model model;


		public Pathfind(){
			
		}

		public Pathfind(CoordAccess destinationCoord,PathFinding.Parameters parameters,int strength=0){
			this.destinationCoord=destinationCoord.coord;
			// The addToFaceAngle field is still 0 here, so the facing is the access angle plus 90.
			this.angleToFace=destinationCoord.angle+90+addToFaceAngle;
			this.parameters=parameters;
			this.destinationHeight=destinationCoord.height;
			this.strength=strength;
		}

		public Pathfind(CoordAccess destinationCoord,ObjectData destinationObject,string eventId,int timer=0,PathFinding.Parameters parameters=PathFinding.Parameters.None,int addToFaceAngle=0,int strength=0){
			this.destinationCoord=destinationCoord.coord;
			this.destinationObject=destinationObject;
			this.destinationUID=destinationObject.uid;
			this.angleToFace=destinationCoord.angle+90+addToFaceAngle;
			this.timer=timer;
			this.eventId=eventId;
			this.parameters=parameters;
			this.addToFaceAngle=addToFaceAngle;
			this.destinationHeight=destinationCoord.height;
			this.strength=strength;
		}

		public Pathfind(ICollection<CoordAccess> accessCoords,ObjectData destinationObject,string eventId,int timer=0,PathFinding.Parameters parameters=PathFinding.Parameters.None,int addToFaceAngle=0,int strength=0){
			this.accessCoords=accessCoords;
			this.destinationObject=destinationObject;
			this.destinationUID=destinationObject.uid;
			this.timer=timer;
			this.eventId=eventId;
			this.parameters=parameters;
			this.addToFaceAngle=addToFaceAngle;
			this.strength=strength;
		}

		/// <summary>
		/// After a load, the destination object is looked up again by uid. A direct destination is
		/// tried first; if it has no path, each access coord is tried. FirstWithinRange takes the
		/// first one reachable; otherwise the shortest path by GetDistance wins, and ties keep the
		/// earlier one.
		/// </summary>
		public void Init(Model m,Coord currentCoord,int currentHeight,ObjectData o){
			model=m;
			if (destinationObject == null && destinationUID!=0) {
				destinationObject=m.GetObjectByUID(destinationUID);
			}

			// Pathfinding to a tile, not faraway attractions
			int range;
			if (parameters.IsFlag(PathFinding.Parameters.FirstWithinRange) && destinationObject != null) {
				int attractionRange=destinationObject.Get<int>(Events.GetAttractionRange);
				if (attractionRange > 0) {
					range= attractionRange + Parameters.values.howFarExtraWillGuestWalkToAttraction;
				}
				else {
					range= Parameters.values.maxStaffPathfindRange;
				}
			}
			else {
				range=Parameters.values.maxStaffPathfindRange;
			}

			if (destinationCoord != null) {
				path= m.pathfinding.GetPathBetween (currentCoord, currentHeight, destinationCoord, destinationHeight, parameters, range);
				if(path==null){
					destinationCoord=null;
				}
			}

			if (destinationCoord == null && accessCoords != null) {
				foreach (CoordAccess cashedDestinationCoord in accessCoords) {
					// The height may be changed by special height codes before pathing.
					int assignedHeight= m.pathfinding.CheckSpecialHeightCodes(cashedDestinationCoord.coord.m, cashedDestinationCoord.coord.n, cashedDestinationCoord.height,currentHeight);

					// With RespectReservedCoords set, coords reserved by other objects are
					// skipped.
					if (!parameters.IsFlag(PathFinding.Parameters.RespectReservedCoords) || !m.pathfinding.IsTargetCoordTakenNotByMe(new CoordHeight(cashedDestinationCoord.coord,assignedHeight),o)) {
						CoordPath tempPath=m.pathfinding.GetPathBetween(currentCoord, currentHeight, cashedDestinationCoord.coord, assignedHeight, parameters,range);
						if (tempPath != null) {
							if(parameters.IsFlag(PathFinding.Parameters.FirstWithinRange)){
								path=tempPath;
								angleToFace=cashedDestinationCoord.angle+90+addToFaceAngle;
								destinationCoord=cashedDestinationCoord.coord;
								destinationHeight=assignedHeight;
								return;
							}
							if (path == null || path. GetDistance() > tempPath. GetDistance()) {
								path = tempPath;
								destinationCoord=cashedDestinationCoord.coord;
								destinationHeight=assignedHeight;
								angleToFace=cashedDestinationCoord.angle+90+addToFaceAngle;
							}				
						}
					}
				}
			}
		}
			
		/// <summary>
		/// Consumes the path; Update calls this only after CheckArrived returned false, so the path
		/// is not empty.
		/// </summary>
		public CoordHeight GetNextTargetCoord(){
			return path.Dequeue();
		}

		/// <summary>
		/// An empty path marks arrival. Later calls turn toward angleToFace, then count the timer
		/// down by game speed. At zero or below, the owner's pathfind is cleared and eventId is
		/// fired on the destination.
		/// </summary>
		internal bool CheckArrived(ObjectData o){
			if(arrived){
				if(o.free.move.DoTurnAndAnimate(angleToFace)==false){
					timer-=ModelThread.GetGameSpeed();
					if(timer<=0){						
						o.free.move.currentPathfind=null;
						if(destinationObject!=null && eventId!=null){
							destinationObject.Do(eventId,o);
						}	
					}
				}
				return true;
			}
			if (path.Count==0) {
				arrived=true;
				return true;	
			}
			return false;
		}

		/// <summary>
		/// Fails if the destination has left the world, or if any pair of consecutive steps from
		/// currentTarget through the remaining path is not walkable.
		/// </summary>
		internal bool IsWalkable(CoordHeight currentTarget, ObjectData walkingObject){
			if (destinationObject != null) {
				if(!destinationObject.inGameWorld){
					return false;
				}
			}
			foreach (CoordHeight coord in path) {
				if (model.pathfinding.IsWalkableBetweenCoords (currentTarget, coord, walkingObject.staff!=null, false)==false) {
					return false;
				}
				currentTarget=coord;
			}
			return true;
		}

		internal bool IsInterruptable(){
			return parameters.IsFlag(PathFinding.Parameters.Interruptable);
		}

		internal bool IsWeakerThan(int s){
			return strength < s;
		}

	}
	#endregion
}

public class MoveSpec: AbstractObjectSpec{
	public float speed;
	
	/// <summary>
	/// Creates the data only when it is absent.
	/// </summary>
	public override void CreateData(ObjectData o){
		if (o.free.move==null) {
			o.free.move = new MoveData();
		}
	}
}
