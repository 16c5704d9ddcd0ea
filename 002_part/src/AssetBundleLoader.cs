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
        // Made once, on first use of the type, with new rather than AddComponent, so it has no
        // GameObject.
        instance = new AssetBundleLoader();
    }

    public static AssetBundleLoader Instance
    {
        get
        {
            return instance;
        }
    }
}
