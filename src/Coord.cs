using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A map cell. m runs along world x and n along world z; a cell is one world unit wide and its
/// centre sits on the integer point. Angles are multiples of 90 and turn the way the engine's Y
/// rotation does (clockwise seen from above): angle 0 points to +x, 90 to -z, 180 to -x, 270 to +z.
/// Equality and the hash cover m and n, so equal cells are one dictionary key.
/// </summary>
public class Coord {
	public int m;
	public int n;

	/// <summary>
	/// The neighbour one step away at each angle.
	/// </summary>
	public static Dictionary<int, Coord> offsetByAngle = new Dictionary<int, Coord> {
		{0, new Coord(1, 0)},
		{90, new Coord(0, -1)},
		{180, new Coord(-1, 0)},
		{270, new Coord(0, 1)},
	};

	public Coord() { }

	public Coord(int m, int n) {
		this.m = m;
		this.n = n;
	}

	/// <summary>
	/// The cell whose centre is nearest the world position; height is ignored.
	/// </summary>
	public Coord(Vector3 world) {
		m = Mathf.RoundToInt(world.x);
		n = Mathf.RoundToInt(world.z);
	}

	[JsonIgnore] public float x { get { return m; } }
	[JsonIgnore] public float y { get { return n; } }

	[JsonIgnore] public float magnitude { get { return (float)Math.Sqrt(m * m + n * n); } }

	public Vector3 ToVector() {
		return new Vector3(m, 0, n);
	}

	/// <summary>
	/// Turns about the origin as Quaternion.Euler(0, angle, 0) turns (m, 0, n). With angle 90,
	/// (1, 0) becomes (0, -1). Angles off the quarter turns are rounded to the nearest cell.
	/// </summary>
	public Coord Rotate(int angle) {
		switch (Utility.Mod(angle, 360)) {
			case 0:
				return new Coord(m, n);
			case 90:
				return new Coord(n, -m);
			case 180:
				return new Coord(-m, -n);
			case 270:
				return new Coord(-n, m);
		}
		double r = angle * Math.PI / 180;
		double cos = Math.Cos(r);
		double sin = Math.Sin(r);
		return new Coord((int)Math.Round(m * cos + n * sin), (int)Math.Round(n * cos - m * sin));
	}

	/// <summary>
	/// All eight neighbours, the four sides first.
	/// </summary>
	public IEnumerable<Coord> Adjacents() {
		foreach (Coord c in NonDiagonalAdjacents())
			yield return c;
		yield return new Coord(m + 1, n + 1);
		yield return new Coord(m + 1, n - 1);
		yield return new Coord(m - 1, n - 1);
		yield return new Coord(m - 1, n + 1);
	}

	/// <summary>
	/// The four side neighbours in angle order 0, 90, 180, 270.
	/// </summary>
	public IEnumerable<Coord> NonDiagonalAdjacents() {
		yield return new Coord(m + 1, n);
		yield return new Coord(m, n - 1);
		yield return new Coord(m - 1, n);
		yield return new Coord(m, n + 1);
	}

	/// <summary>
	/// The angle that points from this cell towards other, by the longer axis; ties go to m. For a
	/// side neighbour it is exact, e.g. (0,0) to (0,1) gives 270.
	/// </summary>
	public int AngleByAdjacent(Coord other) {
		int dm = other.m - m;
		int dn = other.n - n;
		if (Mathf.Abs(dm) >= Mathf.Abs(dn)) {
			return dm >= 0 ? 0 : 180;
		}
		return dn < 0 ? 90 : 270;
	}

	/// <summary>
	/// The neighbouring cell at that angle, with the angle that points from it back to this cell.
	/// </summary>
	public CoordAngle AdjacentByAngle(int angle) {
		angle = Utility.Mod(angle, 360);
		return new CoordAngle(this + offsetByAngle[angle], (angle + 180) % 360);
	}

	public static Coord Min(Coord a, Coord b) {
		return new Coord(Mathf.Min(a.m, b.m), Mathf.Min(a.n, b.n));
	}

	public static Coord Max(Coord a, Coord b) {
		return new Coord(Mathf.Max(a.m, b.m), Mathf.Max(a.n, b.n));
	}

	public static Coord Clamp(Coord v, Coord min, Coord max) {
		return new Coord(Mathf.Clamp(v.m, min.m, max.m), Mathf.Clamp(v.n, min.n, max.n));
	}

	/// <summary>
	/// Every cell of the rectangle with corners a and b, both included, row by row from a's side.
	/// </summary>
	public static ICollection<Coord> Between(Coord a, Coord b) {
		List<Coord> list = new List<Coord>();
		int sm = b.m >= a.m ? 1 : -1;
		int sn = b.n >= a.n ? 1 : -1;
		for (int j = a.n; j != b.n + sn; j += sn) {
			for (int i = a.m; i != b.m + sm; i += sm) {
				list.Add(new Coord(i, j));
			}
		}
		return list;
	}

	/// <summary>
	/// A straight line from a along the axis where b is further away, ending level with b. a comes
	/// first; a drag to (3,1) from (0,0) gives (0,0) to (3,0).
	/// </summary>
	public static List<Coord> BetweenLine(Coord a, Coord b) {
		List<Coord> list = new List<Coord>();
		if (Mathf.Abs(b.m - a.m) >= Mathf.Abs(b.n - a.n)) {
			int sm = b.m >= a.m ? 1 : -1;
			for (int i = a.m; i != b.m + sm; i += sm) {
				list.Add(new Coord(i, a.n));
			}
		} else {
			int sn = b.n >= a.n ? 1 : -1;
			for (int j = a.n; j != b.n + sn; j += sn) {
				list.Add(new Coord(a.m, j));
			}
		}
		return list;
	}

	/// <summary>
	/// The cells on the straight line from a to b, both included, stepping diagonally where the
	/// line does (Bresenham).
	/// </summary>
	public static IEnumerable<Coord> BetweenLineDiagonal(Coord a, Coord b) {
		int dm = Mathf.Abs(b.m - a.m);
		int dn = -Mathf.Abs(b.n - a.n);
		int sm = a.m < b.m ? 1 : -1;
		int sn = a.n < b.n ? 1 : -1;
		int err = dm + dn;
		int i = a.m;
		int j = a.n;
		while (true) {
			yield return new Coord(i, j);
			if (i == b.m && j == b.n) yield break;
			int e2 = 2 * err;
			if (e2 >= dn) {
				err += dn;
				i += sm;
			}
			if (e2 <= dm) {
				err += dm;
				j += sn;
			}
		}
	}

	/// <summary>
	/// The cell nearest the average of the cells.
	/// </summary>
	public static Coord GetCenter(ICollection<Coord> coords) {
		float sumM = 0;
		float sumN = 0;
		foreach (Coord c in coords) {
			sumM += c.m;
			sumN += c.n;
		}
		return new Coord(Mathf.RoundToInt(sumM / coords.Count), Mathf.RoundToInt(sumN / coords.Count));
	}

	/// <summary>
	/// Every cell within range (straight-line distance) of a source cell moved by centre. The set
	/// comes from HashSetPool.
	/// </summary>
	public static HashSet<Coord> GetCoordsWithinRange(HashSet<Coord> source, Coord centre, int range) {
		HashSet<Coord> set = HashSetPool<Coord>.GetHashSet();
		foreach (Coord s in source) {
			for (int i = -range; i <= range; i++) {
				for (int j = -range; j <= range; j++) {
					if (i * i + j * j <= range * range) {
						set.Add(new Coord(s.m + centre.m + i, s.n + centre.n + j));
					}
				}
			}
		}
		return set;
	}

	/// <summary>
	/// Floods out over walkable cells up to range side steps from the start cells, at each cell's
	/// lowest open height.
	/// </summary>
	public static HashSet<CoordHeight> GetCoordsWithinRangeFlood(Model model, HashSet<Coord> start, int range) {
		HashSet<CoordHeight> result = new HashSet<CoordHeight>();
		foreach (Coord c in Flood(start, range, (from, to) => model.pathfinding.IsWalkable(to))) {
			if (model.pathfinding.IsWalkable(c)) {
				result.Add(new CoordHeight(c, model.pathfinding.GetLowestHeight(c.m, c.n)));
			}
		}
		return result;
	}

	/// <summary>
	/// Floods out from the start cells up to range side steps across edges that the code can see
	/// through: the first step only onto accessible cells, the rest over walkable cells. An
	/// accessible cell comes back at its access heights (an unchecked height, 99, becomes the open
	/// height closest to the ground), any other at its lowest open height.
	/// </summary>
	public static HashSet<CoordHeight> GetCoordsWithinRangeFlood(Model model, HashSet<Coord> start, HashSet<CoordAccess> accessible, int range, ObjectData self, char code) {
		Dictionary<Coord, List<int>> heightsByCoord = new Dictionary<Coord, List<int>>();
		foreach (CoordAccess ca in accessible) {
			List<int> heights;
			if (!heightsByCoord.TryGetValue(ca.coord, out heights)) {
				heights = new List<int>();
				heightsByCoord[ca.coord] = heights;
			}
			heights.Add(model.pathfinding.CheckSpecialHeightCodes(ca.coord.m, ca.coord.n, ca.height, 99));
		}
		HashSet<CoordHeight> result = new HashSet<CoordHeight>();
		foreach (Coord c in Flood(start, range, (from, to) => (start.Contains(from) ? heightsByCoord.ContainsKey(to) : model.pathfinding.IsWalkable(to)) && model.pathfinding.IsViewableBetweenCoords(from, to, code, self))) {
			List<int> heights;
			if (heightsByCoord.TryGetValue(c, out heights)) {
				foreach (int h in heights) {
					result.Add(new CoordHeight(c, h));
				}
			} else if (!start.Contains(c)) {
				result.Add(new CoordHeight(c, model.pathfinding.GetLowestHeight(c.m, c.n)));
			}
		}
		return result;
	}

	/// <summary>
	/// Breadth-first over side neighbours; the start cells come first, then each ring in turn.
	/// </summary>
	static List<Coord> Flood(HashSet<Coord> start, int range, Func<Coord, Coord, bool> canStep) {
		List<Coord> reached = new List<Coord>(start);
		HashSet<Coord> seen = new HashSet<Coord>(start);
		int ringStart = 0;
		for (int step = 0; step < range; step++) {
			int ringEnd = reached.Count;
			for (int i = ringStart; i < ringEnd; i++) {
				foreach (Coord next in reached[i].NonDiagonalAdjacents()) {
					if (!seen.Contains(next) && canStep(reached[i], next)) {
						seen.Add(next);
						reached.Add(next);
					}
				}
			}
			ringStart = ringEnd;
		}
		return reached;
	}

	/// <summary>
	/// Walks up to distance cells from start at the angle, following the floor height, and stops
	/// before the first step that can't be walked. Returns start when no step can.
	/// </summary>
	public static CoordHeight GetNotBlockedCoordInDirection(Model model, CoordHeight start, int angle, int distance, bool isStaff) {
		Coord step = offsetByAngle[Utility.Mod(angle, 360)];
		CoordHeight current = start;
		for (int i = 0; i < distance; i++) {
			Coord nextCoord = current.coord + step;
			if (!model.pathfinding.IsWalkable(nextCoord)) break;
			int heightDif = model.pathfinding.GetAdjacentHeightLevelDif(nextCoord.m, nextCoord.n, current.height);
			if (heightDif == -99) break;
			CoordHeight next = new CoordHeight(nextCoord, current.height + heightDif);
			if (!model.pathfinding.IsWalkableBetweenCoords(current, next, isStaff)) break;
			current = next;
		}
		return current;
	}

	public static Coord operator +(Coord a, Coord b) {
		return new Coord(a.m + b.m, a.n + b.n);
	}

	public static Coord operator -(Coord a, Coord b) {
		return new Coord(a.m - b.m, a.n - b.n);
	}

	public override bool Equals(object obj) {
		Coord c = obj as Coord;
		return (object)c != null && c.m == m && c.n == n;
	}

	public override int GetHashCode() {
		int hash = 17;
		hash = hash * 23 + m;
		hash = hash * 23 + n;
		return hash;
	}

	public static bool operator ==(Coord one, Coord two) {
		if ((object)one == null || (object)two == null) return object.Equals(one, two);
		return one.m == two.m && one.n == two.n;
	}

	public static bool operator !=(Coord one, Coord two) {
		return !(one == two);
	}

	public override string ToString() {
		return "(" + m + ", " + n + ")";
	}
}
