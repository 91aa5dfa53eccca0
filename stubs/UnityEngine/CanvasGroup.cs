// Stand-in for the engine's CanvasGroup (UnityEngine): alpha and raycast blocking for a UI subtree,
// held as plain values.
namespace UnityEngine {
	public class CanvasGroup : Behaviour {
		public float alpha { get; set; } = 1f;
		public bool blocksRaycasts { get; set; } = true;
	}
}
