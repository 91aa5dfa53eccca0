// Stands in for the engine's Screen and Resolution (UnityEngine). The window is 1920x1080 unless the
// game (SetResolution) or the host (StandIn.Player.SetScreenSize) changes it; the display itself is
// a fixed 1920x1080 at 60 Hz.
namespace UnityEngine {
	public struct Resolution {
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString() {
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	public class Screen {
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

		public static Resolution currentResolution {
			get { return Make(1920, 1080); }
		}

		public static Resolution[] resolutions {
			get { return new Resolution[] { Make(1280, 720), Make(1366, 768), Make(1600, 900), Make(1920, 1080) }; }
		}

		static Resolution Make(int w, int h) {
			Resolution r = new Resolution();
			r.width = w;
			r.height = h;
			r.refreshRate = 60;
			return r;
		}

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) {
			fullScreenMode = fullscreenMode;
			SetSize(width, height);
		}

		public static void SetResolution(int width, int height, bool fullscreen) {
			SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
		}

		// Root RectTransforms that fill the screen (and their children) hear about the change.
		internal static void SetSize(int w, int h) {
			width = w;
			height = h;
			foreach (GameObject go in StandIn.Scene.objects) {
				if (!go.m_Destroyed && go.transform.m_Parent == null && go.transform is RectTransform rt) {
					rt.CheckDimensions();
				}
			}
		}
	}
}
