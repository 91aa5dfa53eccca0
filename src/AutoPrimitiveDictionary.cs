using System.Collections.Generic;

/// <summary>
/// Reading a missing key gives default(V) (0, false) without adding the key, so counts[k]++ and
/// dict[k] += n work from empty. Saved with the game as a plain dictionary.
/// </summary>
public class AutoPrimitiveDictionary<K, V> : Dictionary<K, V> {
	public new V this[K key] {
		get {
			V value;
			TryGetValue(key, out value);
			return value;
		}
		set {
			base[key] = value;
		}
	}
}
