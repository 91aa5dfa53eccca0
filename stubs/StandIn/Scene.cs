// Part of the engine stand-in (no engine counterpart): the live GameObjects and the engine messages.
// Messages are found by reflection (public or not, anywhere in the component's class chain, no
// parameters) and sent only to components: Awake and OnEnable when a component goes live, Start
// before its first Update, OnDisable and OnDestroy; an exception in one is logged, as the engine does.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn {
	internal sealed class Messages {
		internal MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnRectTransformDimensionsChange;

		static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

		internal static Messages For(Type type) {
			Messages m;
			if (!cache.TryGetValue(type, out m)) {
				m = new Messages();
				m.Awake = Find(type, "Awake");
				m.OnEnable = Find(type, "OnEnable");
				m.Start = Find(type, "Start");
				m.Update = Find(type, "Update");
				m.LateUpdate = Find(type, "LateUpdate");
				m.OnDisable = Find(type, "OnDisable");
				m.OnDestroy = Find(type, "OnDestroy");
				m.OnRectTransformDimensionsChange = Find(type, "OnRectTransformDimensionsChange");
				cache[type] = m;
			}
			return m;
		}

		static MethodInfo Find(Type type, string name) {
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType) {
				MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) {
					return m;
				}
			}
			return null;
		}

		internal static void Send(Component c, MethodInfo m) {
			if (m == null) {
				return;
			}
			try {
				m.Invoke(c, null);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}
	}

	internal static class Scene {
		// Live (not asset) GameObjects and the components with Start, Update or LateUpdate, in
		// creation order; destroyed ones are dropped at the end of each frame.
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> updatable = new List<Component>();
		static readonly List<Object> pendingDestroy = new List<Object>();

		internal static void Register(Component c) {
			Messages m = Messages.For(c.GetType());
			if (m.Start != null || m.Update != null || m.LateUpdate != null) {
				updatable.Add(c);
			}
		}

		static bool WantsEnabled(Component c) {
			Behaviour b = c as Behaviour;
			return b == null || b.m_Enabled;
		}

		// The component's GameObject is (now) active in the hierarchy.
		internal static void Activate(Component c) {
			if (c.m_Destroyed || c.m_GameObject.m_IsAsset) {
				return;
			}
			if (!c.m_Awoken) {
				c.m_Awoken = true;
				Messages.Send(c, Messages.For(c.GetType()).Awake);
				if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy) {
					return;
				}
			}
			if (!c.m_Live && WantsEnabled(c)) {
				c.m_Live = true;
				Messages.Send(c, Messages.For(c.GetType()).OnEnable);
			}
		}

		internal static void Disable(Component c) {
			if (c.m_Live) {
				c.m_Live = false;
				Messages.Send(c, Messages.For(c.GetType()).OnDisable);
			}
		}

		internal static void ActivateTree(GameObject go) {
			foreach (Component c in go.m_Components.ToArray()) {
				if (!go.activeInHierarchy) {
					return;
				}
				Activate(c);
			}
			foreach (Transform child in go.transform.m_Children.ToArray()) {
				if (child.m_GameObject.m_ActiveSelf) {
					ActivateTree(child.m_GameObject);
				}
			}
		}

		// Going inactive also stops the coroutines, even of disabled behaviours.
		internal static void DeactivateTree(GameObject go) {
			foreach (Component c in go.m_Components.ToArray()) {
				if (c is MonoBehaviour mb) {
					Scheduler.Stop(mb, co => true);
				}
				Disable(c);
			}
			foreach (Transform child in go.transform.m_Children.ToArray()) {
				if (child.m_GameObject.m_ActiveSelf) {
					DeactivateTree(child.m_GameObject);
				}
			}
		}

		internal static void DestroyLater(Object obj) {
			if ((object)obj != null && !obj.m_Destroyed) {
				pendingDestroy.Add(obj);
			}
		}

		internal static void DestroyNow(Object obj) {
			if ((object)obj == null || obj.m_Destroyed) {
				return;
			}
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if (go != null) {
				Transform parent = go.transform.m_Parent;
				if (go.activeInHierarchy) {
					DeactivateTree(go);
				}
				if (parent != null) {
					parent.m_Children.Remove(go.transform);
				}
				DestroyTree(go);
			} else if (c is Transform) {
				Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
			} else if (c != null) {
				if (c is MonoBehaviour mb) {
					Scheduler.Stop(mb, co => true);
				}
				Disable(c);
				if (c.m_Awoken) {
					Messages.Send(c, Messages.For(c.GetType()).OnDestroy);
				}
				c.m_GameObject.m_Components.Remove(c);
				c.m_Destroyed = true;
			} else {
				obj.m_Destroyed = true;
			}
		}

		static void DestroyTree(GameObject go) {
			foreach (Component c in go.m_Components.ToArray()) {
				if (c.m_Awoken && !c.m_Destroyed) {
					Messages.Send(c, Messages.For(c.GetType()).OnDestroy);
				}
				c.m_Destroyed = true;
			}
			foreach (Transform child in go.transform.m_Children.ToArray()) {
				DestroyTree(child.m_GameObject);
			}
			go.m_Destroyed = true;
		}

		internal static void ProcessDestroys() {
			while (pendingDestroy.Count > 0) {
				Object[] batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object obj in batch) {
					DestroyNow(obj);
				}
			}
			objects.RemoveAll(go => go.m_Destroyed);
			updatable.RemoveAll(c => c.m_Destroyed);
		}

		// The test wipe: everything live is marked destroyed at once, with no messages.
		internal static void Clear() {
			foreach (GameObject go in objects) {
				foreach (Component c in go.m_Components) {
					c.m_Destroyed = true;
				}
				go.m_Destroyed = true;
			}
			objects.Clear();
			updatable.Clear();
			pendingDestroy.Clear();
			Scheduler.running.Clear();
		}
	}
}
