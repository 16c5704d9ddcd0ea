// Stand-in only (not Unity API): the loaded scene's root objects, in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static class Scene
    {
        public static readonly List<Transform> Roots = new List<Transform>();

        internal static int RootIndex(Transform transform) => Roots.IndexOf(transform);

        internal static void ParentChanged(Transform transform, bool wasActive)
        {
            if (transform.parent == null)
            {
                if (!Roots.Contains(transform))
                {
                    Roots.Add(transform);
                }
            }
            else
            {
                Roots.Remove(transform);
            }
            if (wasActive != transform.gameObject.activeInHierarchy)
            {
                Messages.ActiveChanged(transform.gameObject);
            }
        }
    }
}
