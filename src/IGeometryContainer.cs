using System.Collections.Generic;

/// <summary>
/// Something that yields the geometries a model is drawn from: an FBXSpec, or a tiled spec's
/// TileFBX.
/// </summary>
public interface IGeometryContainer
{
	IEnumerable<GeometryGroup> GetGeometries();
}
