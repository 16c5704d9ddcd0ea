using System;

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

        DIYAssetLibary()
        {
        }

        /// <summary>
        /// Keeps one entry an id; an entry that is already loaded is never replaced.
        /// </summary>
        public void AddAsset(DIYAssetsData data)
        {
            throw new NotImplementedException("[7/8]");
        }

        /// <summary>
        /// Null when the id was never added.
        /// </summary>
        public DIYAssetsData GetAssetsData(string id)
        {
            throw new NotImplementedException("[7/8]");
        }
    }
}
