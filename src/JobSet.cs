using System.Collections;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Runs jobs on the thread pool. Results can be read one by one in the order the jobs were added
/// (GetNextResult), or all together once every job is done (GetResults). The Wait methods are
/// coroutines that yield a frame at a time.
/// </summary>
public class JobSet<T> {
	private List<Job<T>> jobs = new List<Job<T>>();
	private int completeCount;
	private int readCount;

	public void Add(Job<T> job) {
		job.onComplete = OnJobComplete;
		jobs.Add(job);
	}

	private void OnJobComplete(Job<T> job) {
		Interlocked.Increment(ref completeCount);
	}

	public void DoJobsOnThreadPool() {
		foreach (Job<T> job in jobs) {
			job.DoOnThreadPool();
		}
	}

	/// <summary>
	/// Starts the jobs in order, never more than maxConcurrent unfinished at once.
	/// </summary>
	public IEnumerator DoJobsOnThreadPoolSlow(int maxConcurrent) {
		for (int i = 0; i < jobs.Count; i++) {
			while (i - Volatile.Read(ref completeCount) >= maxConcurrent) {
				yield return null;
			}
			jobs[i].DoOnThreadPool();
		}
	}

	public IEnumerator WaitUntilFinished() {
		while (Volatile.Read(ref completeCount) < jobs.Count) {
			yield return null;
		}
	}

	/// <summary>
	/// True while some job's result has not been read with GetNextResult.
	/// </summary>
	public bool HasResults() {
		return readCount < jobs.Count;
	}

	public IEnumerator WaitUntilNextResult() {
		while (HasResults() && !jobs[readCount].complete) {
			yield return null;
		}
	}

	/// <summary>
	/// The next job's result once it has finished (null for a job that failed), or default when
	/// it has not.
	/// </summary>
	public T GetNextResult() {
		if (HasResults() && jobs[readCount].complete) {
			return jobs[readCount++].result;
		}
		return default(T);
	}

	/// <summary>
	/// The results of the finished jobs in the order the jobs were added, leaving out nulls from
	/// failed jobs.
	/// </summary>
	public List<T> GetResults() {
		List<T> results = new List<T>();
		foreach (Job<T> job in jobs) {
			if (job.complete && job.result != null) {
				results.Add(job.result);
			}
		}
		return results;
	}
}
