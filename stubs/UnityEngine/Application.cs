// Stands in for the engine's Application (UnityEngine). Quit only raises StandIn.Player.QuitRequested;
// the host stops the frame loop on it.
namespace UnityEngine {
	public class Application {
		public static void Quit() {
			StandIn.Player.QuitRequested = true;
		}

		public static bool HasProLicense() {
			return false;
		}
	}
}
