/*
 * A key/value pair with overridable properties, plus a string-keyed subclass that stores its key
 * in a public name field Unity can serialize.
 */
using UnityEngine;

namespace UnityEngine.Soomla.Traceback
{
public class UnityNameValuePair<V> : UnityKeyValuePair<string, V> {

	public string name;

	public UnityNameValuePair() { }

	public UnityNameValuePair(string key, V value) : base(key, value) { }

	public override string Key {
		get {
			return name;
		}
		set {
			name = value;
		}
	}
}

public class UnityKeyValuePair<K, V> {

	public UnityKeyValuePair() {
		this.Key = default(K); this.Value = default(V);
	}

	public UnityKeyValuePair(K key, V value) {
		this.Key = key; this.Value = value;
	}

	public virtual K Key { get; set; }
	public virtual V Value { get; set; }
}

}
