// Part of the engine stand-in (no engine counterpart): what the engine's ExecuteEvents and
// GraphicRaycaster do for the event system, and the helpers the host and tests use to reach the UI.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StandIn {
	// ExecuteEvents: an event goes to every active and enabled component of the object that
	// handles it; an exception in a handler is logged and the others still run.
	internal static class UIDispatch {
		static bool Sendable(Component c) {
			Behaviour b = c as Behaviour;
			return b == null || b.isActiveAndEnabled;
		}

		internal static bool CanHandle<T>(GameObject go) where T : class {
			if (go == null) {
				return false;
			}
			foreach (Component c in go.m_Components) {
				if (c is T && Sendable(c)) {
					return true;
				}
			}
			return false;
		}

		internal static bool Execute<T>(GameObject target, Action<T> call) where T : class {
			if (target == null) {
				return false;
			}
			bool handled = false;
			foreach (Component c in target.m_Components.ToArray()) {
				T handler = c as T;
				if (handler == null || !Sendable(c)) {
					continue;
				}
				handled = true;
				try {
					call(handler);
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
			return handled;
		}

		// The object itself or its nearest ancestor that handles T.
		internal static GameObject GetEventHandler<T>(GameObject root) where T : class {
			if (root == null) {
				return null;
			}
			for (Transform t = root.transform; t != null; t = t.parent) {
				if (CanHandle<T>(t.gameObject)) {
					return t.gameObject;
				}
			}
			return null;
		}

		internal static GameObject ExecuteHierarchy<T>(GameObject root, Action<T> call) where T : class {
			GameObject handler = GetEventHandler<T>(root);
			Execute(handler, call);
			return handler;
		}
	}

	// GraphicRaycaster: the active, enabled raycast-target graphics under a screen point, in canvases
	// that have an enabled GraphicRaycaster, topmost first: a higher camera depth (screen-space
	// overlay highest), then a higher canvas sorting order, then drawn later (deeper or a later
	// sibling). A CanvasGroup that does not block raycasts and a RectMask2D the point is outside of
	// exclude their subtree, up to a canvas that overrides sorting. A screen-space canvas covers the
	// screen; a world-space one is seen through its worldCamera.
	internal static class UIRaycast {
		struct Hit {
			internal GameObject gameObject;
			internal float cameraDepth;
			internal int sortingOrder;
			internal int order;
		}

		struct Context {
			internal bool raycast;
			internal bool blocked;
			internal int sortingOrder;
			internal float cameraDepth;
		}

		internal static GameObject Topmost(Vector2 screen) {
			List<GameObject> hits = RaycastAll(screen);
			return hits.Count > 0 ? hits[0] : null;
		}

		internal static List<GameObject> RaycastAll(Vector2 screen) {
			List<Hit> hits = new List<Hit>();
			int order = 0;
			foreach (Canvas canvas in RootCanvases()) {
				Vector3 point;
				if (!PointOnCanvas(canvas, screen, out point)) {
					continue;
				}
				Camera camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
				Context context = new Context { cameraDepth = camera != null ? camera.depth : float.MaxValue, sortingOrder = canvas.sortingOrder };
				Walk(canvas.transform, context, point, hits, ref order);
			}
			hits.Sort((a, b) => a.cameraDepth != b.cameraDepth ? b.cameraDepth.CompareTo(a.cameraDepth)
				: a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder)
				: b.order.CompareTo(a.order));
			List<GameObject> result = new List<GameObject>();
			foreach (Hit hit in hits) {
				result.Add(hit.gameObject);
			}
			return result;
		}

		static void Walk(Transform t, Context context, Vector3 point, List<Hit> hits, ref int order) {
			GameObject go = t.gameObject;
			if (!go.activeSelf) {
				return;
			}
			Canvas canvas = go.GetComponent<Canvas>();
			if (canvas != null && canvas.enabled) {
				if (canvas.overrideSorting) {
					context.sortingOrder = canvas.sortingOrder;
					context.blocked = false;
				}
				GraphicRaycaster raycaster = go.GetComponent<GraphicRaycaster>();
				context.raycast = raycaster != null && raycaster.enabled;
			}
			CanvasGroup group = go.GetComponent<CanvasGroup>();
			if (group != null && group.enabled && !group.blocksRaycasts) {
				context.blocked = true;
			}
			RectMask2D mask = go.GetComponent<RectMask2D>();
			if (mask != null && mask.enabled && !Contains(t as RectTransform, point)) {
				context.blocked = true;
			}
			Graphic graphic = go.GetComponent<Graphic>();
			if (context.raycast && !context.blocked && graphic != null && graphic.enabled && graphic.raycastTarget && Contains(t as RectTransform, point)) {
				hits.Add(new Hit { gameObject = go, cameraDepth = context.cameraDepth, sortingOrder = context.sortingOrder, order = order });
			}
			order++;
			for (int i = 0; i < t.childCount; i++) {
				Walk(t.GetChild(i), context, point, hits, ref order);
			}
		}

		static bool Contains(RectTransform rt, Vector3 point) {
			if (rt == null) {
				return false;
			}
			Vector3 local = rt.InverseTransformPoint(point);
			Rect r = rt.rect;
			return local.x >= r.xMin && local.x < r.xMax && local.y >= r.yMin && local.y < r.yMax;
		}

		// The active, enabled canvases with no canvas above them.
		internal static List<Canvas> RootCanvases() {
			List<Canvas> roots = new List<Canvas>();
			foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType(typeof(Canvas))) {
				if (canvas.enabled && RootCanvasOf(canvas.transform) == canvas) {
					roots.Add(canvas);
				}
			}
			return roots;
		}

		static Canvas RootCanvasOf(Transform t) {
			Canvas root = null;
			for (; t != null; t = t.parent) {
				Canvas canvas = t.GetComponent<Canvas>();
				if (canvas != null) {
					root = canvas;
				}
			}
			return root;
		}

		// Where the screen point lies on the canvas's plane, in world space.
		static bool PointOnCanvas(Canvas canvas, Vector2 screen, out Vector3 point) {
			Transform t = canvas.transform;
			RectTransform rt = t as RectTransform;
			point = Vector3.zero;
			if (canvas.renderMode != RenderMode.WorldSpace) {
				if (rt == null || Screen.width <= 0 || Screen.height <= 0) {
					return false;
				}
				Rect r = rt.rect;
				point = t.TransformPoint(new Vector3(r.xMin + screen.x * r.width / Screen.width, r.yMin + screen.y * r.height / Screen.height, 0f));
				return true;
			}
			Camera camera = canvas.worldCamera;
			if (camera == null || camera.pixelWidth <= 0 || camera.pixelHeight <= 0) {
				return false;
			}
			Ray ray = camera.ViewportPointToRay(new Vector3(screen.x / camera.pixelWidth, screen.y / camera.pixelHeight, 0f));
			Vector3 origin = t.InverseTransformPoint(ray.origin);
			Vector3 direction = t.InverseTransformDirection(ray.direction);
			if (direction.z == 0f || -origin.z / direction.z < 0f) {
				return false;
			}
			point = t.TransformPoint(origin + direction * (-origin.z / direction.z));
			return true;
		}

		// A screen point in an object's own space, on the plane of its root canvas.
		internal static Vector2 ScreenToLocal(RectTransform rt, Vector2 screen) {
			Canvas canvas = RootCanvasOf(rt);
			Vector3 point;
			if (canvas == null || !PointOnCanvas(canvas, screen, out point)) {
				return Vector2.zero;
			}
			return rt.InverseTransformPoint(point);
		}

		// The screen position of the centre of an object's rect (of its transform if it has no rect).
		internal static Vector2 ScreenCenter(GameObject go) {
			Transform t = go.transform;
			RectTransform rt = t as RectTransform;
			Vector3 world = t.position;
			if (rt != null) {
				Rect rect = rt.rect;
				world = rt.TransformPoint(new Vector3(rect.x + rect.width / 2f, rect.y + rect.height / 2f, 0f));
			}
			Canvas canvas = RootCanvasOf(t);
			if (canvas == null) {
				return Vector2.zero;
			}
			if (canvas.renderMode == RenderMode.WorldSpace) {
				Camera camera = canvas.worldCamera;
				if (camera == null) {
					return Vector2.zero;
				}
				Vector3 viewport = camera.WorldToViewportPoint(world);
				return new Vector2(viewport.x * camera.pixelWidth, viewport.y * camera.pixelHeight);
			}
			RectTransform canvasRect = canvas.transform as RectTransform;
			if (canvasRect == null) {
				return Vector2.zero;
			}
			Vector3 local = canvasRect.InverseTransformPoint(world);
			Rect r = canvasRect.rect;
			return new Vector2((local.x - r.xMin) * Screen.width / r.width, (local.y - r.yMin) * Screen.height / r.height);
		}
	}

	// For the host (`clickui NAME`) and tests.
	public static class UIInput {
		// The first active object with that name under a canvas, in drawing order, preferring one
		// that a CanvasGroup does not keep from raycasts.
		public static GameObject Find(string name) {
			GameObject blockedMatch = null;
			foreach (Canvas canvas in UIRaycast.RootCanvases()) {
				GameObject found = Find(canvas.transform, name, false, ref blockedMatch);
				if (found != null) {
					return found;
				}
			}
			return blockedMatch;
		}

		static GameObject Find(Transform t, string name, bool blocked, ref GameObject blockedMatch) {
			if (!t.gameObject.activeSelf) {
				return null;
			}
			CanvasGroup group = t.GetComponent<CanvasGroup>();
			if (group != null && group.enabled && !group.blocksRaycasts) {
				blocked = true;
			}
			if (t.name == name) {
				if (!blocked) {
					return t.gameObject;
				}
				if (blockedMatch == null) {
					blockedMatch = t.gameObject;
				}
			}
			for (int i = 0; i < t.childCount; i++) {
				GameObject found = Find(t.GetChild(i), name, blocked, ref blockedMatch);
				if (found != null) {
					return found;
				}
			}
			return null;
		}

		// Pointer enter, down, up and click on the object (each to the handler the engine would
		// pick from that object up); false when the object is missing or inactive.
		public static bool Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left) {
			if (target == null || !target.activeInHierarchy) {
				return false;
			}
			EventSystem eventSystem = EventSystem.current;
			StandaloneInputModule module = eventSystem != null ? eventSystem.GetComponent<StandaloneInputModule>() : null;
			StandaloneInputModule.Click(module, target, button);
			return true;
		}
	}
}
