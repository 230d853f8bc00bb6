/*
 * Gives the base dictionary a list-backed store of string pairs that Unity can serialize.
 * ObjectKvp keeps its value in a public field, and ObjectDictionary holds these pairs in its
 * values list. Reads copy that list into base pair objects. SetKeyValuePair edits the list in
 * place by key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Traceback
{
[Serializable]
public sealed class ObjectKvp : UnityEngine.Soomla.Traceback.UnityNameValuePair<string> {
	public string value;
	
	public ObjectKvp(string key, string value) : base(key, value) { }
	
	public override string Value {
		get {
			return value;
		}
		set {
			this.value = value;
		}
	}
}

[Serializable]
public class ObjectDictionary : UnityEngine.Soomla.Traceback.UnityDictionary<string> {

	public List<ObjectKvp> values;

	protected override List<UnityEngine.Soomla.Traceback.UnityKeyValuePair<string, string>> KeyValuePairs {
		get {
			if (values == null) {
				values = new List<ObjectKvp>();
			}
			// Each read builds a new list, so changes made to the returned list never reach
			// values; writes go through the setter or SetKeyValuePair.
			List<UnityEngine.Soomla.Traceback.UnityKeyValuePair<string, string>> kvpsToSend = new List<UnityEngine.Soomla.Traceback.UnityKeyValuePair<string, string>>();
			foreach (ObjectKvp okvp in values) {
				kvpsToSend.Add(ConvertOkvp(okvp));
			}
			return kvpsToSend;
		}
		set {
			// A null value clears the store; any other list is appended to the existing entries
			// rather than replacing them.
			if (value == null) {
				values = new List<ObjectKvp>();
				return;
			}
			foreach (UnityEngine.Soomla.Traceback.UnityKeyValuePair<string, string> ukvp in value) {
				values.Add(ConvertUkvp(ukvp));
			}
		}
	}
	
	public ObjectKvp ConvertUkvp(UnityEngine.Soomla.Traceback.UnityKeyValuePair<string, string> ukvp) {
		return new ObjectKvp(ukvp.Key, ukvp.Value);
	}
	
	public UnityEngine.Soomla.Traceback.UnityKeyValuePair<string, string> ConvertOkvp(ObjectKvp okvp) {
		return new UnityEngine.Soomla.Traceback.UnityKeyValuePair<string, string>(okvp.Key, okvp.Value);
	}

	protected override void SetKeyValuePair(string k, string v) {
		// Keys match with ==, so lookup is case-sensitive. With a matching key, a null value
		// removes the pair and any other value replaces it; with no match the pair is appended.
		int index = this.values.FindIndex((ObjectKvp x) => (x.Key == k));
		if(index != -1) {
			if (v == null) {
				this.values.RemoveAt(index);
			} else {
				this.values[index] = new ObjectKvp(k, v);
			}
		} else {
			this.values.Add(new ObjectKvp(k, v));
		}
	}
}
}
