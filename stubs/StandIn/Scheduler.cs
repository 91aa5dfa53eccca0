// Part of the engine stand-in (no engine counterpart): the coroutine scheduler behind
// MonoBehaviour.StartCoroutine. Waits: null or any other object (next frame, after Update),
// WaitForSeconds (scaled time), WaitForEndOfFrame, a nested IEnumerator (run in place), a Coroutine
// (until it ends) and AsyncOperation (until isDone).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StandIn {
	internal static class Scheduler {
		internal static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName) {
			if (routine == null) {
				Debug.LogError("Coroutine couldn't be started: the routine is null.");
				return null;
			}
			if (owner.m_GameObject.m_IsAsset || !owner.m_GameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Routine = routine;
			co.m_MethodName = methodName;
			co.m_Stack.Push(routine);
			running.Add(co);
			Advance(co);
			return co;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match) {
			foreach (Coroutine co in running) {
				if (co.m_Owner == (object)owner && !co.m_Done && match(co)) {
					co.m_Done = true;
				}
			}
		}

		// Runs the coroutine until it waits again or ends.
		static void Advance(Coroutine co) {
			while (!co.m_Done) {
				IEnumerator top = co.m_Stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					co.m_Done = true;
					Debug.LogException(e);
					return;
				}
				if (co.m_Done) {
					return;
				}
				if (!more) {
					co.m_Stack.Pop();
					if (co.m_Stack.Count == 0) {
						Complete(co);
						return;
					}
					continue;
				}
				object wait = top.Current;
				if (wait is IEnumerator nested) {
					co.m_Stack.Push(nested);
					continue;
				}
				Coroutine other = wait as Coroutine;
				if (other != null && other.m_Done) {
					continue;
				}
				if (other != null) {
					if (other.m_Waiters == null) {
						other.m_Waiters = new List<Coroutine>();
					}
					other.m_Waiters.Add(co);
				}
				co.m_Wait = wait;
				co.m_WaitFrame = Time.frameCount;
				if (wait is WaitForSeconds seconds) {
					co.m_ResumeTime = Time.time + seconds.m_Seconds;
				}
				return;
			}
		}

		// A coroutine that waits for this one goes on at once.
		static void Complete(Coroutine co) {
			co.m_Done = true;
			if (co.m_Waiters == null) {
				return;
			}
			foreach (Coroutine waiter in co.m_Waiters) {
				if (!waiter.m_Done && waiter.m_Wait == co) {
					Advance(waiter);
				}
			}
		}

		// After Update: everything not waiting for the end of the frame or for another coroutine.
		internal static void ResumeAfterUpdate() {
			foreach (Coroutine co in running.ToArray()) {
				object wait = co.m_Wait;
				if (co.m_Done || wait is WaitForEndOfFrame || wait is Coroutine || co.m_WaitFrame >= Time.frameCount) {
					continue;
				}
				if (wait is WaitForSeconds && Time.time < co.m_ResumeTime) {
					continue;
				}
				if (wait is AsyncOperation op && !op.isDone) {
					continue;
				}
				Advance(co);
			}
			running.RemoveAll(c => c.m_Done);
		}

		internal static void ResumeAtEndOfFrame() {
			foreach (Coroutine co in running.ToArray()) {
				if (!co.m_Done && co.m_Wait is WaitForEndOfFrame) {
					Advance(co);
				}
			}
			running.RemoveAll(c => c.m_Done);
		}
	}
}
