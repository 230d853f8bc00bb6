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
            return b != null ? Act(b, x => x.onClick.Invoke()) : SetToggle(name, null);
        }

        /// <summary>on null flips the toggle, as a tap does.</summary>
        public static bool SetToggle(string name, bool? on) => Act(Find<Toggle>(name), t => t.isOn = on ?? !t.isOn);

        public static bool Slide(string name, float value) => Act(Find<Slider>(name), s => s.value = value);

        public static bool Type(string name, string text) => Act(Find<InputField>(name), f => f.text = text);

        static bool Act<T>(T control, Action<T> act) where T : Selectable
        {
            if (control == null || !control.IsReachable()) return false;
            // As the engine's event system: a handler that throws is logged and the game goes on.
            try { act(control); } catch (Exception e) { Debug.LogException(e); }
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
            var all = Walk().SelectMany(e => Controls(e.go).Select(c => (c, e.visible))).ToList();
            var total = all.GroupBy(e => Key(e.c)).ToDictionary(g => g.Key, g => g.Count());
            foreach (var (c, visible) in all)
            {
                string key = Key(c);
                seen.TryGetValue(key, out int n);
                seen[key] = n + 1;
                string line = visible ? Line(c, total[key] > 1 ? c.gameObject.name + "#" + n : c.gameObject.name) : null;
                if (line != null) sb.Append(line).Append('\n');
            }
            return sb.ToString();
        }

        static string Line(Behaviour c, string label)
        {
            switch (c)
            {
                case Text text: return text.text.Length == 0 || text.color.a <= 0f ? null : "Text  " + label + ": " + Quote(text.text);
                case Button b: return "Button " + label + Off(b);
                case Toggle t: return "Toggle " + label + (t.isOn ? " on" : " off") + Off(t);
                case Slider s: return "Slider " + label + " " + s.value.ToString("0.###", CultureInfo.InvariantCulture) + Off(s);
                case InputField f: return "Input " + label + " " + Quote(f.text) + Off(f);
                case UIVerticalScroller l: return "List " + label + " " + l.currentIndex + "/" + l.Count + (l.isChanging ? " moving" : "");
                default: return null;
            }
        }

        static string Off(Selectable s) => s.IsReachable() ? "" : " (disabled)";

        static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";

        // The enabled controls on an object, in the order Screen lists them; same-named ones of a type are numbered.
        static IEnumerable<Behaviour> Controls(GameObject go) => new Behaviour[] { go.GetComponent<Text>(), go.GetComponent<Button>(),
            go.GetComponent<Toggle>(), go.GetComponent<Slider>(), go.GetComponent<InputField>(), go.GetComponent<UIVerticalScroller>() }.Where(On);

        static string Key(Behaviour c) => c.GetType().Name + ":" + c.gameObject.name;

        static bool On(Behaviour b) => b != null && b.enabled;

        static T Find<T>(string name) where T : Behaviour
        {
            int nth = 0, hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash);
            int last = name.LastIndexOf('/');
            string leaf = last >= 0 ? name.Substring(last + 1) : name;
            foreach (var (go, _) in Walk())
            {
                if (go.name != leaf || (last >= 0 && !("/" + Path(go)).EndsWith("/" + name))) continue;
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
