// Stand-in only (not Unity API): the loaded scene's root objects, in order, and its loading: while
// the host builds the scene no message runs; Load then awakens every active object, as a scene load
// does in Unity.
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static class Scene
    {
        public static readonly List<Transform> Roots = new List<Transform>();

        /// <summary>True while the host builds the scene or a prefab: no message runs.</summary>
        public static bool Building { get; set; }

        public static void Load()
        {
            Building = false;
            foreach (var root in Roots.ToArray())
            {
                if (!root.gameObject.isAsset)
                {
                    Messages.Refresh(root.gameObject);
                }
            }
        }

        /// <summary>Destroys every object of the scene, as loading another scene does.</summary>
        public static void Unload()
        {
            foreach (var root in Roots.ToArray())
            {
                Object.DestroyImmediate(root.gameObject);
            }
            Roots.Clear();
        }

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
                Messages.Refresh(transform.gameObject);
            }
        }

        /// <summary>The object at a path from a root ("Canvas/EditMenu/Save"), active or not.</summary>
        public static GameObject Find(string path)
        {
            var parts = path.Split(new[] { '/' }, 2);
            foreach (var root in Roots)
            {
                if (root.name == parts[0] && !root.gameObject.isAsset)
                {
                    var found = parts.Length == 1 ? root : root.Find(parts[1]);
                    if (found != null)
                    {
                        return found.gameObject;
                    }
                }
            }
            return null;
        }
    }
}
