// Stands in for the engine's Input (UnityEngine). The host and tests feed it through StandIn.Player
// (keys, mouse buttons, pointer, scroll, typed text); presses and releases queue up and take effect
// at the start of the next frame, so the Down and Up flags last exactly one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Input {
		// Mouse buttons queue as -1 - button.
		static readonly List<KeyValuePair<int, bool>> s_Queue = new List<KeyValuePair<int, bool>>();
		static readonly HashSet<int> s_Held = new HashSet<int>();
		static readonly HashSet<int> s_Down = new HashSet<int>();
		static readonly HashSet<int> s_Up = new HashSet<int>();
		static Vector3 s_Pointer;
		static Vector3 s_LastPointer;
		static Vector2 s_PointerDelta;
		static Vector2 s_PendingScroll;
		static string s_PendingText = "";

		public static bool GetKey(KeyCode key) {
			return s_Held.Contains((int)key);
		}

		public static bool GetKeyDown(KeyCode key) {
			return s_Down.Contains((int)key);
		}

		public static bool GetKeyUp(KeyCode key) {
			return s_Up.Contains((int)key);
		}

		public static bool GetMouseButton(int button) {
			return s_Held.Contains(-1 - button);
		}

		public static bool GetMouseButtonDown(int button) {
			return s_Down.Contains(-1 - button);
		}

		public static bool GetMouseButtonUp(int button) {
			return s_Up.Contains(-1 - button);
		}

		// Screen pixels from the lower-left corner.
		public static Vector3 mousePosition {
			get { return s_Pointer; }
		}

		public static Vector2 mouseScrollDelta { get; private set; }

		// The characters typed since the last frame.
		public static string inputString { get; private set; } = "";

		// The mouse axes are the pointer's movement over the last frame, at the engine's default
		// sensitivity of 0.1 per pixel.
		public static float GetAxisRaw(string axisName) {
			switch (axisName) {
				case "Mouse X":
					return s_PointerDelta.x * 0.1f;
				case "Mouse Y":
					return s_PointerDelta.y * 0.1f;
				case "Mouse ScrollWheel":
					return mouseScrollDelta.y * 0.1f;
			}
			throw new ArgumentException("Input Axis " + axisName + " is not setup.");
		}

		internal static void Queue(int code, bool press) {
			s_Queue.Add(new KeyValuePair<int, bool>(code, press));
		}

		internal static void MovePointer(Vector3 position) {
			s_Pointer = position;
		}

		internal static void Scroll(Vector2 delta) {
			s_PendingScroll += delta;
		}

		internal static void Type(string text) {
			s_PendingText += text;
		}

		internal static void NextFrame() {
			s_Down.Clear();
			s_Up.Clear();
			foreach (KeyValuePair<int, bool> e in s_Queue) {
				if (e.Value && s_Held.Add(e.Key)) {
					s_Down.Add(e.Key);
				} else if (!e.Value && s_Held.Remove(e.Key)) {
					s_Up.Add(e.Key);
				}
			}
			s_Queue.Clear();
			mouseScrollDelta = s_PendingScroll;
			s_PendingScroll = Vector2.zero;
			s_PointerDelta = s_Pointer - s_LastPointer;
			s_LastPointer = s_Pointer;
			inputString = s_PendingText;
			s_PendingText = "";
		}

		internal static void Reset() {
			s_Queue.Clear();
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
			s_Pointer = s_LastPointer = Vector3.zero;
			s_PointerDelta = s_PendingScroll = mouseScrollDelta = Vector2.zero;
			s_PendingText = inputString = "";
		}
	}
}
