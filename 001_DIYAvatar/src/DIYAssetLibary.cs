using System.Collections.Generic;

namespace DIYAvatar
{
    /// <summary>
    /// Every known asset id with its link and, once loaded, its assets. Created on first use.
    /// </summary>
    public class DIYAssetLibary
    {
        private static DIYAssetLibary m_Instance;
        public static DIYAssetLibary Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new DIYAssetLibary();
                }
                return m_Instance;
            }
        }
        public void PurgeInstance() => m_Instance = null;

        private Dictionary<string, DIYAssetsData> m_assets = new Dictionary<string, DIYAssetsData>();

        DIYAssetLibary()
        {
        }

        /// <summary>
        /// Keeps one entry an id; an entry that is already loaded is never replaced.
        /// </summary>
        public void AddAsset(DIYAssetsData data)
        {
            if (data == null || string.IsNullOrEmpty(data.ID))
            {
                return;
            }
            DIYAssetsData known;
            if (m_assets.TryGetValue(data.ID, out known) && known.Info != null)
            {
                if (known.Link != data.Link)
                {
                    DIYDebug.LogWarning("Asset " + data.ID + " is loaded from " + known.Link + "; its new link is not taken.");
                }
                return;
            }
            m_assets[data.ID] = data;
        }

        /// <summary>
        /// Null when the id was never added.
        /// </summary>
        public DIYAssetsData GetAssetsData(string id)
        {
            DIYAssetsData data;
            if (id != null && m_assets.TryGetValue(id, out data))
            {
                return data;
            }
            return null;
        }

        /// <summary>
        /// Every entry, loaded or not.
        /// </summary>
        public ICollection<DIYAssetsData> GetAllAssetsData()
        {
            return m_assets.Values;
        }
    }
}
