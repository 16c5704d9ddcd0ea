/*
 * Groups the loaded assets of one asset ID and link under string keys, together with its parsed
 * info. The group counts as destroyable only when every asset in it has a reference count of zero
 * or less, so an empty group counts as destroyable.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DIYAvatar
{
    public class DIYAssetsData
    {
        public string ID { get; set; }
        public string Link { get; set; }
        public DIYAssetInfo Info { get; set; }
        private Dictionary<string, DIYAssetBase> m_assetDic = new Dictionary<string, DIYAssetBase>();

        public void AddAsset(string key, DIYAssetBase asset)
        {
            // A repeated key is logged and ignored, so the first asset added under a key is the
            // one kept.
            if(m_assetDic.ContainsKey(key))
            {
                Debug.LogWarning("Try to Add Repeat " + key + " Asset in " + Link);
                return;
            }
            m_assetDic.Add(key, asset);
        }

        public DIYAssetBase GetAsset(string key)
        {
            if (m_assetDic.ContainsKey(key))
            {
                return m_assetDic[key];
            }
            return null;
        }

        public bool NeedDestroy()
        {
            bool needDestroy = true;
            foreach (var key in m_assetDic.Keys)
            {
                if (!m_assetDic[key].NeedDestroy())
                {
                    needDestroy = false;
                    break;
                }
            }
            return needDestroy;
        }

        /// <summary>
        /// Info must be set before Destroy, because it is dereferenced without a check.
        /// </summary>
        public void Destroy()
        {
            Info.Destroy();
            Info = null;
            m_assetDic.Clear();
        }

        /// <summary>
        /// Returns the live dictionary, so changes a caller makes to it affect this object.
        /// </summary>
        public Dictionary<string, DIYAssetBase> GetAssetDic()
        {
            return m_assetDic;
        }
    }
}
