/*
 * Keeps Traceback settings as strings under keys built as "Soomla.Traceback." + prefix + "." +
 * key. Each value is kept both in the settings asset's TracebackSettings dictionary and in
 * PlayerPrefs. Instance loads the asset from Resources by name, or creates an in-memory instance
 * when none is found. GetConfigValue reads the dictionary first and falls back to PlayerPrefs,
 * writing what it finds back through SetConfigValue.
 */
using UnityEngine;
using System.Text;
using UnityEngine.Soomla.Traceback;


	namespace Soomla.Traceback {

	public class SoomlaTracebackManifestTools {
	}

	public class SoomlaTracebackEditorScript : ScriptableObject {

		public static GUILayoutOption FieldHeight = GUILayout.Height(16);
		public static GUILayoutOption FieldWidth  = GUILayout.Width(120);
		public static GUILayoutOption SpaceWidth  = GUILayout.Width(24);
		public static GUIContent EmptyContent = new GUIContent(string.Empty);

		private const string soomlaTracebackSettingsAssetName = "SoomlaTracebackEditorScript";
		public static JSONObject versionJson;
		public static WWW www;
		private const string soomSettingsPath          = "SoomlaTraceback/Resources";
		private const string soomSettingsAssetExtension = ".asset";

		[SerializeField]
		public ObjectDictionary TracebackSettings;


		/// <summary>
		/// Cached after the first access, so Resources.Load runs at most once per successful load.
		/// </summary>
		private static SoomlaTracebackEditorScript instance;
		public static SoomlaTracebackEditorScript Instance {
			get {
				if (instance == null) {
					instance = Resources.Load(soomlaTracebackSettingsAssetName) as SoomlaTracebackEditorScript;

					if (instance == null) {
						instance = ScriptableObject.CreateInstance<SoomlaTracebackEditorScript>();
					}				}
				return instance;
			}
		}
		public static void DirtyEditor() {
		}

		public static void SetConfigValue(string prefix, string key, string value) {
			PlayerPrefs.SetString("Soomla.Traceback." + prefix + "." + key, value);
			Instance.TracebackSettings["Soomla.Traceback." + prefix + "." + key] = value;
      // Each set saves PlayerPrefs immediately, so every call writes to disk.
      PlayerPrefs.Save();
		}

		public static string GetConfigValue(string prefix, string key) {
			string value = null;
			// A stored empty string counts as absent, so the lookup falls through to PlayerPrefs.
			if (Instance.TracebackSettings.TryGetValue("Soomla.Traceback." + prefix + "." + key, out value) && value.Length > 0) {
				return value;
			}
			value = PlayerPrefs.GetString("Soomla.Traceback." + prefix + "." + key);
			// The fallback is written back even when empty, so a missing key ends up stored as ""
			// in both places while the method returns null.
			SetConfigValue(prefix, key, value);
			return value.Length > 0 ? value : null;
		}
	}
}
