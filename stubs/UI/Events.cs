// Engine stand-in: UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0> and UnityEvent<T0, T1>).
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// The listeners are one immutable multicast delegate: an event copied by Object.Instantiate keeps its own list
    /// (the cloner points a listener that is a method of an object inside the cloned hierarchy at the clone, as the
    /// engine does with persistent listeners), and a listener added during Invoke takes effect next time.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private protected Delegate calls;
        private protected void Add(Delegate d) => calls = Delegate.Combine(calls, d);
        public void RemoveAllListeners() => calls = null;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() => ((UnityAction)calls)?.Invoke();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) => ((UnityAction<T0>)calls)?.Invoke(arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void Invoke(T0 arg0, T1 arg1) => ((UnityAction<T0, T1>)calls)?.Invoke(arg0, arg1);
    }
}
