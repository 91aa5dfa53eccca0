using System;
using System.Collections;

/// <summary>
/// A coroutine that hands back one result through its finish callback, or reports a problem
/// through its exception callback. It counts as finished once the routine ends, whichever it
/// called.
/// </summary>
public class CoroutineJob<T> {
	private Func<Action<T>, Action<Exception>, object, IEnumerator> routine;
	private Action<Exception> onException;
	private object input;
	internal bool finished;
	internal bool hasResult;
	internal T result;

	public static CoroutineJob<T> Create(Func<Action<T>, Action<Exception>, object, IEnumerator> routine, Action<Exception> onException, object input) {
		return new CoroutineJob<T> { routine = routine, onException = onException, input = input };
	}

	internal IEnumerator Run() {
		yield return routine(OnFinish, onException, input);
		finished = true;
	}

	private void OnFinish(T value) {
		result = value;
		hasResult = true;
	}
}
