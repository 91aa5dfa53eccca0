/// <summary>
/// A cell with an angle. As an edge key, angle 0 is the edge on the cell's +z side and 90 the edge
/// on its +x side, so each edge has one key. As an access point, the angle points from the cell to
/// the cell it faces. negative picks the one-way flag tested for the edge. Equality covers the
/// cell and the angle.
/// </summary>
public class CoordAngle {
	public Coord coord;
	public int angle;
	public bool negative;

	public CoordAngle() { }

	public CoordAngle(Coord coord, int angle) {
		this.coord = coord;
		this.angle = angle;
	}

	public CoordAngle(int m, int n, int angle) {
		coord = new Coord(m, n);
		this.angle = angle;
	}

	/// <summary>
	/// The edge key for an edge object at pos facing angle: 0 and 90 keep the cell, while 180 and
	/// 270 move to the neighbour on the -z or -x side, which shares that edge.
	/// </summary>
	public static CoordAngle GetEdgeGridCoordAngle(Coord pos, int angle) {
		switch (Utility.Mod(angle, 360)) {
			case 90:
				return new CoordAngle(pos, 90);
			case 180:
				return new CoordAngle(pos.m, pos.n - 1, 0);
			case 270:
				return new CoordAngle(pos.m - 1, pos.n, 90);
		}
		return new CoordAngle(pos, 0);
	}

	/// <summary>
	/// Where a cell is wanted, an edge or access point stands for its cell.
	/// </summary>
	public static implicit operator Coord(CoordAngle ca) {
		return (object)ca == null ? null : ca.coord;
	}

	public CoordAngle Offset(Coord offset) {
		return new CoordAngle(coord + offset, angle) { negative = negative };
	}

	/// <summary>
	/// The cell next to this one in the direction of the angle.
	/// </summary>
	public Coord GetPointsToCoord() {
		return coord + Coord.offsetByAngle[Utility.Mod(angle, 360)];
	}

	public override bool Equals(object obj) {
		CoordAngle ca = obj as CoordAngle;
		if ((object)ca == null) return false;
		return coord == ca.coord && angle == ca.angle;
	}

	public override int GetHashCode() {
		int hash = 17;
		if (coord != null) hash = hash * 23 + coord.GetHashCode();
		hash = hash * 23 + angle;
		return hash;
	}

	public static bool operator ==(CoordAngle one, CoordAngle two) {
		if ((object)one == null || (object)two == null) return object.Equals(one, two);
		return one.Equals(two);
	}

	public static bool operator !=(CoordAngle one, CoordAngle two) {
		return !(one == two);
	}
}
