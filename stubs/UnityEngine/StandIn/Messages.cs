// Stand-in only (not Unity API): sends Unity's component messages by reflection: Awake when a
// GameObject first becomes active in the hierarchy, OnEnable/OnDisable as a Behaviour's active and
// enabled state changes, OnDestroy when an awoken component is destroyed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The message method of a type or its base types, public or not.</summary>
        internal static MethodInfo Find(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out var method))
            {
                for (var t = type; t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, name)] = method;
            }
            return method;
        }

        /// <summary>Calls a message; an exception is logged, as Unity does, and the frame goes on.</summary>
        internal static void Send(Component component, string name)
        {
            var method = Find(component.GetType(), name);
            if (method == null)
            {
                return;
            }
            try
            {
                var result = method.Invoke(component, null);
                if (result is IEnumerator routine && component is MonoBehaviour behaviour)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static bool Silent(GameObject gameObject) => Scene.Building || gameObject.isAsset;

        internal static void Added(Component component)
        {
            if (!Silent(component.gameObject))
            {
                Refresh(component);
            }
        }

        /// <summary>Brings the messages of a GameObject's subtree up to date with its active state.</summary>
        internal static void Refresh(GameObject gameObject)
        {
            if (Silent(gameObject))
            {
                return;
            }
            foreach (var component in gameObject.components.ToArray())
            {
                if (component.gameObject == gameObject)
                {
                    Refresh(component);
                }
            }
            foreach (Transform child in gameObject.transform)
            {
                Refresh(child.gameObject);
            }
        }

        internal static void Refresh(Component component)
        {
            var gameObject = component.gameObject;
            if (gameObject == null || component.destroyed || Silent(gameObject) || !(component is MonoBehaviour))
            {
                return;
            }
            bool active = gameObject.activeInHierarchy;
            if (active && !component.awoken)
            {
                component.awoken = true;
                Send(component, "Awake");
            }
            var behaviour = (Behaviour)component;
            bool enabled = active && behaviour.enabled && !component.destroyed;
            if (enabled && !behaviour.enableSent)
            {
                behaviour.enableSent = true;
                Player.Enabled((MonoBehaviour)behaviour);
                Send(component, "OnEnable");
            }
            else if (!enabled && behaviour.enableSent)
            {
                behaviour.enableSent = false;
                Send(component, "OnDisable");
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                // OnDestroy runs parent before child, as in Unity: the parent's components still see
                // their children alive.
                foreach (var component in gameObject.components.ToArray())
                {
                    DestroyComponent(component);
                }
                foreach (Transform child in gameObject.transform)
                {
                    DestroyNow(child.gameObject);
                }
                var transform = gameObject.transform;
                if (transform.parentInternal != null)
                {
                    transform.parentInternal.children.Remove(transform);
                }
                Scene.Roots.Remove(transform);
                transform.destroyed = true;
                gameObject.destroyed = true;
            }
            else if (obj is Component component && !(obj is Transform))
            {
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            else
            {
                // A Transform reaches this branch and is only marked destroyed, while its
                // GameObject and components stay in place; Unity refuses to destroy a Transform
                // component and logs an error instead.
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component component)
        {
            if (component is Transform)
            {
                return;
            }
            if (component is Behaviour behaviour && behaviour.enableSent)
            {
                behaviour.enableSent = false;
                Send(component, "OnDisable");
            }
            if (component.awoken)
            {
                Send(component, "OnDestroy");
            }
            component.destroyed = true;
        }
    }
}
