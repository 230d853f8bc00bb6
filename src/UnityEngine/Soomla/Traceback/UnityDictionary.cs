using System.Collections.Generic;

namespace UnityEngine.Soomla.Traceback
{
/// <summary>
/// A dictionary kept in a serializable list of pairs: derived classes say how the list is stored
/// and how one pair is set; keys compare with the key type's default equality.
/// </summary>
public abstract class UnityDictionary<K, V> {

	protected abstract List<UnityKeyValuePair<K, V>> KeyValuePairs { get; set; }

	protected abstract void SetKeyValuePair(K k, V v);

	public V this[K key] {
		set {
			SetKeyValuePair(key, value);
		}
	}

	public bool TryGetValue(K key, out V value) {
		UnityKeyValuePair<K, V> pair = KeyValuePairs.Find((UnityKeyValuePair<K, V> x) => EqualityComparer<K>.Default.Equals(x.Key, key));
		value = pair != null ? pair.Value : default(V);
		return pair != null;
	}
}

/// <summary>
/// The string-keyed form.
/// </summary>
public abstract class UnityDictionary<V> : UnityDictionary<string, V> {
}
}
