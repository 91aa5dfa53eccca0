using UnityEngine;
using UnityStandardAssets.ImageEffects;

public partial class CameraControl
{
	/// <summary>
	/// Builds the world camera as the start scene held it, for the start to call once after
	/// UIKit.Init: a root carrying CameraControl and LineManager (the pan point the camera orbits),
	/// its child "Camera" (the world view, with the screenshot camera and image effects), and under
	/// that "WorldUICamera" (the world canvas's camera) and "Listener" (the UI sound source, with
	/// "MusicSource" below it). Init and SwitchToMenuMode are left to the start.
	/// </summary>
	public static CameraControl Create()
	{
		int ui = LayerMask.NameToLayer("UI");
		int worldUI = LayerMask.NameToLayer("WorldUI");
		int backUI = LayerMask.NameToLayer("BackUI");

		GameObject root = new GameObject("WorldCamera");

		GameObject cameraObject = new GameObject("Camera");
		cameraObject.transform.SetParent(root.transform, false);
		Camera camera = cameraObject.AddComponent<Camera>();
		// Between the back UI (-2) and the screen UI (1); the back camera clears the screen.
		camera.depth = -1;
		camera.clearFlags = CameraClearFlags.Depth;
		camera.cullingMask = ~((1 << ui) | (1 << worldUI) | (1 << backUI));
		cameraObject.AddComponent<TakeScreenshotCamera>().enabled = false;
		cameraObject.AddComponent<BlurOptimized>().enabled = false;
		cameraObject.AddComponent<ColorCorrectionCurves>().enabled = false;
		cameraObject.AddComponent<Antialiasing>();

		GameObject worldUICameraObject = new GameObject("WorldUICamera");
		worldUICameraObject.transform.SetParent(cameraObject.transform, false);
		Camera worldUICamera = worldUICameraObject.AddComponent<Camera>();
		worldUICamera.depth = 0;
		worldUICamera.clearFlags = CameraClearFlags.Depth;
		worldUICamera.cullingMask = 1 << worldUI;
		if (UIKit.worldCanvas != null) {
			UIKit.worldCanvas.worldCamera = worldUICamera;
		}

		GameObject listener = new GameObject("Listener");
		listener.transform.SetParent(cameraObject.transform, false);
		listener.AddComponent<CameraListener>();
		listener.AddComponent<AudioSource>().playOnAwake = false;

		GameObject music = new GameObject("MusicSource");
		music.transform.SetParent(listener.transform, false);
		AudioSource musicSource = music.AddComponent<AudioSource>();
		musicSource.playOnAwake = false;
		musicSource.loop = true;

		root.AddComponent<LineManager>();
		return root.AddComponent<CameraControl>();
	}
}
