using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace DIYAvatar
{
    /// <summary>
    /// Downloads and caches the asset bundles behind the library's links. Created on first use.
    /// A bundle holds, for each id it carries, the TextAsset "&lt;id&gt;_info" (DIYAssetInfo) and the
    /// asset "&lt;id&gt;" (a prefab, or a texture when the info says so).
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
        public void PurgeInstance() => m_Instance = null;

        /// <summary>
        /// One bundle a link, so every id of a link shares its download.
        /// </summary>
        private Dictionary<string, DIYAssetBundle> m_bundles = new Dictionary<string, DIYAssetBundle>();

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
            DIYAssetsData data = string.IsNullOrEmpty(id) ? null : DIYAssetLibary.Instance.GetAssetsData(id);
            if (data == null)
            {
                DIYDebug.LogError("Unknown asset id '" + id + "'.");
                callback?.Invoke(null);
                return;
            }
            DIYAssetBase loaded = data.Info != null ? data.GetAsset(data.ID) : null;
            if (loaded != null)
            {
                callback?.Invoke(loaded);
                return;
            }
            LoadBundle(data.Link, bundle =>
            {
                DIYAssetBase asset = null;
                try
                {
                    asset = bundle != null ? ReadAsset(data, bundle.ab) : null;
                }
                catch (Exception e)
                {
                    DIYDebug.LogError("Asset " + id + " cannot be read: " + e.Message);
                }
                callback?.Invoke(asset);
            });
        }

        /// <summary>
        /// Unloads the bundles whose loaded data no longer holds a retained asset.
        /// </summary>
        public void ReleaseUnusedAssetBundles()
        {
            HashSet<string> used = new HashSet<string>();
            foreach (DIYAssetsData data in DIYAssetLibary.Instance.GetAllAssetsData())
            {
                if (data.Info == null)
                {
                    continue;
                }
                if (data.NeedDestroy())
                {
                    data.Destroy();
                }
                else
                {
                    used.Add(data.Link);
                }
            }
            foreach (string link in new List<string>(m_bundles.Keys))
            {
                if (!used.Contains(link) && m_bundles[link].state != DIYAssetBundleStates.Loading)
                {
                    Unload(link);
                }
            }
        }

        /// <summary>
        /// Unloads every bundle that is not downloading and forgets every loaded asset; assets a
        /// character still holds stay with it.
        /// </summary>
        public void ReleaseAllAssetBundles()
        {
            foreach (DIYAssetsData data in DIYAssetLibary.Instance.GetAllAssetsData())
            {
                if (data.Info != null)
                {
                    data.Destroy();
                }
            }
            foreach (string link in new List<string>(m_bundles.Keys))
            {
                if (m_bundles[link].state != DIYAssetBundleStates.Loading)
                {
                    Unload(link);
                }
            }
        }

        /// <summary>
        /// Aborts the downloads in progress; their waiting callbacks are dropped.
        /// </summary>
        public void CancelAllRequestes()
        {
            foreach (DIYAssetBundle bundle in m_bundles.Values)
            {
                if (bundle.state == DIYAssetBundleStates.Loading)
                {
                    bundle.AbortRequest();
                }
            }
        }

        /// <summary>
        /// Deletes the bundle files cached on disk (Unity's cache under persistentDataPath) for
        /// every link of the library.
        /// </summary>
        public void ClearAllPersistentFiles()
        {
            foreach (DIYAssetsData data in DIYAssetLibary.Instance.GetAllAssetsData())
            {
                Caching.ClearAllCachedVersions(BundleName(data.Link));
            }
        }

        private void LoadBundle(string link, Action<DIYAssetBundle> onLoaded)
        {
            DIYAssetBundle bundle;
            if (!m_bundles.TryGetValue(link, out bundle))
            {
                bundle = new DIYAssetBundle { name = BundleName(link) };
                m_bundles.Add(link, bundle);
            }
            if (bundle.state == DIYAssetBundleStates.Loaded)
            {
                onLoaded(bundle);
                return;
            }
            // A listener that throws is logged, so the others still run and the request is freed.
            bundle.requestCompleted += (DIYAssetBundle finished) =>
            {
                try
                {
                    onLoaded(finished.state == DIYAssetBundleStates.Loaded ? finished : null);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            };
            if (bundle.state != DIYAssetBundleStates.Loading)
            {
                Download(link, bundle);
            }
        }

        /// <summary>
        /// Downloads through Unity's cache: a version already cached is read from disk. The
        /// version is the link's hash, so a new link downloads again.
        /// </summary>
        private async void Download(string link, DIYAssetBundle bundle)
        {
            bundle.state = DIYAssetBundleStates.Loading;
            AssetBundle ab = null;
            string error = null;
            try
            {
                CachedAssetBundle cached = new CachedAssetBundle(bundle.name, Hash128.Parse(Version(link)));
                UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(link, cached, 0);
                request.timeout = Timeout;
                bundle.request = request;
                await request.SendWebRequest();
                if (bundle.request != request)
                {
                    // Aborted: the bundle already dropped its listeners and failed.
                    return;
                }
                error = request.result == UnityWebRequest.Result.Success ? null : request.error;
                ab = error == null ? DownloadHandlerAssetBundle.GetContent(request) : null;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            if (ab != null)
            {
                bundle.ab = ab;
                bundle.state = DIYAssetBundleStates.Loaded;
                DIYDebug.Log("Asset bundle " + bundle.name + " loaded from " + link + ".");
            }
            else
            {
                bundle.state = DIYAssetBundleStates.Failed;
                DIYDebug.LogError("Asset bundle " + link + " failed: " + error);
            }
            bundle.RequestFinished();
            bundle.DestroyRequest();
        }

        /// <summary>
        /// The id's info and asset, read once; later loads get the same asset.
        /// </summary>
        private DIYAssetBase ReadAsset(DIYAssetsData data, AssetBundle ab)
        {
            DIYAssetBase asset = data.Info != null ? data.GetAsset(data.ID) : null;
            if (asset != null)
            {
                return asset;
            }
            TextAsset infoText = ab.LoadAsset<TextAsset>(data.ID + "_info");
            if (infoText == null)
            {
                DIYDebug.LogError("Asset bundle " + ab.name + " has no info for " + data.ID + ".");
                return null;
            }
            DIYAssetInfo info = new DIYAssetInfo();
            info.LoadInfo(infoText);
            if (info.AssetType == DIYAssetType.Texture)
            {
                Texture2D texture = ab.LoadAsset<Texture2D>(data.ID);
                asset = texture != null ? new DIYAssetTexture(texture) : null;
            }
            else
            {
                GameObject prefab = ab.LoadAsset<GameObject>(data.ID);
                asset = prefab != null ? new DIYAssetPrefab(prefab) : null;
            }
            if (asset == null)
            {
                DIYDebug.LogError("Asset bundle " + ab.name + " has no asset " + data.ID + ".");
                return null;
            }
            asset.AssetsData = data;
            data.Info = info;
            data.AddAsset(data.ID, asset);
            return asset;
        }

        private void Unload(string link)
        {
            DIYAssetBundle bundle = m_bundles[link];
            if (bundle.ab != null)
            {
                bundle.ab.Unload(true);
                bundle.ab = null;
            }
            bundle.DestroyRequest();
            m_bundles.Remove(link);
        }

        private static string BundleName(string link)
        {
            return Path.GetFileNameWithoutExtension((link ?? "").Split('?')[0]);
        }

        private static string Version(string link)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(link))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
