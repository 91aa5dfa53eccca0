// Stands in for the engine's coroutine types (UnityEngine): Coroutine, YieldInstruction,
// WaitForSeconds, WaitForEndOfFrame and AsyncOperation. StandIn.Scheduler runs them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class YieldInstruction {
	}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		// The running enumerator is on top; a yielded IEnumerator is pushed and runs nested.
		internal Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal int m_WaitFrame;
		internal float m_ResumeTime;
		internal bool m_Done;
		internal List<Coroutine> m_Waiters;

		internal Coroutine() {
		}
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float m_Seconds;

		public WaitForSeconds(float seconds) {
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {
	}

	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
	}
}
