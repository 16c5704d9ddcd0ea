/*
 * Wraps a loaded prefab and makes a new instance of it on each CreateGameObject call, while the
 * prefab itself stays private.
 */
using UnityEngine;

namespace DIYAvatar
{
    public class DIYAssetPrefab : DIYAssetBase
    {
        private GameObject Prefab { get; set; }

        public DIYAssetPrefab(GameObject prefab)
        {
            Prefab = prefab;
        }

        public GameObject CreateGameObject()
        {
            return GameObject.Instantiate(Prefab);
        }
    }
}
