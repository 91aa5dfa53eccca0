using System.Collections.Generic;

namespace CyneNex
{
	/// <summary>
	/// A node the pathfinder can walk from: the nodes one step away.
	/// </summary>
	public interface IHasNeighbours<N>
	{
		HashSet<N> neighbours { get; }
	}
}
