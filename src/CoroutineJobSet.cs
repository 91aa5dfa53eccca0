using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs each job as its own coroutine on the Backbone, starting yieldEveryX of them per frame, so
/// file loads overlap.
/// </summary>
public class CoroutineJobSet<T> {
	private List<CoroutineJob<T>> jobs = new List<CoroutineJob<T>>();
	public int yieldEveryX = 1;

	public void Add(CoroutineJob<T> job) {
		jobs.Add(job);
	}

	public IEnumerator DoJobsOnSeparateCoroutines() {
		for (int i = 0; i < jobs.Count; i++) {
			SingletonPrefab<Backbone>.instance.StartCoroutine(jobs[i].Run());
			if ((i + 1) % yieldEveryX == 0) {
				yield return null;
			}
		}
	}

	public IEnumerator WaitUntilFinished() {
		foreach (CoroutineJob<T> job in jobs) {
			while (!job.finished) {
				yield return null;
			}
		}
	}

	/// <summary>
	/// The results handed back so far, in the order the jobs were added.
	/// </summary>
	public IEnumerable<T> GetResults() {
		List<T> results = new List<T>();
		foreach (CoroutineJob<T> job in jobs) {
			if (job.hasResult) {
				results.Add(job.result);
			}
		}
		return results;
	}
}
