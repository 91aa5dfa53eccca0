using System;
using System.Collections.Generic;

namespace CyneNex
{
	/// <summary>Uses A* to find the shortest path from one given <see cref="Node"/> to another with a uniform array of values as optional parameters providing context to check whether you can path between nodes.</summary>
	/// <typeparam name="Node">The class you're trying to pathfind between, must implement <see cref="IHasNeighbours{Node}"/>.</typeparam>
	/// <typeparam name="ParameterEnum">The enum type storing the parameters.</typeparam>
	public class Pathfinder<Node, ParameterEnum> where Node : class, IHasNeighbours<Node> where ParameterEnum : struct, IConvertible
	{
		private Func<Node, Node, Node, float> CalculateDistance;
		private Func<Node, Node, float> EstimateToDestination;
		private Func<Node, Node, ParameterEnum, bool> IsPathable;

		/// <summary>
		/// Generally all functions must fulfill:
		///		Node fromNode must meet Node lastNode.lastStep.neighbour, but not vise versa, i.e. we get to a node by following neighbours, but can't necessarily do a backwards traversal from a node to its neighbours
		/// </summary>
		public Pathfinder(Func<Node, Node, Node, float> CalculateDistance, Func<Node, Node, float> EstimateToDestination, Func<Node, Node, ParameterEnum, bool> IsPathable)
		{
			this.CalculateDistance = CalculateDistance;
			this.EstimateToDestination = EstimateToDestination;
			this.IsPathable = IsPathable;
			pathPool = new PathManager<Node>();
			queue = new PriorityQueue<float, Path<Node>>();
			closed = new HashSet<Node>();
		}

		private PathManager<Node> pathPool;
		private PriorityQueue<float, Path<Node>> queue;
		private HashSet<Node> closed;

		/// <summary>
		/// This returns the nodes with start on top, or null when no path fits within maxDistance.
		/// All search state is shared and cleared on return, so one instance can only run one
		/// search at a time.
		/// </summary>
		public Stack<Node> FindPath(Node start, Node destination, ParameterEnum parameters, int maxDistance, bool printToLog = false)
		{
			Path<Node> pathToReturn = null;

			queue.Enqueue(0, pathPool.StartPath(start));
			// Nodes are closed when first queued rather than when expanded, so each node keeps
			// the first queued path that reaches it.
			closed.Add(start);

			while (!queue.IsEmpty)
			{
				var lastStep = queue.Dequeue();
				if (lastStep.lastStep.Equals(destination))
				{
					pathToReturn = lastStep;
					break;
				}

				foreach (var adjacentNode in lastStep.lastStep.neighbours)
				{
					if (!closed.Contains(adjacentNode) && IsPathable(lastStep.lastStep, adjacentNode, parameters))
					{
						// The cost function gets the node before the current one (null at the
						// start), the current node and the neighbour. This lets the cost take the
						// previous step into account.
						var incrementalStepCost = CalculateDistance(lastStep.previousSteps == null ? default(Node) : lastStep.previousSteps.lastStep, lastStep.lastStep, adjacentNode);
						var path = pathPool.AddStepToPath(lastStep, adjacentNode, incrementalStepCost);
						var estimatedTotalCost = path.totalCost + EstimateToDestination(adjacentNode, destination);
						// A path whose estimate exceeds maxDistance is not queued, and its node stays
						// open, so a cheaper route can still reach it.
						if (estimatedTotalCost <= maxDistance)
						{
							queue.Enqueue(estimatedTotalCost, path);
							closed.Add(path.lastStep);
						}
					}
				}
			}
			Stack<Node> stack = null;
			if (pathToReturn != null)
			{
				stack = ConvertToStack(pathToReturn);
			}
			// Clearing the pool makes every Path reusable, so the stack must be built first.
			closed.Clear();
			pathPool.Clear();
			queue.Clear();
			return stack;
		}

		/// <summary>
		/// Enumeration runs last to first, so pushing puts the start on top. For example, A→B→C
		/// yields C, B, A, and A pops first.
		/// </summary>
		private Stack<Node> ConvertToStack(Path<Node> path)
		{
			var stack = new Stack<Node>();
			foreach (var pathSegment in path)
			{
				stack.Push(pathSegment);
			}
			return stack;
		}
	}
}
