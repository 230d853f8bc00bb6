// Engine stand-in: UnityEngine.Events (UnityAction, UnityEvent and UnityEvent<T0..T3>).
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    /// <summary>
    /// The listeners are one immutable multicast delegate: an event copied by Object.Instantiate keeps its own list
    /// (the cloner points a listener that is a method of an object inside the cloned hierarchy at the clone, as the
    /// engine does with persistent listeners), and a listener added or removed during Invoke takes effect next time.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private protected Delegate calls;
        private protected void Add(Delegate d) => calls = Delegate.Combine(calls, d);
        private protected void Remove(Delegate d) => calls = Delegate.RemoveAll(calls, d);
        public void RemoveAllListeners() => calls = null;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => ((UnityAction)calls)?.Invoke();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => ((UnityAction<T0>)calls)?.Invoke(arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => ((UnityAction<T0, T1>)calls)?.Invoke(arg0, arg1);
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => ((UnityAction<T0, T1, T2>)calls)?.Invoke(arg0, arg1, arg2);
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) => ((UnityAction<T0, T1, T2, T3>)calls)?.Invoke(arg0, arg1, arg2, arg3);
    }
}
