using UnityEngine;
using ZalsaRix.Fbx;

/// <summary>
/// One geometry placed in a model: its offset, scale and a turn about y in degrees.
/// </summary>
public class GeometryGroup
{
	public Geometry g;
	public Vector3 offset;
	public Vector3 scale = Vector3.one;
	public int angle;

	public Quaternion rotation {
		get { return Quaternion.Euler(0, angle, 0); }
	}

	public GeometryGroup() {
	}

	public GeometryGroup(GeometryGroup other) {
		g = other.g;
		offset = other.offset;
		scale = other.scale;
		angle = other.angle;
	}
}
