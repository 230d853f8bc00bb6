// Engine stand-in: UnityEngine.UI.Extensions.UIVerticalScroller, a vertical list that centres one element at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// Elements are children of `scrollingPanel`, laid out top to bottom `elementSize` apart; the panel moves so that the
    /// element at `currentIndex` sits at its origin. ScrollTo moves there over `scrollTime` (unscaled) seconds while
    /// `isChanging` is true, then raises `onChange` with the centred index and calls the caller's callback.
    /// </summary>
    public class UIVerticalScroller : MonoBehaviour
    {
        public RectTransform scrollingPanel;   // the content: elements are its children
        public GameObject detailView;          // template cloned by GetDetailView
        public float elementSize = 200f;
        public float scrollTime = 0.3f;
        public UnityEvent<int> onChange = new UnityEvent<int>();
        public List<GameObject> elements = new List<GameObject>();

        int m_Current, m_Target;
        bool m_Changing;
        Coroutine m_Move;
        Action m_Done;

        public int currentIndex => m_Current;
        public bool isChanging => m_Changing;
        public int Count => elements.Count;

        /// <summary>A new active element cloned from detailView under the panel; AddChild puts it in the list.</summary>
        public GameObject GetDetailView()
        {
            var go = Instantiate(detailView, Panel);
            go.SetActive(true);
            return go;
        }

        public T GetUIView<T>(GameObject view) => view == null ? default : view.GetComponent<T>();

        public T GetCurrentView<T>() =>
            m_Current >= 0 && m_Current < elements.Count && elements[m_Current] != null ? GetUIView<T>(elements[m_Current]) : default;

        /// <summary>Appends an element at the end of the list (isCached: the element is kept for reuse, as it always is here).</summary>
        public void AddChild(GameObject child, bool isCached = false)
        {
            if (child.transform.parent != Panel) child.transform.SetParent(Panel, false);
            elements.Add(child);
            child.transform.localPosition = new Vector3(0f, -(elements.Count - 1) * elementSize, 0f);
        }

        /// <summary>Destroys every element (the game always asks for destroy).</summary>
        public void RemoveAllChildren(bool destroy)
        {
            StopMove();
            foreach (var go in elements)
                if (go != null) Destroy(go);
            elements.Clear();
            m_Current = 0;
            Place(0f);
            m_Done = null;
        }

        /// <summary>
        /// Centres element `index` (clamped to the list). `animate` false jumps at once; `delay` waits first (unscaled).
        /// The change event is raised whenever a scroll ends, also when the index was already centred.
        /// A scroll started while another runs replaces it; both callbacks run when it ends.
        /// </summary>
        public void ScrollTo(int index, bool animate = true, float delay = 0f, Action onDone = null)
        {
            StopMove();
            m_Done += onDone;
            m_Target = Math.Max(0, Math.Min(elements.Count - 1, index));
            if (isActiveAndEnabled && (animate || delay > 0f))
            {
                m_Changing = true;
                m_Move = StartCoroutine(Move(m_Target, animate, delay));
            }
            else
                Finish(m_Target);
        }

        IEnumerator Move(int target, bool animate, float delay)
        {
            for (float t = 0f; t < delay; t += Time.unscaledDeltaTime) yield return null;
            float from = Panel.localPosition.y, to = target * elementSize;
            for (float t = 0f; animate && t < scrollTime; t += Time.unscaledDeltaTime)
            {
                float k = t / scrollTime;
                Place(from + (to - from) * k * k * (3f - 2f * k));
                yield return null;
            }
            m_Move = null;
            Finish(target);
        }

        void Finish(int target)
        {
            m_Changing = false;
            var done = m_Done;
            m_Done = null;
            if (elements.Count > 0) m_Current = target;
            Place(m_Current * elementSize);
            if (elements.Count > 0) onChange.Invoke(m_Current);
            done?.Invoke();
        }

        /// <summary>A list hidden while it moves lands on its target at once.</summary>
        protected virtual void OnDisable()
        {
            if (m_Move == null) return;
            m_Move = null;
            Finish(m_Target);
        }

        void StopMove()
        {
            if (m_Move != null) StopCoroutine(m_Move);
            m_Move = null;
            m_Changing = false;
        }

        Transform Panel => scrollingPanel != null ? scrollingPanel : transform;

        void Place(float y)
        {
            var p = Panel.localPosition;
            if (Panel != transform) Panel.localPosition = new Vector3(p.x, y, p.z);
        }
    }
}
