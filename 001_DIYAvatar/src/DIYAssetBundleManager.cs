using System;

namespace DIYAvatar
{
    /// <summary>
    /// Downloads and caches the asset bundles behind the library's links. Created on first use.
    /// </summary>
    public class DIYAssetBundleManager
    {
        private static DIYAssetBundleManager m_Instance;
        public static DIYAssetBundleManager Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new DIYAssetBundleManager();
                }
                return m_Instance;
            }
        }

        DIYAssetBundleManager()
        {
        }

        /// <summary>
        /// Request timeout in seconds; 0 means none.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Calls back exactly once, with null when the id is unknown or the load fails; the
        /// callback may run before this returns. The caller retains the asset.
        /// </summary>
        public void LoadAssetData(string id, Action<DIYAssetBase> callback)
        {
            throw new NotImplementedException("[7/8]");
        }

        /// <summary>
        /// Unloads the bundles whose loaded data no longer holds a retained asset.
        /// </summary>
        public void ReleaseUnusedAssetBundles()
        {
            throw new NotImplementedException("[7/8]");
        }

        public void ReleaseAllAssetBundles()
        {
            throw new NotImplementedException("[7/8]");
        }

        /// <summary>
        /// Aborts the downloads in progress; their waiting callbacks are dropped.
        /// </summary>
        public void CancelAllRequestes()
        {
            throw new NotImplementedException("[7/8]");
        }

        /// <summary>
        /// Deletes the bundle files cached on disk.
        /// </summary>
        public void ClearAllPersistentFiles()
        {
            throw new NotImplementedException("[7/8]");
        }
    }
}
