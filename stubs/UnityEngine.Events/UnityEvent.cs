// Stand-in for UnityEngine.Events (Unity engine, not rebuilt here): UnityEvent and UnityAction, a
// list of runtime listeners called in order; scene-wired listeners are added by the host.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        readonly List<System.Delegate> listeners = new List<System.Delegate>();

        protected void AddCall(System.Delegate call)
        {
            if (call != null)
            {
                listeners.Add(call);
            }
        }

        protected void RemoveCall(System.Delegate call)
        {
            listeners.RemoveAll(l => l.Equals(call));
        }

        // A listener added or removed while the event runs takes effect from the next Invoke.
        protected System.Delegate[] Calls() => listeners.ToArray();

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);

        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (UnityAction call in Calls())
            {
                call();
            }
        }
    }

    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls())
            {
                call(arg0);
            }
        }
    }
}
