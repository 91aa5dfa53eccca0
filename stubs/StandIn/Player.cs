// Part of the engine stand-in (no engine counterpart): the frame loop the host and tests drive, and
// their way to feed Input and Screen. One Step is one engine frame: Time and Input advance; Start
// reaches live components that have not started; then Update, the coroutines waiting for the next
// frame (or for their seconds, or an AsyncOperation), LateUpdate, the cameras' OnRenderImage, the
// coroutines waiting for the end of the frame, and last the Destroy calls of the frame.
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

namespace StandIn {
	public static class Player {
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static double s_LastStep;

		// The length of a frame in seconds; 0 uses the real time since the last Step (at most 1/3 s,
		// as the engine's maximum delta).
		public static float FixedDeltaTime { get; set; } = 1f / 60f;

		// Set by Application.Quit.
		public static bool QuitRequested { get; internal set; }

		public static void Step() {
			double now = s_Clock.Elapsed.TotalSeconds;
			float delta = FixedDeltaTime > 0f ? FixedDeltaTime : Mathf.Min((float)(now - s_LastStep), 1f / 3f);
			s_LastStep = now;
			Time.Advance(delta);
			Input.NextFrame();
			foreach (Component c in Scene.updatable.ToArray()) {
				if (c.m_Live && !c.m_Started && !c.m_Destroyed) {
					c.m_Started = true;
					Messages.Send(c, Messages.For(c.GetType()).Start);
				}
			}
			RunUpdate(false);
			Scheduler.ResumeAfterUpdate();
			RunUpdate(true);
			RenderCameras();
			Scheduler.ResumeAtEndOfFrame();
			Scene.ProcessDestroys();
		}

		public static void Step(int frames) {
			for (int i = 0; i < frames; i++) {
				Step();
			}
		}

		static void RunUpdate(bool late) {
			foreach (Component c in Scene.updatable.ToArray()) {
				if (c.m_Live && c.m_Started && !c.m_Destroyed) {
					Messages m = Messages.For(c.GetType());
					Messages.Send(c, late ? m.LateUpdate : m.Update);
				}
			}
		}

		// Each enabled camera renders a blank frame of its size: the enabled components beside it
		// get it in OnRenderImage (source, destination), as the engine sends them after rendering.
		static void RenderCameras() {
			foreach (GameObject go in Scene.objects.ToArray()) {
				Camera camera = go.GetComponent<Camera>();
				if (camera == null || !camera.isActiveAndEnabled) {
					continue;
				}
				foreach (Component c in go.m_Components.ToArray()) {
					MethodInfo m = c.GetType().GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (m != null && c.m_Live) {
						RenderTexture frame = new RenderTexture(camera.pixelWidth, camera.pixelHeight, 24, RenderTextureFormat.ARGB32);
						try {
							m.Invoke(c, new object[] { frame, null });
						} catch (TargetInvocationException e) {
							UnityEngine.Debug.LogException(e.InnerException);
						}
					}
				}
			}
		}

		// For tests: every live object is dropped at once (marked destroyed, no OnDisable or
		// OnDestroy), coroutines and pending destroys are forgotten, and Time, Input, the screen
		// size and QuitRequested start over. Registered assets stay (Assets.Clear drops them).
		public static void Reset() {
			Scene.Clear();
			Time.Reset();
			Input.Reset();
			Screen.SetSize(1920, 1080);
			QuitRequested = false;
		}

		public static void SetScreenSize(int width, int height) {
			Screen.SetSize(width, height);
		}

		public static void PressKey(KeyCode key) {
			Input.Queue((int)key, true);
		}

		public static void ReleaseKey(KeyCode key) {
			Input.Queue((int)key, false);
		}

		// 0 left, 1 right, 2 middle.
		public static void PressMouseButton(int button) {
			Input.Queue(-1 - button, true);
		}

		public static void ReleaseMouseButton(int button) {
			Input.Queue(-1 - button, false);
		}

		// Screen pixels from the lower-left corner; Input.mousePosition follows at once.
		public static void MovePointer(float x, float y) {
			Input.MovePointer(new Vector3(x, y, 0f));
		}

		public static void Scroll(float x, float y) {
			Input.Scroll(new Vector2(x, y));
		}

		// Becomes Input.inputString for the next frame.
		public static void TypeText(string text) {
			Input.Type(text);
		}
	}
}
