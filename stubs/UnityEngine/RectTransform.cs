// Stands in for the engine's RectTransform (UnityEngine): a Transform laid out in its parent's rect
// with the engine's formulas. The anchored position is kept; the local position is worked out from
// the parent's rect, so children follow when a parent is resized. A root RectTransform with a
// screen-space Canvas is the size of the screen. A size change sends OnRectTransformDimensionsChange
// to the object's components (and on down to children whose size follows), or, while the object is
// inactive, when it is next activated.
using StandIn;

namespace UnityEngine {
	public sealed class RectTransform : Transform {
		public enum Axis {
			Horizontal = 0,
			Vertical = 1
		}

		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);
		Vector2 m_AnchoredPosition;
		internal Vector2 m_LastSize;

		Rect ParentRect() {
			RectTransform parent = m_Parent as RectTransform;
			return parent != null ? parent.rect : new Rect(0f, 0f, 0f, 0f);
		}

		// Where the anchors put the pivot when the anchored position is zero, in the parent's space.
		Vector2 AnchorReference() {
			Rect pr = ParentRect();
			float fx = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
			float fy = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
			return new Vector2(pr.x + fx * pr.width, pr.y + fy * pr.height);
		}

		Vector2 Size() {
			if (!(m_Parent is RectTransform)) {
				Canvas canvas = m_GameObject.GetComponent<Canvas>();
				if (canvas != null && canvas.renderMode != RenderMode.WorldSpace) {
					return new Vector2(Screen.width, Screen.height);
				}
			}
			Rect pr = ParentRect();
			return new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
		}

		internal override Vector3 GetLocalPosition() {
			Vector2 r = AnchorReference();
			return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z);
		}

		internal override void SetLocalPosition(Vector3 value) {
			Vector2 r = AnchorReference();
			m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y);
			m_LocalPosition.z = value.z;
		}

		internal override void ParentChanged() {
			CheckDimensions();
		}

		internal void CheckDimensions() {
			// An inactive object hears of a change once it is active again (GameObject.SetActive).
			Vector2 size = Size();
			if (size == m_LastSize || !m_GameObject.activeInHierarchy) {
				return;
			}
			m_LastSize = size;
			if (!m_GameObject.m_IsAsset) {
				foreach (Component c in m_GameObject.m_Components.ToArray()) {
					if (c.m_Awoken && !c.m_Destroyed) {
						Messages.Send(c, Messages.For(c.GetType()).OnRectTransformDimensionsChange);
					}
				}
			}
			foreach (Transform child in m_Children.ToArray()) {
				if (child is RectTransform rt) {
					rt.CheckDimensions();
				}
			}
		}

		// Each object of a tree just activated, whose size may have changed while it was inactive.
		internal void CheckDimensionsOfTree() {
			CheckDimensions();
			foreach (Transform child in m_Children.ToArray()) {
				if (child is RectTransform rt && child.m_GameObject.m_ActiveSelf) {
					rt.CheckDimensionsOfTree();
				}
			}
		}

		public Rect rect {
			get {
				Vector2 s = Size();
				return new Rect(-m_Pivot.x * s.x, -m_Pivot.y * s.y, s.x, s.y);
			}
		}

		public Vector2 anchorMin {
			get { return m_AnchorMin; }
			set {
				m_AnchorMin = value;
				CheckDimensions();
			}
		}

		public Vector2 anchorMax {
			get { return m_AnchorMax; }
			set {
				m_AnchorMax = value;
				CheckDimensions();
			}
		}

		public Vector2 pivot {
			get { return m_Pivot; }
			set { m_Pivot = value; }
		}

		public Vector2 sizeDelta {
			get { return m_SizeDelta; }
			set {
				m_SizeDelta = value;
				CheckDimensions();
			}
		}

		public Vector2 anchoredPosition {
			get { return m_AnchoredPosition; }
			set { m_AnchoredPosition = value; }
		}

		public Vector3 anchoredPosition3D {
			get { return new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z); }
			set {
				m_AnchoredPosition = new Vector2(value.x, value.y);
				m_LocalPosition.z = value.z;
			}
		}

		// The lower-left corner's offset from the lower-left anchor.
		public Vector2 offsetMin {
			get { return m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
			set {
				Vector2 change = value - offsetMin;
				m_AnchoredPosition += Vector2.Scale(change, Vector2.one - m_Pivot);
				sizeDelta = m_SizeDelta - change;
			}
		}

		// The upper-right corner's offset from the upper-right anchor.
		public Vector2 offsetMax {
			get { return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
			set {
				Vector2 change = value - offsetMax;
				m_AnchoredPosition += Vector2.Scale(change, m_Pivot);
				sizeDelta = m_SizeDelta + change;
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size) {
			Vector2 parentSize = ParentRect().size;
			if (axis == Axis.Horizontal) {
				sizeDelta = new Vector2(size - parentSize.x * (m_AnchorMax.x - m_AnchorMin.x), m_SizeDelta.y);
			} else {
				sizeDelta = new Vector2(m_SizeDelta.x, size - parentSize.y * (m_AnchorMax.y - m_AnchorMin.y));
			}
		}

		// Bottom-left, top-left, top-right, bottom-right, in the object's own space.
		public void GetLocalCorners(Vector3[] fourCornersArray) {
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray) {
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) {
				fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
			}
		}
	}
}
