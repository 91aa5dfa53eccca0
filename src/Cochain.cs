using System;
using System.Collections;

/// <summary>
/// Chains work after a coroutine: StartCoroutine(new Cochain(routine).ThenAction(action)) runs
/// routine to its end, then action.
/// </summary>
public class Cochain {
	private IEnumerator first;

	public Cochain(IEnumerator first) {
		this.first = first;
	}

	public IEnumerator ThenAction(Action action) {
		yield return first;
		action();
	}
}
