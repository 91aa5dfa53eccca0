// Stands in for the engine's UnityEventBase, UnityEvent and UnityEvent<T0> (UnityEngine.Events):
// listener lists. Invoke calls the listeners present when it starts, in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public abstract class UnityEventBase {
		internal readonly List<Delegate> m_Calls = new List<Delegate>();

		public void RemoveAllListeners() {
			m_Calls.Clear();
		}

		internal void Add(Delegate call) {
			m_Calls.Add(call);
		}

		// Removes every registration of that listener, as the engine does.
		internal void Remove(Delegate call) {
			m_Calls.RemoveAll(c => c.Equals(call));
		}
	}

	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) {
			Add(call);
		}

		public void RemoveListener(UnityAction call) {
			Remove(call);
		}

		public void Invoke() {
			foreach (Delegate call in m_Calls.ToArray()) {
				((UnityAction)call)();
			}
		}
	}

	public class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) {
			Add(call);
		}

		public void RemoveListener(UnityAction<T0> call) {
			Remove(call);
		}

		public void Invoke(T0 arg0) {
			foreach (Delegate call in m_Calls.ToArray()) {
				((UnityAction<T0>)call)(arg0);
			}
		}
	}
}
