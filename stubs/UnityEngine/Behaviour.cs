// Stands in for the engine's Behaviour (UnityEngine): a component that can be enabled and disabled.
// Turning it on or off in an active GameObject sends OnEnable or OnDisable.
using StandIn;

namespace UnityEngine {
	public class Behaviour : Component {
		internal bool m_Enabled = true;

		public bool enabled {
			get { return m_Enabled; }
			set {
				if (m_Enabled == value) {
					return;
				}
				m_Enabled = value;
				if (m_GameObject != null && m_GameObject.activeInHierarchy) {
					if (value) {
						Scene.Activate(this);
					} else {
						Scene.Disable(this);
					}
				}
			}
		}

		public bool isActiveAndEnabled {
			get { return m_Live; }
		}
	}
}
