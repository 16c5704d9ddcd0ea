/*
 * Static helpers that work on exported GLB files and on Addressables. They cover file MD5s,
 * reading a scene name or a role value out of GLB or glTF text, comma-separated number parsing,
 * checks on Addressables keys and cached bundles, catalog updates, and window placement.
 * GetSpecialDirectoryPaths feeds GetAllExportedFilePaths, which MoveExportFileDirection copies
 * from and FilterMenuDataFormExportedGlb reads. The filter matches each GLB's scene name from
 * GetClothesName2 against Common.Instance.ClothesInfos. Most helpers log through LogSDK and return
 * a fallback value, but GetClothesName2 and the directory scans let exceptions reach the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GLTF;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityGLTF;
using UnityGLTF.Loader;
using Formatting = System.Xml.Formatting;

public class Utils
{
    //读取文件的md5值
    public static string BuildFileMd5(string filePath)
    {
        // This stays null when the file can't be opened or hashed; the exception is only logged,
        // so callers must check for null.
        string md5str = null;
        try
        {
            using (FileStream fs = File.OpenRead(filePath))
            {
                md5str = FormatMD5(MD5.Create().ComputeHash(fs));
            }
        }
        catch (Exception _e)
        {
            LogSDK.Log.warning(string.Format("Build File Md5 Field! {0}", _e.Message));
        }

        return md5str;
    }

    ///<summary> 
    /// 将字节数组格式成哈希 
    ///</summary> 
    ///<param name="data">字节数组</param> 
    ///<returns>哈希字符串</returns> 
    public static string FormatMD5(byte[] data)
    {
        // BitConverter gives text like "0A-1F"; removing the dashes and lowercasing gives "0a1f",
        // so a 16-byte MD5 becomes 32 hex characters.
        return BitConverter.ToString(data).Replace("-", "").ToLower();
    }

    /// <summary>
    /// Reads the whole file as text and captures everything between "ConfigJson":" and the last "}}
    /// on that line, because .* is greedy and stops at a line break. The capture is unescaped,
    /// parsed as JSON, and its "role" string is returned. No match, or any exception while reading
    /// or parsing, logs a warning and returns "boy".
    /// </summary>
    public static string GetSexFromConfigJson(string glbPath)
    {
        try
        {
            string data = File.ReadAllText(glbPath);
            Regex regex = new Regex(@"(?<=\""ConfigJson\"":\"").*(?=\""}})");
            Match m = regex.Match(data);
            if (m.Success)
            {
                // The captured text is a JSON string held inside another JSON string, so sequences
                // such as \" must become plain characters before it will parse.
                var json = Regex.Unescape( m.Value);  
                var sex = JsonConvert.DeserializeObject<JToken>(json,new JsonSerializerSettings() { CheckAdditionalContent = false}).Value<string>("role");
                return sex;
            }
            else
            {
                LogSDK.Log.warning($"can not get ConfigJson from {glbPath}");
                return "boy";
            }
        }
        catch
        {
            LogSDK.Log.warning($"can not get ConfigJson from {glbPath}");
            return "boy";
        }
    }

    public static string GetClothesName( string glbPath)
    {
        // Opening the file sits outside the try, so a missing or locked file throws to the caller;
        // failures after that are caught and yield "".
        using (var stream = File.OpenRead(glbPath))
        {
            try
            {
                stream.Position = 0;

                // For a binary GLB, ParseJsonChunk is called first and the reader starts wherever
                // it leaves the stream; a plain glTF is rewound and read whole as JSON.
                if (GLTFParser.IsGLB(stream))
                {
                    GLTFParser.ParseJsonChunk(stream, 0);
                }
                else
                {
                    stream.Position = 0;
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    // Setting CheckAdditionalContent to false makes Json.NET ignore whatever
                    // follows the first JSON value, such as trailing binary data, instead of
                    // throwing.
                    var settings = new JsonSerializerSettings() { CheckAdditionalContent = false };
                    var jsonMap = JsonConvert.DeserializeObject<JObject>(reader.ReadToEnd(),settings);
                    // A file without a "scenes" entry throws here and lands in the catch, giving
                    // ""; only the first scene's name is used.
                    var scenes = JsonConvert.DeserializeObject<List<GLTF.Schema.GLTFChildOfRootProperty>>(jsonMap["scenes"].ToString());
                    if (scenes.Count > 0)
                    {
                        return scenes[0].Name;
                    }
                    else
                    {
                        return "";
                    }
                }
            }
            catch
            {
                LogSDK.Log.warning($"can not get clothes name from {glbPath}");
                return "";
            }
        }
    }

    public static string GetClothesName2(string glbPath)
    {
        // Unlike GetClothesName, this never reads the GLB header. It relies on the JSON chunk
        // being UTF-8 text inside the file, as the glTF binary format specifies.
        var data = File.ReadAllText(glbPath);
        // Lazily takes the text from scenes": up to the first "}], e.g.
        // "scenes":[{"nodes":[0],"name":"Shirt"}] yields [{"nodes":[0],"name":"Shirt"}]. Nothing
        // in this method is caught, so read or parse errors reach the caller; no match gives "".
        Regex regex = new Regex(@"(?<=scenes\"":).*?(?<=\""}])");
        Match m = regex.Match(data);

        var jsonArray = JsonConvert.DeserializeObject<JArray>(m.Value, new JsonSerializerSettings() { CheckAdditionalContent = false });
        if (jsonArray?.Count > 0)
        {
            return jsonArray[0].Value<string>("name");
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Splits on commas and keeps only the entries that parse, logging a warning for each of the
    /// rest, so "1,x,2" gives [1, 2]. Values are parsed with the current culture. Null or empty
    /// input gives an empty array, never null.
    /// </summary>
    public static void StringToFloatArray(string str, out float[] array)
    {
        List<float> floatList = new List<float>();
        if (!string.IsNullOrEmpty(str))
        {
            string[] values = str.Split(",");
            for (int i = 0; i < values.Length; i++)
            {
                float value = 0;
                if (float.TryParse(values[i], out value))
                {
                    floatList.Add(value);
                }
                else
                {
                    LogSDK.Log.warning($"try parse string:{values[i]} to float failed");
                }
            }
        }

        array = floatList.ToArray();
    }

    /// <summary>
    /// Follows the same rules as StringToFloatArray: "3,,7" gives [3, 7] plus a warning for the
    /// empty entry.
    /// </summary>
    public static void StringToIntArray(string str, out int[] array)
    {
        List<int> intList = new List<int>();
        if (!string.IsNullOrEmpty(str))
        {
            string[] values = str.Split(",");
            for (int i = 0; i < values.Length; i++)
            {
                int value = 0;
                if (int.TryParse(values[i], out value))
                {
                    intList.Add(value);
                }
                else
                {
                    LogSDK.Log.warning($"try parse string:{values[i]} to int failed");
                }
            }
        }

        array = intList.ToArray();
    }

    /// <summary>
    /// True when any loaded resource locator can locate the key as a UnityEngine.Object. The list
    /// created inside the lambda is only a placeholder that Locate's out parameter replaces.
    /// </summary>
    public static bool AddressablesHasKey(string key)
    {
        var hasKey = Addressables.ResourceLocators.ToList()
            .Any(l =>
            {
                IList<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation> locations =
                    new List<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation>();
                return l.Locate(key, typeof(UnityEngine.Object), out locations);
            });
        if (!hasKey) LogSDK.Log.warning($"Key:{key} Is Not Found");
        return hasKey;
    }

    public static bool DependenceAssetBundleIsDownLoad(string key)
    {
        IList<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation> locations =
            new List<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation>();
        // Any stops at the first locator that finds the key, so locations holds that locator's
        // result; if none finds it, locations holds whatever the last Locate call set.
        var result = Addressables.ResourceLocators.ToList()
            .Any(l => l.Locate(key, typeof(UnityEngine.Object), out locations));
        if (locations != null && locations.Count > 0)
        {
            // Only the first location's dependencies are examined, keeping those whose resource
            // type is an asset bundle.
            var list = locations[0].Dependencies.ToList().FindAll((dependence) =>
                dependence.ResourceType == typeof(UnityEngine.ResourceManagement.ResourceProviders.IAssetBundleResource));
            if (list.Count > 0)
            {
                // The result is true only if every such bundle is cached at exactly the hash
                // recorded in its request options. All stops at the first missing bundle, so later
                // bundles are neither checked nor logged.
                return list.All((location) =>
                {
                    LogSDK.Log.log($"Key:{key} Depend On AssetBundle:{location.PrimaryKey}",false);
                    var bundleInfo = location.Data as UnityEngine.ResourceManagement.ResourceProviders.AssetBundleRequestOptions;
                    CachedAssetBundle cacheInfo = new CachedAssetBundle(bundleInfo.BundleName, Hash128.Parse(bundleInfo.Hash));
                    return Caching.IsVersionCached(cacheInfo);
                });
            }
            else
            {
                // An unknown key, or one with no bundle dependencies, counts as downloaded and
                // returns true after the warning.
                LogSDK.Log.warning($"Key:{key} Is Not Depend On Any AssetBundle");
                return true;
            }
        }
        else
        {
            LogSDK.Log.warning($"Key:{key} Is Not Found");
            return true;
        }
    }

    /// <summary>
    /// Uses the same lookup as DependenceAssetBundleIsDownLoad, but a bundle counts as present when
    /// any cached version exists under its name, whatever its hash.
    /// </summary>
    public static bool DependenceAssetBundleSomeVersionIsDownLoad(string key)
    {
        IList<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation> locations =
            new List<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation>();
        var result = Addressables.ResourceLocators.ToList()
            .Any(l => l.Locate(key, typeof(UnityEngine.Object), out locations));
        if (locations != null && locations.Count > 0)
        {
            var list = locations[0].Dependencies.ToList().FindAll((dependence) =>
                dependence.ResourceType == typeof(UnityEngine.ResourceManagement.ResourceProviders.IAssetBundleResource));
            if (list.Count > 0)
            {
                return list.All((location) =>
                {
                    LogSDK.Log.log($"Key:{key} Depend On AssetBundle:{location.PrimaryKey}",false);
                    var bundleInfo = location.Data as UnityEngine.ResourceManagement.ResourceProviders.AssetBundleRequestOptions;
                    CachedAssetBundle cacheInfo = new CachedAssetBundle(bundleInfo.BundleName, Hash128.Parse(bundleInfo.Hash));
                    List<Hash128> versions = new List<Hash128>();
                    Caching.GetCachedVersions(bundleInfo.BundleName, versions);
                    return versions.Count > 0;
                });
            }
            else
            {
                LogSDK.Log.warning($"Key:{key} Is Not Depend On Any AssetBundle");
                return true;
            }
        }
        else
        {
            LogSDK.Log.warning($"Key:{key} Is Not Found");
            return true;
        }
    }

    /// <summary>
    /// Returns true only when the check reported catalogs to update and UpdateCatalogs finished. No
    /// updates, or an exception from either awaited operation, gives false, with the error logged.
    /// </summary>
    public static async Task<bool> CheckAndUpdateCatalog()
    {
        try
        {
            //检查并返回需要更新的hash值列表
            var catalogs = Addressables.CheckForCatalogUpdates();
            var catalogIds = await catalogs.Task;
            if (catalogIds.Count > 0)
            {
                var locatorList = Addressables.UpdateCatalogs(catalogIds);
                var list = await locatorList.Task;//更新本地version.json
                LogSDK.Log.log($"Updated {list.Count} Assets");
                return true;
            }
            else
            {
                LogSDK.Log.log($"Need't To Update");
                return false;
            }
        }
        catch (Exception _e)
        {
            LogSDK.Log.warning($"Update Catalog Found Error:{_e.Message}{System.Environment.NewLine}{_e.StackTrace}");
            return false;
        }
    }

    /// <summary>
    /// Walks the styles in list order, checking male versions before female ones within each style.
    /// The first version whose ResourceName equals the argument ends the loop; null means no style
    /// has it.
    /// </summary>
    public static ClothesInfo GetClothesInfoByResourceName(string resourceName)
    {
        ClothesInfo target = null;
        var styles = Common.Instance.ClothesStyles;
        var count = styles.Count;
        for (var i = 0; i < count; i++)
        {
            var tempStyle = styles[i];
            if (target == null && tempStyle.maleClothes != null && tempStyle.maleClothes.Versions.Count > 0)
            {
                target = tempStyle.maleClothes.Versions.Find(v => v.ResourceName == resourceName);
            }

            if (target == null && tempStyle.femaleClothes != null && tempStyle.femaleClothes.Versions.Count > 0)
            {
                target = tempStyle.femaleClothes.Versions.Find(v => v.ResourceName == resourceName);
            }

            if (target != null) break;
        }

        return target;
    }
    
    /// <summary>
    /// Lists the immediate subdirectories of ExportRootPath combined with ExportFileRootPathSufFix
    /// whose own name matches RegexForSpecialExportDirectorys. A missing base directory gives an
    /// empty list; errors from GetDirectories are not caught.
    /// </summary>
    private static List<string> GetSpecialDirectoryPaths()
    {
        List<string> specialDictoryPaths = new List<string>();
        var directoryPath = Path.Combine(Common.ExportRootPath, Common.ExportFileRootPathSufFix);
        if (Directory.Exists(directoryPath))
        {
            specialDictoryPaths =
                Directory.GetDirectories(directoryPath)
                    .ToList()
                    .FindAll(_path =>
                    {
                        // Only the last path segment is tested, so for base/Set1 just "Set1" is
                        // matched and parent folders never affect the result.
                        var arr = _path.Split(Path.DirectorySeparatorChar);
                        if (arr.Length > 0)
                        {
                            var directoryName = arr[arr.Length - 1];
                            return Common.RegexForSpecialExportDirectorys.Match(directoryName).Success;
                        }
                        else
                        {
                            return false;
                        }
                    });
        }
       return specialDictoryPaths;
    }
    
    /// <summary>
    /// Searches each special directory recursively with the same pattern, such as "*.glb" or "*",
    /// and joins the results in directory order.
    /// </summary>
    public static List<string> GetAllExportedFilePaths(string searchPattern)
    {
        var specialDictoryPaths = GetSpecialDirectoryPaths();
        List<string> filesPath = new List<string>();
        specialDictoryPaths
            .ToList()
            .Select(directory => Directory.GetFiles(directory, searchPattern, SearchOption.AllDirectories))
            .ToList().ForEach(arr =>
            {
                filesPath.AddRange(arr);
            });
        return filesPath;
    }

    /// <summary>
    /// Copies every exported file rather than moving it. Sources stay in place, existing targets
    /// are overwritten by WriteAllBytes, and missing target folders are created first.
    /// </summary>
    public static  async Task<bool> MoveExportFileDirection(string targetPath)
    {
        try
        {
            var filesPath = GetAllExportedFilePaths("*");
            //开始移动
            for (int i = 0; i < filesPath.Count; i++)
            {
                // The target comes from replacing every occurrence of ExportRootPath in the source
                // path. For example, root C:\Export, file C:\Export\Set1\a.glb and target
                // D:\Backup give D:\Backup\Set1\a.glb.
                var newFileName = filesPath[i].Replace(Common.ExportRootPath, targetPath);
                var newDirectoryName = Path.GetDirectoryName(newFileName);
                if (!Directory.Exists(newDirectoryName))
                {
                    Directory.CreateDirectory(newDirectoryName);
                }
                File.WriteAllBytes(newFileName, File.ReadAllBytes(filesPath[i]));
                if (null != EventCenter.UploadProgress)
                {
                    // Progress is raised after each copy with the zero-based index, so 4 files
                    // report 0 through 3 of 4.
                    EventCenter.UploadProgress(1.0f * i, 1.0f * filesPath.Count);
                }
                // Yielding after each file hands control back to the caller's context, so progress
                // listeners can run between copies.
                await Task.Yield();
            }
            LogSDK.Log.log("Copy File Completed!");
            return true;
        }
        catch (Exception _e)
        {
            // The first failing file aborts the loop; files already copied stay at the target and
            // false is returned.
            LogSDK.Log.warning($"File Copy With Exception:{_e.Message} {Environment.NewLine} {_e.StackTrace} ");
            return false;
        }
    }
    
    /// <summary>
    /// 筛选数据
    /// </summary>
    public static List<(ClothesInfo, string)> FilterMenuDataFormExportedGlb(Tag tag, StyleType styleType, Sex sex,
        string keyWords)
    {
        // Pairs each exported GLB with the ClothesInfo whose ResourceName equals the file's first
        // scene name. Unmatched files are dropped, and read or parse exceptions from any file are
        // not caught here.
        var glbDatas = new List<(ClothesInfo, string)>();
        var glbPaths = Utils.GetAllExportedFilePaths("*.glb");
        for (var i = 0; i < glbPaths.Count; i++)
        {
            var clothesName = GetClothesName2(glbPaths[i]) ;
            var target = Common.Instance.ClothesInfos.Find(menuData => menuData.ResourceName == clothesName);
            if (target != null)
            {
                glbDatas.Add((target, glbPaths[i]));
            }
        }

        // Tag, style type and sex must all equal the requested values for a file to remain.
        glbDatas = glbDatas.FindAll(data => data.Item1.Tag == tag);
        glbDatas = glbDatas.FindAll(data => data.Item1.StyleType == styleType);
        glbDatas = glbDatas.FindAll(data => data.Item1.Sex == sex);
        if (!string.IsNullOrEmpty(keyWords))
        {
            // Keywords are matched case-sensitively against the file name without its extension;
            // null or empty keywords skip this filter.
            glbDatas = glbDatas.FindAll(data => Path.GetFileNameWithoutExtension(data.Item2).Contains(keyWords));
        }

        return glbDatas;
    }

    /// <summary>
    /// Returns a window rectangle centred on the screen. A design size that fits is used unchanged:
    /// 1280x720 on 1920x1080 gives left 320, top 180, right 1600, bottom 900.
    /// </summary>
    public static WindowsTools.RECT WindowRect(int designSizeWidth, int designSizeHeight, Vector2Int systemScreenSize)
    {
        WindowsTools.RECT rect;
        rect = new WindowsTools.RECT();
        if (designSizeWidth > systemScreenSize.x || designSizeHeight > systemScreenSize.y)
        {
            var scaleFactor = designSizeWidth * 1.0f / designSizeHeight;
            var tempWidth = designSizeWidth;
            var tempHeight = designSizeHeight;
            // When either side overflows, the design aspect ratio is kept and the limiting side is
            // set to 0.618 of the screen. For 1920x1080 on 1366x768, the screen ratio 1.7786
            // exceeds 1.7778, so the height becomes 474 and the width 842.
            if (systemScreenSize.x * 1.0f / systemScreenSize.y > scaleFactor)
            {
                tempHeight = (int)(systemScreenSize.y  * 0.618f);
                tempWidth = (int) (tempHeight * scaleFactor)  ;
            }
            else
            {
                tempWidth = (int) (systemScreenSize.x * 0.618f);
                tempHeight = (int)(tempWidth/ scaleFactor);
            }
            // Centring that example gives left 262, top 147, right 1104, bottom 621; the integer
            // casts truncate, so the ratio is only approximately kept.
            rect.left = (systemScreenSize.x - tempWidth) / 2;
            rect.top = (systemScreenSize.y - tempHeight) / 2;
            rect.right = rect.left + tempWidth;
            rect.bottom = rect.top + tempHeight;
        }
        else
        {
            rect.left = (systemScreenSize.x - designSizeWidth) / 2;
            rect.top = (systemScreenSize.y - designSizeHeight) / 2;
            rect.right = rect.left + designSizeWidth;
            rect.bottom = rect.top + designSizeHeight;
        }

        return rect;
    }
}
