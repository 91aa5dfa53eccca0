// Part of the engine stand-in (no engine counterpart): the engine's UI layout pass (what its
// LayoutRebuilder and LayoutUtility do), run over every canvas at the end of each frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace StandIn {
	// The engine's layout pass (LayoutRebuilder with LayoutUtility): layout input from the leaves up,
	// then the controllers from the root down (self controllers first), width before height.
	public static class UILayout {
		sealed class Node {
			internal readonly List<ILayoutElement> elements = new List<ILayoutElement>();
			internal readonly List<ILayoutController> controllers = new List<ILayoutController>();
		}

		public static void Rebuild() {
			foreach (Canvas canvas in UIRaycast.RootCanvases()) {
				Rebuild(canvas.transform as RectTransform);
			}
		}

		internal static void Rebuild(RectTransform root) {
			if (root == null || !root.gameObject.activeInHierarchy) {
				return;
			}
			List<Node> nodes = new List<Node>();
			Collect(root, nodes);
			for (int i = nodes.Count - 1; i >= 0; i--) {
				nodes[i].elements.ForEach(e => Run(e.CalculateLayoutInputHorizontal));
			}
			nodes.ForEach(n => n.controllers.ForEach(c => Run(c.SetLayoutHorizontal)));
			for (int i = nodes.Count - 1; i >= 0; i--) {
				nodes[i].elements.ForEach(e => Run(e.CalculateLayoutInputVertical));
			}
			nodes.ForEach(n => n.controllers.ForEach(c => Run(c.SetLayoutVertical)));
		}

		// A failing element is logged and the pass goes on.
		static void Run(Action step) {
			try {
				step();
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

		static void Collect(Transform t, List<Node> nodes) {
			if (!t.gameObject.activeSelf) {
				return;
			}
			Node node = null;
			foreach (Component c in t.gameObject.m_Components) {
				if (!(c is ILayoutElement || c is ILayoutController) || (c is Behaviour b && !b.enabled)) {
					continue;
				}
				node = node ?? new Node();
				if (c is ILayoutElement element) {
					node.elements.Add(element);
				}
				if (c is ILayoutSelfController) {
					node.controllers.Insert(0, (ILayoutController)c);
				} else if (c is ILayoutController controller) {
					node.controllers.Add(controller);
				}
			}
			if (node != null) {
				nodes.Add(node);
			}
			for (int i = 0; i < t.childCount; i++) {
				Collect(t.GetChild(i), nodes);
			}
		}

		internal static float At(Vector2 v, int axis) {
			return axis == 0 ? v.x : v.y;
		}

		internal static Vector2 With(Vector2 v, int axis, float value) {
			return axis == 0 ? new Vector2(value, v.y) : new Vector2(v.x, value);
		}

		// LayoutUtility: among the object's enabled layout elements the highest priority that sets the
		// property (0 or more) wins, and the largest value within it; otherwise 0.
		static float Property(RectTransform rect, int axis, Func<ILayoutElement, int, float> property) {
			float value = 0f;
			int maxPriority = int.MinValue;
			foreach (Component c in rect.gameObject.m_Components) {
				ILayoutElement element = c as ILayoutElement;
				if (element == null || (c is Behaviour b && !b.isActiveAndEnabled)) {
					continue;
				}
				int priority = element.layoutPriority;
				float v = property(element, axis);
				if (priority < maxPriority || v < 0f) {
					continue;
				}
				if (priority > maxPriority) {
					value = v;
					maxPriority = priority;
				} else if (v > value) {
					value = v;
				}
			}
			return value;
		}

		internal static float GetMinSize(RectTransform rect, int axis) {
			return Property(rect, axis, (e, a) => a == 0 ? e.minWidth : e.minHeight);
		}

		internal static float GetPreferredSize(RectTransform rect, int axis) {
			return Mathf.Max(GetMinSize(rect, axis), Property(rect, axis, (e, a) => a == 0 ? e.preferredWidth : e.preferredHeight));
		}

		internal static float GetFlexibleSize(RectTransform rect, int axis) {
			return Property(rect, axis, (e, a) => a == 0 ? e.flexibleWidth : e.flexibleHeight);
		}
	}
}
