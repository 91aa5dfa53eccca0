/*
 * Sets up free objects: it loads the optional move spec, reports the object as rotatable with a
 * 360 wrap angle, and creates FreeData and move data.
 */
using UnityEngine;

public class FreeSpec : AbstractObjectSpec {

	public MoveSpec move;

	//Called when this ObjectSpec loaded into the model
	public override void Load(ObjectSpec spec){
		if (move != null) {
			move.Load (spec);
		}

		spec.RegisterGet<bool>(this, EventsSpec.IsRotatable, IsRotatable);
		spec.RegisterGet<int> (this, EventsSpec.GetWrapAngle, GetWrapAngle);
	}

	public override void CreateData(ObjectData o){
		if (o.free == null) {
			o.free = new FreeData ();
		}
		if (move != null) {
			move.CreateData (o);
		}
	}

	bool IsRotatable(){
		return true;
	}

	int GetWrapAngle(){
		return 360;
	}
}
