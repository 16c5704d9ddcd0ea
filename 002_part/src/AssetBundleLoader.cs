using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.AddressableAssets;

public class AssetBundleLoader : MonoBehaviour
{
    static AssetBundleLoader instance;
    static AssetBundleLoader()
    {
        // Made once, on first use of the type, on a GameObject of its own that scene loads keep.
        instance = new GameObject("AssetBundleLoader").AddComponent<AssetBundleLoader>();
        DontDestroyOnLoad(instance.gameObject);
    }

    public static AssetBundleLoader Instance
    {
        get
        {
            return instance;
        }
    }
}
