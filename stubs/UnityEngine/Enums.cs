// Stand-in for the engine's small enums (UnityEngine) that the game names: the values it uses,
// with the engine's numbers.
namespace UnityEngine {
	public enum TextAnchor {
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public enum FullScreenMode {
		ExclusiveFullScreen = 0,
		FullScreenWindow = 1,
		Windowed = 3
	}

	public enum CursorMode {
		Auto = 0
	}

	public enum CursorLockMode {
		None = 0,
		Locked = 1,
		Confined = 2
	}

	public enum RenderMode {
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	public enum CameraClearFlags {
		Skybox = 1,
		SolidColor = 2,
		Depth = 3
	}

	public enum ShadowQuality {
		Disable = 0,
		All = 2
	}

	public enum TextureFormat {
		ARGB4444 = 2,
		ARGB32 = 5,
		RGB565 = 7,
		BGRA32 = 14,
		RGBAHalf = 17,
		RGBAFloat = 20
	}

	public enum RenderTextureFormat {
		ARGB32 = 0,
		ARGBHalf = 2,
		RGB565 = 4,
		ARGB4444 = 5,
		ARGBFloat = 11,
		BGRA32 = 20
	}

	public enum AudioType {
		OGGVORBIS = 14,
		WAV = 20
	}
}
