using System.Collections.Generic;

/// <summary>
/// A cell at a height level (levels are 0.35 world units apart). default(CoordHeight) has a null
/// coord and means "none". Equality covers the cell and the height.
/// </summary>
public struct CoordHeight {
	public Coord coord;
	public int height;

	public CoordHeight(Coord c, int height) {
		coord = c;
		this.height = height;
	}

	public CoordHeight(int m, int n, int height) {
		coord = new Coord(m, n);
		this.height = height;
	}

	/// <summary>
	/// The four side neighbours at the same height.
	/// </summary>
	public IEnumerable<CoordHeight> NonDiagonalAdjacents() {
		int h = height;
		foreach (Coord c in coord.NonDiagonalAdjacents())
			yield return new CoordHeight(c, h);
	}

	public override bool Equals(object obj) {
		if (!(obj is CoordHeight)) return false;
		CoordHeight ch = (CoordHeight)obj;
		return coord == ch.coord && height == ch.height;
	}

	public override int GetHashCode() {
		int hash = 17;
		if (coord != null) hash = hash * 23 + coord.GetHashCode();
		hash = hash * 23 + height;
		return hash;
	}
}
