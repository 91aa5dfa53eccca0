// Stands in for the engine's RequireComponent attribute (UnityEngine): AddComponent adds the named
// components first when the GameObject lacks them.
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute {
		public Type m_Type0;

		public RequireComponent(Type requiredComponent) {
			m_Type0 = requiredComponent;
		}
	}
}
