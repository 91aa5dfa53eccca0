/*
 * Keeps one lazily created pool of T instances per type argument, shared across threads:
 * GetInstance pops a returned instance or makes a new one, and Return pushes an instance back for
 * later reuse.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// GenericPool that can be used from several threads at once (the model and render threads share
/// these pools).
/// </summary>
public class ConcurrentGenericPool<T> where T : new() {
	private Stack<T> stack;
	private Func<T> creator;

	protected ConcurrentGenericPool(Func<T> creator) {
		stack = new Stack<T>();
		this.creator = creator;
	}

	protected T GetInstancePrivate() {
		lock (stack) {
			if (stack.Count > 0) {
				return stack.Pop();
			}
		}
		// Runs outside the lock, so two threads that both find the stack empty each build their
		// own instance.
		return creator();
	}

	protected virtual void ReturnToPool(T o) {
		lock (stack) {
			stack.Push(o);
		}
	}

	private static readonly object poolLock = new object();
	private static ConcurrentGenericPool<T> pool;

	private static ConcurrentGenericPool<T> GetPool() {
		// The lock makes racing first callers share a single pool.
		lock (poolLock) {
			if (pool == null) {
				pool = new ConcurrentGenericPool<T>(Creator);
			}
			return pool;
		}
	}

	private static T Creator() {
		return new T();
	}

	public static T GetInstance() {
		return GetPool().GetInstancePrivate();
	}

	public static void Return(T t) {
		GetPool().ReturnToPool(t);
	}
}

public static class ConcurrentGenericPoolExtensions {
	public static void ReturnToConcurrentGenericPool<T>(this T o) where T : new() {
		ConcurrentGenericPool<T>.Return(o);
	}
}
