using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// One piece of work for the thread pool. complete turns true once result is set; work that
/// throws is logged and leaves result at default.
/// </summary>
public class Job<T> {
	private Func<T> work;
	public T result;
	public volatile bool complete;
	internal Action<Job<T>> onComplete;

	public static Job<T> Create(Func<T> work) {
		return new Job<T> { work = work };
	}

	public void DoOnThreadPool() {
		ThreadPool.QueueUserWorkItem(state => Run());
	}

	private void Run() {
		try {
			result = work();
		} catch (Exception e) {
			Debug.LogException(e);
		}
		complete = true;
		if (onComplete != null) onComplete(this);
	}
}
