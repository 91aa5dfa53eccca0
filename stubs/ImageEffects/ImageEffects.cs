// Stands in for the engine's Standard Assets image effects (UnityStandardAssets.ImageEffects):
// camera components that only draw, so they hold nothing but their enabled state.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
	public class Antialiasing : MonoBehaviour {
	}

	public class BlurOptimized : MonoBehaviour {
		public bool IsSupported() {
			return true;
		}
	}

	public class ColorCorrectionCurves : MonoBehaviour {
	}
}
