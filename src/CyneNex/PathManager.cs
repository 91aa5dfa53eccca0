/*
 * Pools Path objects for the pathfinder so searches reuse them instead of allocating new ones.
 * Every created path is kept in allPaths, and Clear makes all of them available again at once.
 */
using System.Collections.Generic;

namespace CyneNex
{
	public class PathManager<Node> where Node : class
	{
		private Stack<Path<Node>> pathsToReuse = new Stack<Path<Node>>(100);
		private List<Path<Node>> allPaths = new List<Path<Node>>(100);

		private Path<Node> GetInstance()
		{
			Path<Node> path;
			if (pathsToReuse.Count > 0)
			{
				path = pathsToReuse.Pop();
			}
			else
			{
				path = new Path<Node>();
				allPaths.Add(path);
			}
			return path;
		}

		internal Path<Node> AddStepToPath(Path<Node> existingPath, Node extraStep, float stepCost)
		{
			var path = GetInstance();
			path.AssignEverything(extraStep, existingPath, existingPath.totalCost + stepCost);
			return path;
		}

		internal Path<Node> StartPath(Node start)
		{
			var path = GetInstance();
			path.AssignStart(start);
			return path;
		}

		/// <summary>
		/// After Clear, any path handed out earlier may be reassigned, so callers must be done with
		/// them before calling it.
		/// </summary>
		public void Clear()
		{
			pathsToReuse.Clear();
			foreach (var path in allPaths)
			{
				pathsToReuse.Push(path);
			}
		}
	}
}
