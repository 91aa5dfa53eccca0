// Stands in for the engine's Transform (UnityEngine): the hierarchy (parent, ordered children) and
// position, rotation and scale, local and world. World values compose the parents' translation,
// rotation and scale (T * R * S) step by step up the chain; the inverse walks back down.
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		// A RectTransform keeps its anchored position instead and works the local one out.
		internal virtual Vector3 GetLocalPosition() {
			return m_LocalPosition;
		}

		internal virtual void SetLocalPosition(Vector3 value) {
			m_LocalPosition = value;
		}

		internal virtual void ParentChanged() {
		}

		public Vector3 localPosition {
			get { return GetLocalPosition(); }
			set { SetLocalPosition(value); }
		}

		public Vector3 position {
			get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion localRotation {
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; }
		}

		public Quaternion rotation {
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles {
			get { return m_LocalRotation.eulerAngles; }
			set { m_LocalRotation = Quaternion.Euler(value); }
		}

		public Vector3 localScale {
			get { return m_LocalScale; }
			set { m_LocalScale = value; }
		}

		// Like the engine's lossyScale, exact only without rotated, unevenly scaled parents.
		Vector3 WorldScale() {
			return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.WorldScale(), m_LocalScale);
		}

		public Vector3 TransformPoint(Vector3 point) {
			Vector3 p = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, point);
			return m_Parent == null ? p : m_Parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point) {
			Vector3 p = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
			return Divide(Quaternion.Inverse(m_LocalRotation) * (p - localPosition), m_LocalScale);
		}

		static Vector3 Divide(Vector3 v, Vector3 s) {
			return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
		}

		public Vector3 TransformDirection(Vector3 direction) {
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction) {
			return Quaternion.Inverse(rotation) * direction;
		}

		// Moves along the object's own axes.
		public void Translate(Vector3 translation) {
			position += TransformDirection(translation);
		}

		public void Translate(float x, float y, float z) {
			Translate(new Vector3(x, y, z));
		}

		// Turns about a world axis (degrees) through a world point.
		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public Transform parent {
			get { return m_Parent; }
			set { SetParent(value); }
		}

		public void SetParent(Transform parent) {
			SetParent(parent, true);
		}

		// The child goes last. worldPositionStays keeps the world pose; otherwise the local values
		// (for a RectTransform: anchors, anchored position and size) stay.
		public void SetParent(Transform parent, bool worldPositionStays) {
			if (ReferenceEquals(parent, m_Parent)) {
				return;
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = WorldScale();
			bool wasActive = m_GameObject.activeInHierarchy;
			if (m_Parent != null) {
				m_Parent.m_Children.Remove(this);
			}
			m_Parent = parent;
			if (parent != null) {
				parent.m_Children.Add(this);
			}
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				m_LocalScale = parent == null ? scale : Divide(scale, parent.WorldScale());
			}
			ParentChanged();
			bool isActive = m_GameObject.activeInHierarchy;
			if (wasActive != isActive && !m_GameObject.m_IsAsset) {
				if (isActive) {
					Scene.ActivateTree(m_GameObject);
				} else {
					Scene.DeactivateTree(m_GameObject);
				}
			}
		}

		public int childCount {
			get { return m_Children.Count; }
		}

		public Transform GetChild(int index) {
			return m_Children[index];
		}

		// Over a copy, so the children may be moved or destroyed meanwhile.
		public IEnumerator GetEnumerator() {
			return m_Children.ToArray().GetEnumerator();
		}

		// A child by name, or a path of names separated by '/'; inactive children count.
		public Transform Find(string n) {
			Transform t = this;
			foreach (string part in n.Split('/')) {
				Transform next = null;
				foreach (Transform child in t.m_Children) {
					if (child.m_GameObject.name == part) {
						next = child;
						break;
					}
				}
				if (next == null) {
					return null;
				}
				t = next;
			}
			return t;
		}

		// A root counts as the only one of its kind.
		public int GetSiblingIndex() {
			return m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);
		}

		public void SetSiblingIndex(int index) {
			if (m_Parent == null) {
				return;
			}
			List<Transform> siblings = m_Parent.m_Children;
			siblings.Remove(this);
			siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
		}

		public void SetAsFirstSibling() {
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling() {
			SetSiblingIndex(int.MaxValue);
		}
	}
}
