// Part of the engine stand-in (no engine counterpart): Object.Instantiate. A GameObject (or a
// component's GameObject) is copied with its whole subtree and components; component fields are
// copied by reflection. References to objects inside the copied tree point to the copies, others
// are shared; arrays and lists are new containers with their elements mapped the same way; a field
// the new component's constructor already filled (an event, a dictionary...) keeps its own value,
// and delegates are never copied, as the engine does not serialise them. Then the copies go live
// (Awake, OnEnable). The copy is a root named "<name>(Clone)" at the original's world pose.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn {
	internal static class Cloner {
		internal static Object Clone(Object original) {
			GameObject go = original as GameObject;
			Component component = original as Component;
			if (go == null && component == null) {
				Object copy = (Object)CloneMemberwise.Invoke(original, null);
				copy.m_InstanceID = Object.NewInstanceID();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = go ?? component.m_GameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CopyTree(source, null, map);
			root.name = source.name + "(Clone)";
			Transform t = root.transform;
			t.localPosition = source.transform.position;
			t.m_LocalRotation = source.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Transform || !(pair.Key is Component)) {
					continue;
				}
				CopyFields(pair.Key, pair.Value, map);
				if (pair.Key is Behaviour b) {
					((Behaviour)pair.Value).m_Enabled = b.m_Enabled;
				}
			}
			foreach (Object o in map.Values) {
				if (o is RectTransform rt) {
					rt.m_LastSize = rt.rect.size;
				}
			}
			if (root.activeInHierarchy) {
				Scene.ActivateTree(root);
			}
			return go != null ? root : map[component];
		}

		static readonly MethodInfo CloneMemberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(source.name);
			copy.m_ActiveSelf = source.m_ActiveSelf;
			copy.layer = source.layer;
			copy.tag = source.tag;
			map[source] = copy;
			Transform from = source.transform;
			if (from is RectTransform) {
				copy.AddRaw(typeof(RectTransform));
			}
			foreach (Component c in source.m_Components) {
				map[c] = c is Transform ? copy.transform : copy.AddRaw(c.GetType());
			}
			Transform to = copy.transform;
			to.m_Parent = parent;
			if (parent != null) {
				parent.m_Children.Add(to);
			}
			to.m_LocalRotation = from.m_LocalRotation;
			to.m_LocalScale = from.m_LocalScale;
			if (from is RectTransform rf) {
				RectTransform rt = (RectTransform)to;
				rt.anchorMin = rf.anchorMin;
				rt.anchorMax = rf.anchorMax;
				rt.pivot = rf.pivot;
				rt.sizeDelta = rf.sizeDelta;
				rt.anchoredPosition3D = rf.anchoredPosition3D;
			} else {
				to.m_LocalPosition = from.m_LocalPosition;
			}
			foreach (Transform child in from.m_Children) {
				CopyTree(child.m_GameObject, to, map);
			}
			return copy;
		}

		// Fields below the engine's own base classes (those hold the lifecycle state) are copied.
		static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) {
						continue;
					}
					object value = f.GetValue(from);
					if (value == null) {
						if (typeof(Object).IsAssignableFrom(f.FieldType)) {
							f.SetValue(to, null);
						}
					} else if (value is string || f.FieldType.IsValueType) {
						f.SetValue(to, value);
					} else if (value is Object o) {
						f.SetValue(to, Map(o, map));
					} else if (value is Array array) {
						Array copy = (Array)array.Clone();
						for (int i = 0; i < copy.Length; i++) {
							if (copy.GetValue(i) is Object e) {
								copy.SetValue(Map(e, map), i);
							}
						}
						f.SetValue(to, copy);
					} else if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
						IList copy = (IList)Activator.CreateInstance(value.GetType());
						foreach (object e in list) {
							copy.Add(e is Object eo ? Map(eo, map) : e);
						}
						f.SetValue(to, copy);
					} else if (f.GetValue(to) == null) {
						f.SetValue(to, value);
					}
				}
			}
		}

		static Object Map(Object o, Dictionary<Object, Object> map) {
			Object copy;
			return map.TryGetValue(o, out copy) ? copy : o;
		}
	}
}
