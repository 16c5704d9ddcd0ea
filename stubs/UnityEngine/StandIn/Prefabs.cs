// Stand-in only (not Unity API): the prefabs the host registers, as assets: they are not part of the
// scene and get no messages; Resources, Addressables and asset bundles load them by key.
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static class Prefabs
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static void Register(string key, GameObject prefab)
        {
            MarkAsset(prefab);
            if (prefab.transform.parent != null)
            {
                prefab.transform.SetParent(null, false);
            }
            Scene.Roots.Remove(prefab.transform);
            prefabs[key] = prefab;
        }

        public static bool TryGet(string key, out GameObject prefab) => prefabs.TryGetValue(key, out prefab);

        static void MarkAsset(GameObject gameObject)
        {
            gameObject.isAsset = true;
            foreach (Transform child in gameObject.transform)
            {
                MarkAsset(child.gameObject);
            }
        }
    }
}
