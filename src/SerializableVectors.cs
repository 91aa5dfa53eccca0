/*
 * Hold vectors as plain public float fields that a serializer can read and write, and convert
 * implicitly both ways with Unity's Vector3 and Vector2, so either can be used where the other is
 * expected. ToString converts to the Unity type and uses its formatting.
 */
using Newtonsoft.Json;

public struct SerializableVector3 {

    public float x;
    public float y;
    public float z;
 
	public SerializableVector3(float x, float y, float z) {
		this.x = x;
		this.y = y;
		this.z = z;
	}

    public static implicit operator UnityEngine.Vector3(SerializableVector3 rValue) {
        return new UnityEngine.Vector3(rValue.x, rValue.y, rValue.z);
    }

    public static implicit operator SerializableVector3(UnityEngine.Vector3 rValue) {
        return new SerializableVector3(rValue.x, rValue.y, rValue.z);
    }

	public override string ToString() {
		return ((UnityEngine.Vector3)this).ToString();
	}
}

public struct SerializableVector2 {

    public float x;
    public float y;

	public SerializableVector2(float x, float y) {
		this.x = x;
		this.y = y;
	}

    public static implicit operator UnityEngine.Vector2(SerializableVector2 rValue) {
        return new UnityEngine.Vector2(rValue.x, rValue.y);
    }

    public static implicit operator SerializableVector2(UnityEngine.Vector2 rValue) {
        return new SerializableVector2(rValue.x, rValue.y);
    }

	public override string ToString() {
		return ((UnityEngine.Vector2)this).ToString();
	}
}
