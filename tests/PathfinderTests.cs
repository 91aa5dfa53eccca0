/*
 * Tests a generic pathfinder on small grids whose cells link to their four side neighbours. Finder
 * builds one with unit step cost, a Manhattan-distance estimate and a rule that only unblocked
 * cells may be entered. The tests check that paths run from start to goal and avoid blocked cells.
 * They also check that null comes back when the goal is cut off or too far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneNex;
using Xunit;

public class PathfinderTests {
	enum Walk { Any }

	class Cell : IHasNeighbours<Cell> {
		public int x, y;
		public bool blocked;
		public HashSet<Cell> neighbours { get; } = new HashSet<Cell>();
	}

	static Cell[,] Grid(int w, int h) {
		var g = new Cell[w, h];
		for (int x = 0; x < w; x++) for (int y = 0; y < h; y++) g[x, y] = new Cell { x = x, y = y };
		// Links are added in a second pass so that every neighbour cell already exists.
		for (int x = 0; x < w; x++) for (int y = 0; y < h; y++) {
			if (x > 0) g[x, y].neighbours.Add(g[x - 1, y]);
			if (x < w - 1) g[x, y].neighbours.Add(g[x + 1, y]);
			if (y > 0) g[x, y].neighbours.Add(g[x, y - 1]);
			if (y < h - 1) g[x, y].neighbours.Add(g[x, y + 1]);
		}
		return g;
	}

	static Pathfinder<Cell, Walk> Finder() {
		return new Pathfinder<Cell, Walk>((prev, a, b) => 1f, (a, b) => Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y), (a, b, p) => !b.blocked);
	}

	[Fact]
	public void FindsShortestPathAroundAWallWithStartOnTop() {
		var g = Grid(5, 5);
		for (int y = 0; y < 4; y++) g[2, y].blocked = true;
		var finder = Finder();
		var path = finder.FindPath(g[0, 0], g[4, 0], Walk.Any, 100);
		Assert.NotNull(path);
		Assert.Same(g[0, 0], path.Peek());
		Assert.Same(g[4, 0], path.Last());
		// Down 4 along x=0, right 4 along y=4, up 4: that is 12 steps, so 13 cells counting both
		// ends.
		Assert.Equal(13, path.Count);
		Assert.DoesNotContain(path, c => c.blocked);
		// The shared search state is cleared, so a second search on the same finder works too.
		var again = finder.FindPath(g[4, 4], g[0, 4], Walk.Any, 100);
		Assert.Equal(5, again.Count);
	}

	[Fact]
	public void ReturnsNullWhenUnreachableOrBeyondMaxDistance() {
		var g = Grid(4, 1);
		var finder = Finder();
		// Three unit steps exceed the limit of 2.
		Assert.Null(finder.FindPath(g[0, 0], g[3, 0], Walk.Any, 2));
		g[2, 0].blocked = true;
		Assert.Null(finder.FindPath(g[0, 0], g[3, 0], Walk.Any, 100));
		// A node first reached by a step beyond maxDistance is still reached by a cheaper route.
		var square = Grid(2, 2);
		var costly = new Pathfinder<Cell, Walk>((prev, a, b) => a == square[0, 0] && b == square[1, 0] ? 10f : 1f, (a, b) => 0f, (a, b, p) => true);
		// The route round costs 3 against 10 for the direct step, so it stays within 5 and gives 4
		// cells.
		Assert.Equal(4, costly.FindPath(square[0, 0], square[1, 0], Walk.Any, 5).Count);
	}
}
