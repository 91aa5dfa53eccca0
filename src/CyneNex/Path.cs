using System.Collections;
using System.Collections.Generic;
namespace CyneNex
{
	/// <summary>
	/// This is a linked list from the newest step back to the start. Extended paths share their
	/// earlier steps, so reassigning one instance changes every path built on it.
	/// </summary>
	public class Path<Node> : IEnumerable<Node> where Node : class
	{
		// The most recent step
		public Node lastStep { get; private set; }

		// The path of steps before this one.
		public Path<Node> previousSteps { get; private set; }

		// The total cost to get to this step from the start of the path
		public float totalCost { get; private set; }

		public Path() { }

		/// <summary>
		/// Nodes are yielded from last to first.
		/// </summary>
		public IEnumerator<Node> GetEnumerator()
		{
			{
				var p = this;
				while (p != null)
				{
					yield return p.lastStep;
					p = p.previousSteps;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// The string prints from start to end by recursing through the earlier steps first.
		/// </summary>
		public override string ToString()
		{
			if (previousSteps != null)
			{
				return previousSteps + "," + lastStep;
			}
			else
			{
				return lastStep.ToString();
			}
		}

		/// <summary>
		/// This resets a pooled instance as a zero-cost start.
		/// </summary>
		public void AssignStart(Node start)
		{
			lastStep = start;
			previousSteps = null;
			totalCost = 0f;
		}

		public void AssignEverything(Node lastStep, Path<Node> previousSteps, float totalCost)
		{
			this.lastStep = lastStep;
			this.previousSteps = previousSteps;
			this.totalCost = totalCost;
		}
	}
}
