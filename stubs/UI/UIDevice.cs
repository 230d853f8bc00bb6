// Engine stand-in: the console device's side of the UI (taps on named controls, and `Screen`, the renderer's stand-in).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.UI.Extensions;

namespace UnityEngine.UI
{
    /// <summary>
    /// Finds controls by GameObject name among the objects active in hierarchy, in hierarchy order. A name may also be
    /// a path ending ("Popup/ok"), and may end in "#n" to take the n-th (from 0) of several controls of that name, as
    /// Screen numbers them. Each action returns false when no such control is active or it is not interactable.
    /// </summary>
    public static class UIDevice
    {
        public static bool Click(string name)
        {
            var b = Find<Button>(name);
            if (b != null) return b.Click();
            var t = Find<Toggle>(name);
            return t != null && t.Click();
        }

        /// <summary>on null flips the toggle, as a tap does.</summary>
        public static bool SetToggle(string name, bool? on)
        {
            var t = Find<Toggle>(name);
            if (t == null || !t.IsReachable()) return false;
            t.isOn = on ?? !t.isOn;
            return true;
        }

        public static bool Slide(string name, float value)
        {
            var s = Find<Slider>(name);
            if (s == null || !s.IsReachable()) return false;
            s.value = value;
            return true;
        }

        public static bool Type(string name, string text)
        {
            var f = Find<InputField>(name);
            return f != null && f.Type(text);
        }

        /// <summary>Scrolls the named UIVerticalScroller to an element; true when it exists and is active.</summary>
        public static bool Scroll(string name, int index)
        {
            var s = Find<UIVerticalScroller>(name);
            if (s == null || !s.isActiveAndEnabled) return false;
            s.ScrollTo(index);
            return true;
        }

        /// <summary>
        /// The texts and controls now active in hierarchy, one a line, in hierarchy order. Objects under a CanvasGroup
        /// of alpha 0, disabled components and texts that are empty or fully transparent are not shown.
        /// </summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            var seen = new Dictionary<string, int>();
            var all = Walk().ToList();
            var total = all.SelectMany(e => Kinds(e.go)).GroupBy(k => k).ToDictionary(g => g.Key, g => g.Count());
            foreach (var (go, visible) in all)
                foreach (var kind in Kinds(go))
                {
                    seen.TryGetValue(kind, out int n);
                    seen[kind] = n + 1;
                    if (!visible) continue;
                    string label = total[kind] > 1 ? go.name + "#" + n : go.name;
                    string line = Line(go, kind[0], label);
                    if (line != null) sb.Append(line).Append('\n');
                }
            return sb.ToString();
        }

        static string Line(GameObject go, char kind, string label)
        {
            switch (kind)
            {
                case 'T':
                    var text = go.GetComponent<Text>();
                    return text.text.Length == 0 || text.color.a <= 0f ? null : "Text  " + label + ": " + Quote(text.text);
                case 'B': return "Button " + label + Off(go.GetComponent<Button>());
                case 'G':
                    var t = go.GetComponent<Toggle>();
                    return "Toggle " + label + (t.isOn ? " on" : " off") + Off(t);
                case 'S':
                    var s = go.GetComponent<Slider>();
                    return "Slider " + label + " " + s.value.ToString("0.###", CultureInfo.InvariantCulture) + Off(s);
                case 'I':
                    var f = go.GetComponent<InputField>();
                    return "Input " + label + " " + Quote(f.text) + Off(f);
                default:
                    var l = go.GetComponent<UIVerticalScroller>();
                    return "List " + label + " " + l.currentIndex + "/" + l.Count + (l.isChanging ? " moving" : "");
            }
        }

        static string Off(Selectable s) => s.IsReachable() ? "" : " (disabled)";

        static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";

        // Kind keys "<letter>:<name>" of the enabled controls on an object, for numbering same-named ones.
        static IEnumerable<string> Kinds(GameObject go)
        {
            if (On(go.GetComponent<Text>())) yield return "T:" + go.name;
            if (On(go.GetComponent<Button>())) yield return "B:" + go.name;
            if (On(go.GetComponent<Toggle>())) yield return "G:" + go.name;
            if (On(go.GetComponent<Slider>())) yield return "S:" + go.name;
            if (On(go.GetComponent<InputField>())) yield return "I:" + go.name;
            if (On(go.GetComponent<UIVerticalScroller>())) yield return "L:" + go.name;
        }

        static bool On(Behaviour b) => b != null && b.enabled;

        static T Find<T>(string name) where T : Behaviour
        {
            int nth = 0, hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash);
            else nth = 0;
            int last = name.LastIndexOf('/');
            string leaf = last >= 0 ? name.Substring(last + 1) : name;
            foreach (var (go, _) in Walk())
            {
                if (go.name != leaf || (last >= 0 && !Path(go).EndsWith("/" + name) && Path(go) != name)) continue;
                var c = go.GetComponent<T>();
                if (On(c) && nth-- == 0) return c;
            }
            return null;
        }

        static string Path(GameObject go) =>
            go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;

        // Objects active in hierarchy, depth first from the roots; visible is false under a CanvasGroup of alpha 0.
        static IEnumerable<(GameObject go, bool visible)> Walk()
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in EngineLoop.AllGameObjects)
                if (go != null && go.transform.parent == null) roots.Add(go);
            var list = new List<(GameObject, bool)>();
            foreach (var r in roots) Walk(r.transform, true, list);
            return list;
        }

        static void Walk(Transform t, bool visible, List<(GameObject, bool)> list)
        {
            if (!t.gameObject.activeSelf) return;
            var g = t.GetComponent<CanvasGroup>();
            if (g != null && g.enabled && g.alpha <= 0f) visible = false;
            list.Add((t.gameObject, visible));
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), visible, list);
        }
    }
}
