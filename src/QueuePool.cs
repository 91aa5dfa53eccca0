/*
 * Pools Queue<T> objects per element type through one static pool that GetQueue creates on its
 * first call; ReturnQueue hands a queue back, and it is emptied before it reaches the base pool.
 */
using System;
using System.Collections.Generic;

public class QueuePool<T> : ConcurrentGenericPool<Queue<T>>
{
	private static QueuePool<T> queuePool;
	
	protected QueuePool(Func<Queue<T>> creator) : base(creator) {}
	
	protected override void ReturnToPool(Queue<T> queue)
	{
		// Clearing first means a later borrower does not see the previous user's items.
		queue.Clear ();
		base.ReturnToPool(queue);
	}
	
	private static Queue<T> Creator()
	{
		return new Queue<T>();
	}
	
	public static Queue<T> GetQueue()
	{
		if(queuePool == null)
		{
			queuePool = new QueuePool<T>(Creator);
		}
		return queuePool.GetInstancePrivate();
	}
	
	public static void ReturnQueue(Queue<T> queue)
	{
		queuePool.ReturnToPool(queue);
	}
}
