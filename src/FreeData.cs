/*
 * Stores a free-placed object's position and angle and answers event queries for them. When the
 * sector map leaves an unhosted object at a closed height, it dashes the object toward a walkable
 * cell near an entrance. The dash moves a step on each update and also while paused, pushing view
 * updates and updating any objects hosted on it. position and dashPos skip JSON directly and are
 * serialized through the sPosition and sDashPos properties.
 */
using UnityEngine;
using Newtonsoft.Json;

public class FreeData : ObjectDataChild {
	public float angle;
	public MoveData move;

	public bool isDashing;

	[JsonIgnore] public Vector3 position;
	[JsonIgnore] public Vector3 dashPos;

	public override void RegisterCallbacks(){
		o.RegisterDo<Coord, int>(this, Events.PlaceAtCoordWithAngle, PlaceAtCoordWithAngle); //eg can place loot in sectors that dont exist yet

		o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
		o.RegisterDo (this, Events.UpdateWhilePaused, UpdateWhilePaused);
		o.OnUpdate += Update;
		o.model.AddUpdateObject (o);

		o.RegisterDo (this, Events.SectorMapUpdated, SectorMapUpdated);
		o.RegisterGet<Coord> (this, Events.GetPositionCoord, GetPositionCoord);
		o.RegisterGet<int> (this, Events.GetPositionHeight, GetPositionHeight);
		o.RegisterGet<Vector3> (this, Events.GetPosition, GetPosition);
		o.RegisterGet<int> (this, Events.GetAngle, GetAngle);

		if (move != null) {
			move.Setup (o);
		}
	}

	public SerializableVector3 sPosition{ get{ return position; } set{ position = value;  } }
	public SerializableVector3 sDashPos{ get{ return dashPos; } set{ dashPos = value;  } }

	/// <summary>
	/// Only x and z are set; the existing height is kept.
	/// </summary>
	public void PlaceAtCoordWithAngle(Coord c, int angle){
		var v = c.ToVector();
		position.x = v.x;
		position.z = v.z;
		this.angle = angle;
	}

	void PostAssignToGameScene(){
		o.Do(Events.ViewPositionUpdated, position);
		o.Do(Events.ViewAngleUpdated, Mathf.RoundToInt(angle));
	}

	void UpdateWhilePaused(){
		if (IsDashing ()) {
			DoDash ();
		}
	}

	void Update(){
		if (IsDashing ()) {
			DoDash ();
		}
	}

	void SectorMapUpdated(){
		if (o.inGameWorld && o.hosting.hostObject == null) {
			DoDashCheck ();
		}
	}

	public void DoDashCheck(){
		// The walk steps from the current cell toward a random free entrance cell until it reaches
		// a walkable one. The dash target is that cell raised to the next lower height level, at
		// 0.35 units per level.
		if (!o.model.IsOpenHeight(position, GetPositionHeight())) { 
			var entrance = o.model.GetObjectByTag("entrance");

			//dash to an entrance.
			var w = new CoordWalk (new Coord(position), entrance.entrance.GetRandomFreeEntranceCoord());

			while (!o.model.pathfinding.IsWalkable (w.GetCoord ())) {
				w.Next ();
			}

			var coord = w.GetCoord ();

			dashPos = coord.ToVector () + new Vector3 (0, o.model.pathfinding.GetNextLowestHeight (coord.m, coord.n, GetPositionHeight ()) * 0.35f, 0);

			isDashing = true;

			if (move != null) {
				move.LiftOutOfWalkSpaceTemporarily ();
			}
		}
	}

	void DoDash(){
		// Each step covers 10% of the remaining distance, with a minimum of 0.1. For example, 5
		// remaining gives 0.5 and 0.5 remaining gives 0.1. MoveTowards does not overshoot, so the
		// target is reached exactly.
		position = Vector3.MoveTowards (position, dashPos, Mathf.Max((dashPos - position).magnitude * 0.1f, 0.1f));
		if (position == dashPos) {
			dashPos = Vector3.zero;
			isDashing = false;
			o.Do(Events.FinishedDashing);
		}
		if (o != null) { 
			o.Do(Events.ViewPositionUpdated, position); //We need this to update the live position as the view is still positioned accourding to o and not pos

			//if its hosted on me, do it too.
			foreach (var inside in o.hosting.GetObjectsHostedOnMe()) {
				if (inside.contained != null) {
					inside.Update ();
				}
			}
		}
	}

	public bool IsDashing(){
		return isDashing;
	}

	Coord GetPositionCoord(){
		return new Coord (position);
	}

	public int GetPositionHeight(){
		// Clamps the stored y in place before converting it. For example, 0.8 / 0.35 ≈ 2.29, which
		// rounds to level 2.
		position.y = SectorMap.ClampHeightPosition(position.y);

		//round to nearest
		return Mathf.RoundToInt(position.y/ 0.35f);
	}

	Vector3 GetPosition(){
		return position;
	}

	int GetAngle(){
		return Mathf.RoundToInt(angle);
	}

	public void SetPosition(Vector3 v){
		position = v;
		// Sends the view update immediately rather than waiting for the next update.
		o.Do(Events.ViewPositionUpdated, position); //ensure its updated straight away.
	}

	public void SetAngle(int a){
		angle = a;
		o.Do(Events.ViewAngleUpdated, Mathf.RoundToInt(angle));
	}
}
