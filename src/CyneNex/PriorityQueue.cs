/*
 * Hands out values lowest priority first, using a SortedList that holds one pooled queue per
 * distinct priority, so values with equal priority leave first-in first-out.
 */
using System.Collections.Generic;

namespace CyneNex
{
	internal class PriorityQueue<P, V> where P : System.IComparable
	{
		private SortedList<P, Queue<V>> list = new SortedList<P, Queue<V>>();

		public void Enqueue(P priority, V value)
		{
			Queue<V> q;
			if (!list.TryGetValue(priority, out q))
			{
				q = QueuePool<V>.GetQueue();
				list.Add(priority, q);
			}
			q.Enqueue(value);
		}

		public V Dequeue()
		{
			// will throw an exception when empty
			var k = list.Keys[0];
			Queue<V> q = list[k];
			var v = q.Dequeue();

			// An emptied queue goes back to the pool and its key is removed, which keeps IsEmpty
			// accurate.
			if (q.Count == 0)
			{
				list[k].ReturnToQueuePool();
				list.Remove(k);
			}
			return v;
		}

		public bool IsEmpty
		{
			get { return list.Count == 0; }
		}

		internal void Clear()
		{
			foreach (var v in list.Values)
			{
				v.ReturnToQueuePool();
			}
			list.Clear();
		}
	}
}
