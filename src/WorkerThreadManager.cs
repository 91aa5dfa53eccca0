using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs work off the render and model threads, on the thread pool. An unmanaged job is not
/// tracked: it hands its results back itself (through ModelThread.Do, RenderThread.Do or a field
/// the caller polls), and an exception it throws is only logged.
/// </summary>
public class WorkerThreadManager : MonoBehaviour
{
	public void AddUnmanagedJob(Action job)
	{
		ThreadPool.QueueUserWorkItem(state => {
			try {
				job();
			} catch (Exception e) {
				Debug.LogException(e);
			}
		});
	}
}
