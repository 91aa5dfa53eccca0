// Stands in for the engine's UnityEngine.Object: the base of everything the engine owns. A
// destroyed object compares equal to null (==, != and the bool conversion), as in the engine.
using System;
using System.Collections.Generic;
using System.Threading;
using StandIn;

namespace UnityEngine {
	public class Object {
		static int s_NextInstanceID;

		internal int m_InstanceID = NewInstanceID();
		internal bool m_Destroyed;
		string m_Name = "";

		public string name {
			get { return GetName(); }
			set { SetName(value); }
		}

		internal static int NewInstanceID() {
			return Interlocked.Increment(ref s_NextInstanceID);
		}

		internal virtual string GetName() {
			return m_Name;
		}

		internal virtual void SetName(string value) {
			m_Name = value;
		}

		public int GetInstanceID() {
			return m_InstanceID;
		}

		public override int GetHashCode() {
			return m_InstanceID;
		}

		public override bool Equals(object other) {
			Object o = other as Object;
			if (other != null && o == null) {
				return false;
			}
			return this == o;
		}

		public override string ToString() {
			return name + " (" + GetType().FullName + ")";
		}

		static bool IsNull(Object o) {
			return (object)o == null || o.m_Destroyed;
		}

		public static implicit operator bool(Object exists) {
			return !IsNull(exists);
		}

		public static bool operator ==(Object x, Object y) {
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull || yNull) {
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) {
			return !(x == y);
		}

		// Takes effect at the end of the frame; the object stays usable until then.
		public static void Destroy(Object obj) {
			Scene.DestroyLater(obj);
		}

		public static void DestroyImmediate(Object obj) {
			Scene.DestroyNow(obj);
		}

		public static Object Instantiate(Object original) {
			return Cloner.Clone(original);
		}

		public static T Instantiate<T>(T original) where T : Object {
			return (T)Cloner.Clone(original);
		}

		// Scenes are never unloaded here, so there is nothing to keep.
		public static void DontDestroyOnLoad(Object target) {
		}

		public static T FindObjectOfType<T>() where T : Object {
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type) {
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		// Components of active, live GameObjects (and the GameObjects themselves), in creation order.
		public static Object[] FindObjectsOfType(Type type) {
			List<Object> found = new List<Object>();
			foreach (GameObject go in Scene.objects) {
				if (go.m_Destroyed || !go.activeInHierarchy) {
					continue;
				}
				if (type.IsInstanceOfType(go)) {
					found.Add(go);
				}
				foreach (Component c in go.m_Components) {
					if (type.IsInstanceOfType(c)) {
						found.Add(c);
					}
				}
			}
			return found.ToArray();
		}
	}
}
