/*
 * Loads the localization table and looks up display strings. Init clears the table, loads a text
 * asset through Addressables, parses it as a JSON list and stores each item's zhn and English text
 * under its IDEX key. GetTips returns the English text for a key and only has data after Init
 * completes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.AddressableAssets;


class LanguageItem
{
    public string IDEX;
    public string zhn;
    public string English;
}

public class Language
{
    /// <summary>
    /// 解析到字典中
    /// </summary>
    static Dictionary<string, Dictionary<string, string>> dic;
    static Language()
    {
        dic = new Dictionary<string, Dictionary<string, string>>();
    }
    public static async Task Init()
    {
        dic.Clear();
        var handle = Addressables.LoadAssetAsync<TextAsset>("DataUgcLanguage");
        var languageAsset = await handle.Task;
        var json = JsonConvert.DeserializeObject<List<LanguageItem>>(languageAsset.text);
        Addressables.Release(handle);
        json.ForEach(item =>
        {
            var idex = item.IDEX;
            var zhn = item.zhn;
            var English = item.English;
            var value = new Dictionary<string, string>();
            value.Add("zhn", zhn);
            value.Add("English", English);
            // Add throws on a repeated IDEX, which stops loading partway through the list.
            dic.Add(idex, value);
        });
        await Task.Yield();
    }

    public static string GetTips(string key)
    {
        // Falls back to the key itself when the key is missing. When the key exists but has no
        // English entry, TryGetValue sets value to null, so null is returned.
        string value = key;
        Dictionary<string, string> dicGetValue = new Dictionary<string, string>();
        if (!dic.TryGetValue(key, out dicGetValue))
        {
            LogSDK.Log.warning($"Can Not Get Tips By Key:{key}");
        }
        if (dicGetValue != null && !dicGetValue.TryGetValue("English",out value))
        {
            LogSDK.Log.warning($"Can Not Get English Tips By Key:{key}");
        }
        return value;
    }

}
