// Stands in for the engine's ScrollRect and Scrollbar (UnityEngine.UI). Scrolling is real, with the
// engine's formulas: content and view bounds in the view's space, the normalized position from
// them, the wheel moving the content by scrollSensitivity, dragging moving it with the pointer,
// Clamped (and, at the end of a frame, Elastic) movement keeping the content over the view, the
// scrollbar's value and size following, AutoHide showing the scrollbar only while the content is
// taller than the view, and onValueChanged after each change. Elastic and inertial motion snap
// instead of easing; dragging a scrollbar's handle is not reproduced.
using StandIn;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler {
		public enum MovementType {
			Unrestricted,
			Elastic,
			Clamped
		}

		public enum ScrollbarVisibility {
			Permanent,
			AutoHide,
			AutoHideAndExpandViewport
		}

		public class ScrollRectEvent : UnityEvent<Vector2> {
		}

		Scrollbar m_VerticalScrollbar;
		Vector2 m_ViewMin, m_ViewMax, m_ContentMin, m_ContentMax;
		Vector2 m_PrevViewMin, m_PrevViewMax, m_PrevContentMin, m_PrevContentMax, m_PrevPosition;
		bool m_HasPrev;
		bool m_Dragging;
		Vector2 m_PointerStartLocal, m_ContentStartPosition;

		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public float elasticity { get; set; } = 0.1f;
		public float scrollSensitivity { get; set; } = 1f;
		public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		public Scrollbar verticalScrollbar {
			get { return m_VerticalScrollbar; }
			set {
				if (m_VerticalScrollbar != null) {
					m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
				}
				m_VerticalScrollbar = value;
				if (value != null) {
					value.onValueChanged.AddListener(SetVerticalNormalizedPosition);
				}
			}
		}

		RectTransform viewRect {
			get { return viewport != null ? viewport : transform as RectTransform; }
		}

		public Vector2 normalizedPosition {
			get { return new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1)); }
		}

		// 1 is the top, 0 the bottom.
		public float verticalNormalizedPosition {
			get { return GetNormalizedPosition(1); }
			set { SetNormalizedPosition(value, 1); }
		}

		void SetVerticalNormalizedPosition(float value) {
			SetNormalizedPosition(value, 1);
		}

		float GetNormalizedPosition(int axis) {
			UpdateBounds();
			float contentSize = UILayout.At(m_ContentMax - m_ContentMin, axis);
			float viewSize = UILayout.At(m_ViewMax - m_ViewMin, axis);
			if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize)) {
				return UILayout.At(m_ViewMin, axis) > UILayout.At(m_ContentMin, axis) ? 1f : 0f;
			}
			return (UILayout.At(m_ViewMin, axis) - UILayout.At(m_ContentMin, axis)) / (contentSize - viewSize);
		}

		// As in the engine, the layout is brought up to date first.
		void SetNormalizedPosition(float value, int axis) {
			if (content == null) {
				return;
			}
			UILayout.Rebuild();
			UpdateBounds();
			float hiddenLength = UILayout.At(m_ContentMax - m_ContentMin, axis) - UILayout.At(m_ViewMax - m_ViewMin, axis);
			float contentMinPosition = UILayout.At(m_ViewMin, axis) - value * hiddenLength;
			Vector2 anchoredPosition = content.anchoredPosition;
			float newPosition = UILayout.At(anchoredPosition, axis) + contentMinPosition - UILayout.At(m_ContentMin, axis);
			if (Mathf.Abs(UILayout.At(anchoredPosition, axis) - newPosition) > 0.01f) {
				content.anchoredPosition = UILayout.With(anchoredPosition, axis, newPosition);
				UpdateBounds();
			}
		}

		// The view's rect, and the content's corners in the view's space, grown to at least the
		// view's size about the content's pivot.
		void UpdateBounds() {
			RectTransform view = viewRect;
			Rect viewBounds = view.rect;
			m_ViewMin = new Vector2(viewBounds.xMin, viewBounds.yMin);
			m_ViewMax = new Vector2(viewBounds.xMax, viewBounds.yMax);
			if (content == null) {
				m_ContentMin = m_ViewMin;
				m_ContentMax = m_ViewMax;
				return;
			}
			Vector3[] corners = new Vector3[4];
			content.GetWorldCorners(corners);
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
			Vector2 max = new Vector2(float.MinValue, float.MinValue);
			foreach (Vector3 corner in corners) {
				Vector3 p = view.InverseTransformPoint(corner);
				min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
				max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
			}
			for (int axis = 0; axis < 2; axis++) {
				float viewSize = UILayout.At(m_ViewMax - m_ViewMin, axis);
				float excess = viewSize - UILayout.At(max - min, axis);
				if (excess > 0f) {
					float center = (UILayout.At(min, axis) + UILayout.At(max, axis)) / 2f - excess * (UILayout.At(content.pivot, axis) - 0.5f);
					min = UILayout.With(min, axis, center - viewSize / 2f);
					max = UILayout.With(max, axis, center + viewSize / 2f);
				}
			}
			m_ContentMin = min;
			m_ContentMax = max;
		}

		// How far the content, moved by delta, would have to move back to cover the view.
		Vector2 CalculateOffset(Vector2 delta) {
			Vector2 offset = Vector2.zero;
			if (movementType == MovementType.Unrestricted) {
				return offset;
			}
			if (horizontal) {
				float minOffset = m_ViewMin.x - (m_ContentMin.x + delta.x);
				float maxOffset = m_ViewMax.x - (m_ContentMax.x + delta.x);
				if (minOffset < -0.001f) {
					offset.x = minOffset;
				} else if (maxOffset > 0.001f) {
					offset.x = maxOffset;
				}
			}
			if (vertical) {
				float minOffset = m_ViewMin.y - (m_ContentMin.y + delta.y);
				float maxOffset = m_ViewMax.y - (m_ContentMax.y + delta.y);
				if (maxOffset > 0.001f) {
					offset.y = maxOffset;
				} else if (minOffset < -0.001f) {
					offset.y = minOffset;
				}
			}
			return offset;
		}

		void SetContentAnchoredPosition(Vector2 position) {
			if (!horizontal) {
				position.x = content.anchoredPosition.x;
			}
			if (!vertical) {
				position.y = content.anchoredPosition.y;
			}
			if (position != content.anchoredPosition) {
				content.anchoredPosition = position;
				UpdateBounds();
			}
		}

		public virtual void OnScroll(PointerEventData data) {
			if (!IsActive() || content == null) {
				return;
			}
			UILayout.Rebuild();
			UpdateBounds();
			// The wheel's down is positive; the UI's up is.
			Vector2 delta = new Vector2(data.scrollDelta.x, -data.scrollDelta.y);
			if (vertical && !horizontal) {
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) {
					delta.y = delta.x;
				}
				delta.x = 0f;
			}
			if (horizontal && !vertical) {
				if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) {
					delta.x = delta.y;
				}
				delta.y = 0f;
			}
			Vector2 position = content.anchoredPosition + delta * scrollSensitivity;
			if (movementType == MovementType.Clamped) {
				position += CalculateOffset(position - content.anchoredPosition);
			}
			SetContentAnchoredPosition(position);
		}

		public virtual void OnBeginDrag(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) {
				return;
			}
			UpdateBounds();
			m_PointerStartLocal = UIRaycast.ScreenToLocal(viewRect, eventData.position);
			m_ContentStartPosition = content.anchoredPosition;
			m_Dragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData) {
			if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) {
				return;
			}
			UpdateBounds();
			Vector2 position = m_ContentStartPosition + UIRaycast.ScreenToLocal(viewRect, eventData.position) - m_PointerStartLocal;
			// Elastic drags here follow the pointer one to one past the content's edge, whereas
			// the engine damps the overshoot with a rubber-band factor of the view's size.
			if (movementType == MovementType.Clamped) {
				position += CalculateOffset(position - content.anchoredPosition);
			}
			SetContentAnchoredPosition(position);
		}

		public virtual void OnEndDrag(PointerEventData eventData) {
			if (eventData.button == PointerEventData.InputButton.Left) {
				m_Dragging = false;
			}
		}

		protected virtual void LateUpdate() {
			if (content == null) {
				return;
			}
			UpdateBounds();
			Vector2 offset = CalculateOffset(Vector2.zero);
			if (!m_Dragging && offset != Vector2.zero) {
				SetContentAnchoredPosition(content.anchoredPosition + offset);
				offset = Vector2.zero;
			}
			if (!m_HasPrev || m_ViewMin != m_PrevViewMin || m_ViewMax != m_PrevViewMax || m_ContentMin != m_PrevContentMin
				|| m_ContentMax != m_PrevContentMax || content.anchoredPosition != m_PrevPosition) {
				UpdateScrollbars(offset);
				onValueChanged.Invoke(normalizedPosition);
				m_HasPrev = true;
				m_PrevViewMin = m_ViewMin;
				m_PrevViewMax = m_ViewMax;
				m_PrevContentMin = m_ContentMin;
				m_PrevContentMax = m_ContentMax;
				m_PrevPosition = content.anchoredPosition;
			}
			// AutoHideAndExpandViewport only hides the scrollbar here, whereas the engine also
			// grows the viewport into the hidden scrollbar's space.
			if (m_VerticalScrollbar != null && verticalScrollbarVisibility != ScrollbarVisibility.Permanent) {
				bool needed = m_ContentMax.y - m_ContentMin.y > m_ViewMax.y - m_ViewMin.y + 0.01f;
				if (m_VerticalScrollbar.gameObject.activeSelf != needed) {
					m_VerticalScrollbar.gameObject.SetActive(needed);
				}
			}
		}

		void UpdateScrollbars(Vector2 offset) {
			if (m_VerticalScrollbar == null) {
				return;
			}
			float contentSize = m_ContentMax.y - m_ContentMin.y;
			m_VerticalScrollbar.size = contentSize > 0f ? Mathf.Clamp01((m_ViewMax.y - m_ViewMin.y - Mathf.Abs(offset.y)) / contentSize) : 1f;
			m_VerticalScrollbar.Set(verticalNormalizedPosition, false);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class Scrollbar : Selectable {
		public enum Direction {
			LeftToRight,
			RightToLeft,
			BottomToTop,
			TopToBottom
		}

		public class ScrollEvent : UnityEvent<float> {
		}

		float m_Value;
		float m_Size = 0.2f;

		public Direction direction { get; set; }
		public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

		public float value {
			get { return m_Value; }
			set { Set(value, true); }
		}

		public float size {
			get { return m_Size; }
			set { m_Size = Mathf.Clamp01(value); }
		}

		internal void Set(float input, bool sendCallback) {
			float current = m_Value;
			m_Value = Mathf.Clamp01(input);
			if (current != m_Value && sendCallback) {
				onValueChanged.Invoke(m_Value);
			}
		}
	}
}
