// Stands in for the engine's UIBehaviour (UnityEngine.EventSystems): the base of the UI components,
// with the engine messages as protected virtual methods so subclasses override them.
namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour {
		protected virtual void Awake() {
		}

		protected virtual void OnEnable() {
		}

		protected virtual void Start() {
		}

		protected virtual void OnDisable() {
		}

		protected virtual void OnDestroy() {
		}

		protected virtual void OnRectTransformDimensionsChange() {
		}

		public virtual bool IsActive() {
			return isActiveAndEnabled;
		}

		public bool IsDestroyed() {
			return this == null;
		}
	}
}
