/// <summary>
/// Where to stand to use something: the cell, the angle to face (towards the cell at that angle,
/// see CoordAngle) and the height level; 99 means the height was not checked. new CoordAccess()
/// means "none".
/// </summary>
public struct CoordAccess {
	public Coord coord;
	public int angle;
	public int height;

	public CoordAccess(CoordAngle ca, int height) {
		coord = ca.coord;
		angle = ca.angle;
		this.height = height;
	}

	public CoordAccess(Coord coord, int angle, int height) {
		this.coord = coord;
		this.angle = angle;
		this.height = height;
	}

	public CoordAngle GetCoordAngle() {
		return new CoordAngle(coord, angle);
	}

	public override bool Equals(object obj) {
		if (!(obj is CoordAccess)) return false;
		CoordAccess other = (CoordAccess)obj;
		return coord == other.coord && angle == other.angle && height == other.height;
	}

	public override int GetHashCode() {
		int hash = 17;
		if (coord != null) hash = hash * 23 + coord.GetHashCode();
		hash = hash * 23 + angle;
		hash = hash * 23 + height;
		return hash;
	}
}
