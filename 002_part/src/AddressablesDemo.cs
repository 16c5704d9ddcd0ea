/*
 * Checks the Addressables content catalogs for updates and applies any it finds. It then reads the
 * comma-separated text asset "UCGConfig": its entries become asset keys in configs and decide how
 * many of the listed GameObjects stay active. Show then loads the text asset named by one of those
 * keys and writes its text into the UI Text. CheckUpdate must have found updates and finished
 * before Show is used, since configs starts empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.UI;
using static UnityEngine.AddressableAssets.Addressables;

public class AddressablesDemo : MonoBehaviour
{
    public Text text;
    public List<GameObject> gameObjects;
    void Start()
    {
        Addressables.InitializeAsync(true);
    }

    List<string> configs = new List<string>();

    public async void CheckUpdate()
    {
        var handle1 = Addressables.CheckForCatalogUpdates();
        List<string> ls = await handle1.Task;
        Debug.Log("ls.Count:" + ls.Count);
        if (ls.Count > 0)
        {
            var handle2 = Addressables.UpdateCatalogs(ls);
            List<IResourceLocator> result = await handle2.Task;
            Debug.Log("result.Count" + result.Count);
            var handle = LoadAssetAsync<TextAsset>("UCGConfig");
            string config = (await handle.Task).text;
            // The handle is released only after the text has been copied out into config, so the
            // later Split works on the string, not on the asset.
            Addressables.Release(handle);
            Debug.Log("config" + config);
            configs = config.Split(",").ToList();
            // One object is kept active per key; e.g. configs "a,b" with four objects activates
            // objects 0 and 1 and deactivates 2 and 3.
            for (int i = 0; i < gameObjects.Count; i++)
            {
                if (i < configs.Count)
                    gameObjects[i].SetActive(true);
                else
                    gameObjects[i].SetActive(false);
            }
        }
        else
        {
            Debug.Log("没有需要更新的内容");
        }
    }

    public async void Show(string index)
    {
        // index is parsed as an int and used as a position in configs, so a non-numeric string or
        // a position past the last key throws.
        var handle = LoadAssetAsync<TextAsset>(configs[int.Parse(index)]);
        TextAsset config = await handle.Task;
        text.text = config.text;
        Addressables.Release(handle);
    }

    private void Test()
    {
        Debug.Log((JsonUtility.FromJson(System.IO.File.ReadAllText("C:\\WorkSpace\\velrodor_sl\\GARNORIO\\Build\\Garnorio_Data\\StreamingAssets\\aa\\settings.json"), typeof(UnityEngine.AddressableAssets.Initialization.ResourceManagerRuntimeData)) as UnityEngine.AddressableAssets.Initialization.ResourceManagerRuntimeData).CatalogLocations.Count);
    }

    public async void TestCache()
    {
        // The two Utils checks for key "3.0.0" are logged before and after the asset is loaded, so
        // their results can be compared around the download.
        Debug.Log(Utils.DependenceAssetBundleSomeVersionIsDownLoad("3.0.0"));
        Debug.Log(Utils.DependenceAssetBundleIsDownLoad("3.0.0"));
        var handle = LoadAssetAsync<TextAsset>("3.0.0");
        await handle.Task;
        Addressables.Release(handle);
        Debug.Log(Utils.DependenceAssetBundleSomeVersionIsDownLoad("3.0.0"));

        Debug.Log(Utils.DependenceAssetBundleIsDownLoad("3.0.0"));
    }
}
