// Stands in for the engine's QualitySettings (UnityEngine): a plain holder.
namespace UnityEngine {
	public class QualitySettings {
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
	}
}
