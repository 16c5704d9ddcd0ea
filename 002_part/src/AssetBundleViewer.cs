/*
 * Inspects asset bundles while debugging. On start it loads the bundle at filePath and logs each
 * asset's name and type. GetLocalBundleTextAsset logs the text of that bundle's TextAssets, and
 * GetBundleAssetsFormWeb downloads the bundle at url and logs both kinds of output. Every path
 * unloads the bundle with false afterwards, so the loaded assets stay in memory while the bundle
 * itself is released. CheckCache asks Addressables whether the bundles behind an address are
 * already in Unity's cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
public class AssetBundleViewer : MonoBehaviour
{
    public string filePath;
    public string url;

    void Start()
    {
        // The lambda runs when the asynchronous load completes, and the bundle is unloaded inside
        // it only after its assets are logged.
        AssetBundle.LoadFromFileAsync(filePath).completed += (op) =>
        {
            //获取所有资源
            (op as AssetBundleCreateRequest).assetBundle.LoadAllAssets().ToList().ForEach(obj =>
           {
               Debug.Log($"name:{obj.name}  type:{obj.GetType()}");
           });
            (op as AssetBundleCreateRequest).assetBundle.Unload(false);
        };

    }
    /// <summary>
    /// 读取本地bundle设置
    /// </summary>
    public void GetLocalBundleTextAsset()
    {
        AssetBundle.LoadFromFileAsync(filePath).completed += (op) =>
        {
            //获取所有资源
            (op as AssetBundleCreateRequest).assetBundle.LoadAllAssets().ToList().ForEach(obj =>
            {
                if (obj is TextAsset)
                {
                    Debug.Log((obj as TextAsset).text);
                }
            });
            (op as AssetBundleCreateRequest).assetBundle.Unload(false);
        };
    }
    /// <summary>
    /// 读取网络bundle设置
    /// </summary>
    public void GetBundleAssetsFormWeb()
    {
        StartCoroutine(GetAssetsFromWeb());
    }
    IEnumerator GetAssetsFromWeb()
    {
        using (UnityWebRequest uwr = UnityWebRequestAssetBundle.GetAssetBundle(url))
        {
            yield return uwr.SendWebRequest();
            // On failure only the error is logged, and nothing is unloaded because no bundle was
            // obtained.
            if (uwr.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(uwr.error);
            }
            else
            {
                // Get downloaded asset bundle
                var assets = DownloadHandlerAssetBundle.GetContent(uwr).LoadAllAssets(); //这样可以获取到资源并把之加载到内存  
                for (int i = 0; i < assets.Length; i++)
                {
                    var type = assets[i].GetType();
                    Debug.Log($"{type}:{assets[i].name}");
                }
                Debug.Log("count:" + assets.Length);
                for (int i = 0; i < assets.Length; i++)
                {
                    TextAsset ta = assets[i] as TextAsset; //强制转换资源  
                    if (ta != null)
                    {
                        Debug.Log(ta.text);
                    }
                }
                // GetContent is called a second time here to reach the same downloaded bundle so
                // it can be unloaded.
                DownloadHandlerAssetBundle.GetContent(uwr).Unload(false);
            }
        }
    }
    //检查是否在AB缓存包中
    public bool CheckCache(string _name, Type t)
    {
        bool cache = true;
        // WaitForCompletion blocks until the location lookup finishes.
        var handle = Addressables.LoadResourceLocationsAsync(_name, t);
        var locations = handle.WaitForCompletion() as List<IResourceLocation>;
        // Cached only when every location's bundle is cached; no location counts as not cached.
        locations.ForEach(h =>
        {
           // Each location's asset bundle dependency carries the bundle name and hash that
           // identify the cached version.
           var op = h.Dependencies.ToList().Find(r => r.ResourceType == typeof(IAssetBundleResource)).Data
            as AssetBundleRequestOptions;
            // The name and parsed hash together make IsVersionCached check that exact version, not
            // just any copy of the bundle.
            var cachedBundle = new CachedAssetBundle(op.BundleName, Hash128.Parse(op.Hash));
            cache &= Caching.IsVersionCached(cachedBundle);
            Debug.Log("cache: " + cache);
        });
        Addressables.Release(handle);
        return cache && locations.Count > 0;
    }



}
