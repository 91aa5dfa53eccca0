// Stands in for the engine's Component (UnityEngine): something attached to a GameObject. It is made
// only by GameObject.AddComponent or Instantiate; the lifecycle flags are kept by StandIn.Scene.
using System;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject m_GameObject;
		// Awake has run; OnEnable has run and OnDisable not since; Start has run.
		internal bool m_Awoken;
		internal bool m_Live;
		internal bool m_Started;

		public GameObject gameObject {
			get { return m_GameObject; }
		}

		public Transform transform {
			get { return m_GameObject.transform; }
		}

		public string tag {
			get { return m_GameObject.tag; }
			set { m_GameObject.tag = value; }
		}

		internal override string GetName() {
			return m_GameObject.name;
		}

		internal override void SetName(string value) {
			m_GameObject.name = value;
		}

		public T GetComponent<T>() {
			return m_GameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type) {
			return m_GameObject.GetComponent(type);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}
	}
}
