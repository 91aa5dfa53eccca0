// Stands in for the engine's auto-layout (UnityEngine.UI): the layout interfaces, LayoutGroup,
// HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup, VerticalLayoutGroup, GridLayoutGroup,
// LayoutElement, ContentSizeFitter and LayoutRebuilder, with the engine's formulas. The pass itself
// (StandIn.UILayout) runs over every canvas at the end of each frame, so marking for a rebuild has
// nothing more to do.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public interface ILayoutElement {
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}

	public interface ILayoutController {
		void SetLayoutHorizontal();
		void SetLayoutVertical();
	}

	public interface ILayoutGroup : ILayoutController {
	}

	public interface ILayoutSelfController : ILayoutController {
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup {
		readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
		readonly float[] m_TotalMinSize = new float[2];
		readonly float[] m_TotalPreferredSize = new float[2];
		readonly float[] m_TotalFlexibleSize = new float[2];

		public RectOffset padding { get; set; } = new RectOffset();
		public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;

		protected RectTransform rectTransform {
			get { return transform as RectTransform; }
		}

		protected List<RectTransform> rectChildren {
			get { return m_RectChildren; }
		}

		// The active children that a LayoutElement does not take out of the layout.
		public virtual void CalculateLayoutInputHorizontal() {
			m_RectChildren.Clear();
			for (int i = 0; i < transform.childCount; i++) {
				RectTransform child = transform.GetChild(i) as RectTransform;
				if (child == null || !child.gameObject.activeInHierarchy) {
					continue;
				}
				// Only the first LayoutElement on a child is checked. The engine checks every
				// ILayoutIgnorer component and keeps the child if any of them leaves ignoreLayout
				// false.
				LayoutElement element = child.GetComponent<LayoutElement>();
				if (element == null || !element.ignoreLayout) {
					m_RectChildren.Add(child);
				}
			}
		}

		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		public virtual float minWidth { get { return m_TotalMinSize[0]; } }
		public virtual float preferredWidth { get { return m_TotalPreferredSize[0]; } }
		public virtual float flexibleWidth { get { return m_TotalFlexibleSize[0]; } }
		public virtual float minHeight { get { return m_TotalMinSize[1]; } }
		public virtual float preferredHeight { get { return m_TotalPreferredSize[1]; } }
		public virtual float flexibleHeight { get { return m_TotalFlexibleSize[1]; } }
		public virtual int layoutPriority { get { return 0; } }

		protected float GetTotalMinSize(int axis) {
			return m_TotalMinSize[axis];
		}

		protected float GetTotalPreferredSize(int axis) {
			return m_TotalPreferredSize[axis];
		}

		protected float GetTotalFlexibleSize(int axis) {
			return m_TotalFlexibleSize[axis];
		}

		protected float Padding(int axis) {
			return axis == 0 ? padding.left + padding.right : padding.top + padding.bottom;
		}

		protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis) {
			m_TotalMinSize[axis] = totalMin;
			m_TotalPreferredSize[axis] = totalPreferred;
			m_TotalFlexibleSize[axis] = totalFlexible;
		}

		protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding) {
			float surplusSpace = UILayout.At(rectTransform.rect.size, axis) - (requiredSpaceWithoutPadding + Padding(axis));
			return (axis == 0 ? padding.left : padding.top) + surplusSpace * GetAlignmentOnAxis(axis);
		}

		protected float GetAlignmentOnAxis(int axis) {
			return axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;
		}

		// Positions are measured from the top left, where the child is anchored.
		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) {
			SetChildAlongAxis(rect, axis, pos, UILayout.At(rect.sizeDelta, axis));
		}

		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) {
			if (rect == null) {
				return;
			}
			Vector2 topLeft = new Vector2(0f, 1f);
			if (rect.anchorMin != topLeft || rect.anchorMax != topLeft) {
				rect.anchorMin = topLeft;
				rect.anchorMax = topLeft;
			}
			if (UILayout.At(rect.sizeDelta, axis) != size) {
				rect.sizeDelta = UILayout.With(rect.sizeDelta, axis, size);
			}
			float position = axis == 0 ? pos + size * rect.pivot.x : -pos - size * (1f - rect.pivot.y);
			if (UILayout.At(rect.anchoredPosition, axis) != position) {
				rect.anchoredPosition = UILayout.With(rect.anchoredPosition, axis, position);
			}
		}
	}

	/// <summary>
	/// The engine's childScaleWidth, childScaleHeight and reverseArrangement options are absent, so
	/// children are measured and placed unscaled and in child order, as the engine does when those
	/// options are off.
	/// </summary>
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
		public float spacing { get; set; }
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
		public bool childControlWidth { get; set; } = true;
		public bool childControlHeight { get; set; } = true;

		protected void CalcAlongAxis(int axis, bool isVertical) {
			float combinedPadding = Padding(axis);
			bool alongOtherAxis = isVertical ^ (axis == 1);
			float totalMin = combinedPadding;
			float totalPreferred = combinedPadding;
			float totalFlexible = 0f;
			foreach (RectTransform child in rectChildren) {
				float min, preferred, flexible;
				GetChildSizes(child, axis, out min, out preferred, out flexible);
				if (alongOtherAxis) {
					totalMin = Mathf.Max(min + combinedPadding, totalMin);
					totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
					totalFlexible = Mathf.Max(flexible, totalFlexible);
				} else {
					totalMin += min + spacing;
					totalPreferred += preferred + spacing;
					totalFlexible += flexible;
				}
			}
			if (!alongOtherAxis && rectChildren.Count > 0) {
				totalMin -= spacing;
				totalPreferred -= spacing;
			}
			SetLayoutInputForAxis(totalMin, Mathf.Max(totalMin, totalPreferred), totalFlexible, axis);
		}

		protected void SetChildrenAlongAxis(int axis, bool isVertical) {
			float size = UILayout.At(rectTransform.rect.size, axis);
			bool controlSize = axis == 0 ? childControlWidth : childControlHeight;
			float alignmentOnAxis = GetAlignmentOnAxis(axis);
			if (isVertical ^ (axis == 1)) {
				float innerSize = size - Padding(axis);
				foreach (RectTransform child in rectChildren) {
					float min, preferred, flexible;
					GetChildSizes(child, axis, out min, out preferred, out flexible);
					float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0f ? size : preferred);
					float startOffset = GetStartOffset(axis, requiredSpace);
					if (controlSize) {
						SetChildAlongAxis(child, axis, startOffset, requiredSpace);
					} else {
						SetChildAlongAxis(child, axis, startOffset + (requiredSpace - UILayout.At(child.sizeDelta, axis)) * alignmentOnAxis);
					}
				}
				return;
			}
			float pos = axis == 0 ? padding.left : padding.top;
			float itemFlexibleMultiplier = 0f;
			float surplusSpace = size - GetTotalPreferredSize(axis);
			if (surplusSpace > 0f) {
				if (GetTotalFlexibleSize(axis) == 0f) {
					pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - Padding(axis));
				} else {
					itemFlexibleMultiplier = surplusSpace / GetTotalFlexibleSize(axis);
				}
			}
			float minMaxLerp = 0f;
			if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis)) {
				minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
			}
			foreach (RectTransform child in rectChildren) {
				float min, preferred, flexible;
				GetChildSizes(child, axis, out min, out preferred, out flexible);
				float childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * itemFlexibleMultiplier;
				if (controlSize) {
					SetChildAlongAxis(child, axis, pos, childSize);
				} else {
					SetChildAlongAxis(child, axis, pos + (childSize - UILayout.At(child.sizeDelta, axis)) * alignmentOnAxis);
				}
				pos += childSize + spacing;
			}
		}

		// A child whose size is not controlled keeps its own, with no flexibility.
		void GetChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible) {
			if (!(axis == 0 ? childControlWidth : childControlHeight)) {
				min = UILayout.At(child.sizeDelta, axis);
				preferred = min;
				flexible = 0f;
			} else {
				min = UILayout.GetMinSize(child, axis);
				preferred = UILayout.GetPreferredSize(child, axis);
				flexible = UILayout.GetFlexibleSize(child, axis);
			}
			if (axis == 0 ? childForceExpandWidth : childForceExpandHeight) {
				flexible = Mathf.Max(flexible, 1f);
			}
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup {
		public override void CalculateLayoutInputHorizontal() {
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, false);
		}

		public override void CalculateLayoutInputVertical() {
			CalcAlongAxis(1, false);
		}

		public override void SetLayoutHorizontal() {
			SetChildrenAlongAxis(0, false);
		}

		public override void SetLayoutVertical() {
			SetChildrenAlongAxis(1, false);
		}
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup {
		public override void CalculateLayoutInputHorizontal() {
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, true);
		}

		public override void CalculateLayoutInputVertical() {
			CalcAlongAxis(1, true);
		}

		public override void SetLayoutHorizontal() {
			SetChildrenAlongAxis(0, true);
		}

		public override void SetLayoutVertical() {
			SetChildrenAlongAxis(1, true);
		}
	}

	public class GridLayoutGroup : LayoutGroup {
		public enum Corner {
			UpperLeft = 0,
			UpperRight = 1,
			LowerLeft = 2,
			LowerRight = 3
		}

		public enum Axis {
			Horizontal = 0,
			Vertical = 1
		}

		public enum Constraint {
			Flexible = 0,
			FixedColumnCount = 1,
			FixedRowCount = 2
		}

		public Corner startCorner { get; set; }
		public Axis startAxis { get; set; }
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Vector2 spacing { get; set; }
		public Constraint constraint { get; set; }
		/// <summary>
		/// This is a plain property; the engine raises any value below 1 to 1, but here the value
		/// is stored as given.
		/// </summary>
		public int constraintCount { get; set; } = 2;

		public override void CalculateLayoutInputHorizontal() {
			base.CalculateLayoutInputHorizontal();
			int minColumns;
			int preferredColumns;
			if (constraint == Constraint.FixedColumnCount) {
				minColumns = preferredColumns = constraintCount;
			} else if (constraint == Constraint.FixedRowCount) {
				minColumns = preferredColumns = Mathf.CeilToInt(rectChildren.Count / (float)constraintCount - 0.001f);
			} else {
				minColumns = 1;
				preferredColumns = Mathf.CeilToInt((float)Math.Sqrt(rectChildren.Count));
			}
			SetLayoutInputForAxis(Padding(0) + (cellSize.x + spacing.x) * minColumns - spacing.x,
				Padding(0) + (cellSize.x + spacing.x) * preferredColumns - spacing.x, -1f, 0);
		}

		public override void CalculateLayoutInputVertical() {
			int minRows;
			if (constraint == Constraint.FixedColumnCount) {
				minRows = Mathf.CeilToInt(rectChildren.Count / (float)constraintCount - 0.001f);
			} else if (constraint == Constraint.FixedRowCount) {
				minRows = constraintCount;
			} else {
				float width = rectTransform.rect.size.x;
				int cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - Padding(0) + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
				minRows = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX);
			}
			float minSpace = Padding(1) + (cellSize.y + spacing.y) * minRows - spacing.y;
			SetLayoutInputForAxis(minSpace, minSpace, -1f, 1);
		}

		// Sizes in the horizontal pass, positions in the vertical one, as in the engine.
		public override void SetLayoutHorizontal() {
			Vector2 topLeft = new Vector2(0f, 1f);
			foreach (RectTransform child in rectChildren) {
				if (child.anchorMin != topLeft || child.anchorMax != topLeft) {
					child.anchorMin = topLeft;
					child.anchorMax = topLeft;
				}
				if (child.sizeDelta != cellSize) {
					child.sizeDelta = cellSize;
				}
			}
		}

		public override void SetLayoutVertical() {
			int count = rectChildren.Count;
			Vector2 size = rectTransform.rect.size;
			int cellCountX = 1;
			int cellCountY = 1;
			if (constraint == Constraint.FixedColumnCount) {
				cellCountX = constraintCount;
				if (count > cellCountX) {
					cellCountY = count / cellCountX + (count % cellCountX > 0 ? 1 : 0);
				}
			} else if (constraint == Constraint.FixedRowCount) {
				cellCountY = constraintCount;
				if (count > cellCountY) {
					cellCountX = count / cellCountY + (count % cellCountY > 0 ? 1 : 0);
				}
			} else {
				cellCountX = cellSize.x + spacing.x <= 0f ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((size.x - Padding(0) + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
				cellCountY = cellSize.y + spacing.y <= 0f ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((size.y - Padding(1) + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
			}
			int cornerX = (int)startCorner % 2;
			int cornerY = (int)startCorner / 2;
			int cellsPerMainAxis, actualCellCountX, actualCellCountY;
			if (startAxis == Axis.Horizontal) {
				cellsPerMainAxis = cellCountX;
				actualCellCountX = Mathf.Clamp(cellCountX, 1, count);
				actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(count / (float)cellsPerMainAxis));
			} else {
				cellsPerMainAxis = cellCountY;
				actualCellCountY = Mathf.Clamp(cellCountY, 1, count);
				actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(count / (float)cellsPerMainAxis));
			}
			float startX = GetStartOffset(0, actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x);
			float startY = GetStartOffset(1, actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y);
			for (int i = 0; i < count; i++) {
				int positionX = startAxis == Axis.Horizontal ? i % cellsPerMainAxis : i / cellsPerMainAxis;
				int positionY = startAxis == Axis.Horizontal ? i / cellsPerMainAxis : i % cellsPerMainAxis;
				if (cornerX == 1) {
					positionX = actualCellCountX - 1 - positionX;
				}
				if (cornerY == 1) {
					positionY = actualCellCountY - 1 - positionY;
				}
				SetChildAlongAxis(rectChildren[i], 0, startX + (cellSize.x + spacing.x) * positionX, cellSize.x);
				SetChildAlongAxis(rectChildren[i], 1, startY + (cellSize.y + spacing.y) * positionY, cellSize.y);
			}
		}
	}

	// Sizes of -1 are not set and leave the value to the object's other layout elements.
	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour, ILayoutElement {
		public bool ignoreLayout { get; set; }
		public float minWidth { get; set; } = -1f;
		public float minHeight { get; set; } = -1f;
		public float preferredWidth { get; set; } = -1f;
		public float preferredHeight { get; set; } = -1f;
		public float flexibleWidth { get; set; } = -1f;
		public float flexibleHeight { get; set; } = -1f;
		public int layoutPriority { get; set; } = 1;

		public void CalculateLayoutInputHorizontal() {
		}

		public void CalculateLayoutInputVertical() {
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour, ILayoutSelfController {
		public enum FitMode {
			Unconstrained,
			MinSize,
			PreferredSize
		}

		public FitMode horizontalFit { get; set; }
		public FitMode verticalFit { get; set; }

		public void SetLayoutHorizontal() {
			Fit(0, horizontalFit);
		}

		public void SetLayoutVertical() {
			Fit(1, verticalFit);
		}

		void Fit(int axis, FitMode fit) {
			if (fit == FitMode.Unconstrained) {
				return;
			}
			RectTransform rt = (RectTransform)transform;
			float size = fit == FitMode.MinSize ? UILayout.GetMinSize(rt, axis) : UILayout.GetPreferredSize(rt, axis);
			if (UILayout.At(rt.rect.size, axis) != size) {
				rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
			}
		}
	}

	public class LayoutRebuilder {
		// The pass runs over every canvas at the end of each frame anyway.
		public static void MarkLayoutForRebuild(RectTransform rect) {
		}

		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) {
			UILayout.Rebuild(layoutRoot);
		}
	}
}
