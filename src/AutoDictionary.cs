using System.Collections.Generic;

/// <summary>
/// Reading a missing key creates a new V, stores it under the key and returns it, so
/// dict[a][b] = c needs no set-up. Only reads through this type do that; TryGetValue and
/// ContainsKey don't add.
/// </summary>
public class AutoDictionary<K, V> : Dictionary<K, V> where V : new() {
	public new V this[K key] {
		get {
			V value;
			if (!TryGetValue(key, out value)) {
				value = new V();
				base[key] = value;
			}
			return value;
		}
		set {
			base[key] = value;
		}
	}
}
