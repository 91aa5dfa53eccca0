// Stands in for the engine's GameObject (UnityEngine): a named node that always has a Transform
// (a RectTransform once one is added or required) and holds components. Prefab assets made by
// StandIn.Assets are GameObjects too, but they get no messages and are not in the scene.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		string m_Name;

		public GameObject() : this("New Game Object") {
		}

		public GameObject(string name) : this(name, false) {
		}

		internal GameObject(string name, bool asset) {
			m_Name = name;
			m_IsAsset = asset;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!asset) {
				Scene.objects.Add(this);
			}
		}

		internal override string GetName() {
			return m_Name;
		}

		internal override void SetName(string value) {
			m_Name = value;
		}

		public Transform transform {
			get { return m_Transform; }
		}

		// As in the engine, the object itself.
		public GameObject gameObject {
			get { return this; }
		}

		public int layer { get; set; }

		public string tag { get; set; } = "Untagged";

		public bool activeSelf {
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy {
			get {
				Transform parent = m_Transform.m_Parent;
				return m_ActiveSelf && (parent == null || parent.m_GameObject.activeInHierarchy);
			}
		}

		// OnEnable or OnDisable reach the components of the subtree whose state changes.
		public void SetActive(bool value) {
			if (m_ActiveSelf == value) {
				return;
			}
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			bool now = activeInHierarchy;
			if (was == now || m_IsAsset) {
				return;
			}
			if (now) {
				Scene.ActivateTree(this);
				(m_Transform as RectTransform)?.CheckDimensionsOfTree();
			} else {
				Scene.DeactivateTree(this);
			}
		}

		// The first active GameObject with that name.
		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		// Required components come first; Awake and OnEnable follow at once if the object is active.
		public Component AddComponent(Type componentType) {
			if (componentType == typeof(Transform)) {
				return null;
			}
			if (componentType == typeof(RectTransform)) {
				return m_Transform as RectTransform ?? ToRectTransform();
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (GetComponent(req.m_Type0) == null) {
					AddComponent(req.m_Type0);
				}
			}
			Component c = AddRaw(componentType);
			if (!m_IsAsset && activeInHierarchy) {
				Scene.Activate(c);
			}
			return c;
		}

		// Attaches a new component without any message (prefab building and Instantiate).
		internal Component AddRaw(Type componentType) {
			if (componentType == typeof(RectTransform)) {
				return m_Transform as RectTransform ?? ToRectTransform();
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (!m_IsAsset) {
				Scene.Register(c);
			}
			return c;
		}

		// As in the engine, the Transform is replaced in place: same parent, children and values.
		RectTransform ToRectTransform() {
			Transform old = m_Transform;
			RectTransform rt = new RectTransform();
			rt.m_GameObject = this;
			rt.m_Parent = old.m_Parent;
			rt.m_Children.AddRange(old.m_Children);
			foreach (Transform child in rt.m_Children) {
				child.m_Parent = rt;
			}
			if (old.m_Parent != null) {
				List<Transform> siblings = old.m_Parent.m_Children;
				siblings[siblings.IndexOf(old)] = rt;
			}
			rt.localPosition = old.localPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_LastSize = rt.rect.size;
			m_Components[0] = rt;
			m_Transform = rt;
			old.m_Destroyed = true;
			return rt;
		}

		public T GetComponent<T>() {
			foreach (Component c in m_Components) {
				if (c is T t) {
					return t;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type) {
			foreach (Component c in m_Components) {
				if (type.IsInstanceOfType(c)) {
					return c;
				}
			}
			return null;
		}

		// Depth first, this object first; inactive objects only when asked.
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			List<T> found = new List<T>();
			CollectInChildren(found, includeInactive);
			return found.ToArray();
		}

		void CollectInChildren<T>(List<T> found, bool includeInactive) {
			if (!includeInactive && !activeInHierarchy) {
				return;
			}
			foreach (Component c in m_Components) {
				if (c is T t) {
					found.Add(t);
				}
			}
			foreach (Transform child in m_Transform.m_Children) {
				child.m_GameObject.CollectInChildren(found, includeInactive);
			}
		}
	}
}
