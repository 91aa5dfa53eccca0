// Stand-in for the engine's ScreenCapture (UnityEngine): nothing is drawn, so a screenshot is a
// black PNG of the screen's size.
using System.IO;
using StandIn;

namespace UnityEngine {
	public static class ScreenCapture {
		public static void CaptureScreenshot(string filename) {
			int w = Screen.width, h = Screen.height;
			Color[] pixels = new Color[w * h];
			for (int i = 0; i < pixels.Length; i++) {
				pixels[i] = Color.black;
			}
			try {
				File.WriteAllBytes(filename, Png.Encode(w, h, pixels));
			} catch (IOException e) {
				// The engine only logs a screenshot it cannot write.
				Debug.LogError("Failed to store screen shot (" + filename + "): " + e.Message);
			}
		}
	}
}
