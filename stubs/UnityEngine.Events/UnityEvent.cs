// Stand-in for UnityEngine.Events (Unity engine, not rebuilt here): UnityEvent and UnityAction.
// Listeners added while the host builds the scene or a prefab are the scene's persistent ones: they
// are copied by Instantiate and kept by RemoveAllListeners, as in Unity; the others are runtime ones.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        List<System.Delegate> persistent = new List<System.Delegate>();
        [System.NonSerialized] readonly List<System.Delegate> listeners = new List<System.Delegate>();

        protected void AddCall(System.Delegate call)
        {
            if (call != null)
            {
                (StandIn.Scene.Building ? persistent : listeners).Add(call);
            }
        }

        protected void RemoveCall(System.Delegate call)
        {
            listeners.RemoveAll(l => l.Equals(call));
        }

        // A listener added or removed while the event runs takes effect from the next Invoke.
        protected System.Delegate[] Calls()
        {
            var calls = new List<System.Delegate>(persistent);
            calls.AddRange(listeners);
            return calls.ToArray();
        }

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
