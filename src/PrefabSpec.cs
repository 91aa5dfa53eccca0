using UnityEngine;

using Newtonsoft.Json;

/// <summary>
/// Spec settings for an object's prefab: its GUI scale, rotation and offset, and its center. Load
/// registers spec-level getters for these and for creating a visual instance, and CreateData gives
/// each object a PrefabData.
/// </summary>
public class PrefabSpec : AbstractObjectSpec
{
    public float guiScale = 1;
    /// <summary>
    /// Defaults used when the JSON supplies no value.
    /// </summary>
    public Vector3 guiRotation = new Vector3(30, 125, 325);
    public string name;
    private ObjectSpec spec;
    public SerializableVector3 center;
    public Vector3 guiOffset;

    public override void Load(ObjectSpec spec)
    {
	spec.RegisterGet<string>( this,  EventsSpec.GetVOID,  GetVOID);
	spec.RegisterGet<VisualObject>(this,  EventsSpec.CreateVO,  GetVO);
	spec.RegisterGet<Vector3>(this,  EventsSpec.GetCenter,  GetCenter);
	spec.RegisterGet<float>(this,  EventsSpec.GetGUIScale,  GetGUIScale);
	spec.RegisterGet<Vector3>(this,  EventsSpec.GetGUIRotation,  GetGUIRotation);
	spec.RegisterGet<Vector3>(this,  EventsSpec.GetGUIOffset,  GetGUIOffset);
	this.spec = spec;
    }

    public override void CreateData(ObjectData o)
    {
	if(o.prefab == null)
	{
	    o.prefab = new PrefabData();
	}
    }

    string GetVOID()
    {
	return spec.id;
    }

    /// <summary>
    /// Returns a new instance from the game scene for this spec; the spec is set in Load.
    /// </summary>
    VisualObject GetVO()
    {
	return Backbone.instance.gameScene.GetInstance(spec);
    }

    public Vector3 GetCenter()
    {
	// Converts the serialized center into a Vector3; PrefabData rotates this value by the object's
	// angle.
	return (Vector3) this.center;
    }
    Vector3 GetGUIOffset()
    {
	return guiOffset;
    }
    Vector3 GetGUIRotation()
    {
	return this.guiRotation;
    }
    float GetGUIScale()
    {
	return this.guiScale;
    }
}
