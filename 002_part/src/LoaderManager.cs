/*
 * Resolves textures, sprites and XML documents for the app, and builds the clothing catalog.
 * LoadTexture2D looks in three places in order: a file under persistentDataPath, then an
 * Addressables key, then Resources. A file in persistent storage therefore wins over a packaged
 * asset with the same relative path. The manual loaders open a native dialog through
 * StandaloneFileBrowser. An imported image is copied into persistentDataPath/part/clothes under an
 * MD5 name, so LoadTexture2D can later find it by the relative path. CollectionClothesesInfo
 * parses the "DataUgcResources" JSON into ClothesInfo records and caches them on Common.Instance.
 * CollectionStyleClothesesInfo calls it first, then pairs those records into male and female
 * styles using a config keyed by the app version.
 */
using LogSDK;
using Newtonsoft.Json.Linq;
using SFB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Xml.Linq;
using Newtonsoft.Json;
/// <summary>
/// 文件加载器
/// </summary>
public class LoaderManager
{
    /// <summary>
    /// Created eagerly when the class is first used, and shared by every caller through Instance.
    /// </summary>
    static LoaderManager instance = new LoaderManager();
    public static LoaderManager Instance
    {
        get
        {
            return LoaderManager.instance;
        }
    }

    /// <summary>
    /// When a persistent file exists, it is returned straight away and the other two sources are
    /// not consulted. When nothing is found, the result is whatever ResourcesLoader returns for the
    /// path.
    /// </summary>
    public async Task<Texture2D> LoadTexture2D(string _path)
    {
        //fisrt find dynamic texture from PersistFilePath
        Texture2D tex = LoadTexture2DFromPersistentDataPath(_path);
        if (tex != null)
        {
            return tex;
        }
        //secend address
        else if (Utils.AddressablesHasKey(_path))
        {
            var handle = Addressables.LoadAssetAsync<Texture2D>(_path);
            await handle.Task;
            return handle.Result;
        }
        //lastly Resources texture
        else
        {
            return ResourcesLoader.Instance.LoadTexture2D(_path);
        }
    }

    /// <summary>
    /// load texture from PersistentDataPath by relative persistentDataPathPath
    /// </summary>
    /// <param name="relativePersistentDataPathPath"></param>
    /// <returns></returns>
    public static Texture2D LoadTexture2DFromPersistentDataPath(string relativePersistentDataPathPath)
    {
        // Path.Combine returns the second argument unchanged when it is already rooted, so an
        // absolute path also works here.
        string absolutePath = Path.Combine(Application.persistentDataPath, relativePersistentDataPathPath);
        if (FileLoader.Instance.Exists(absolutePath))
        {
            return FileLoader.Instance.LoadTexture2D(absolutePath);
        }
        return null;
    }

    /// <summary>
    /// 通过指定的绝对路径加载Texture
    /// </summary>
    /// <param name="absolutePath"></param>
    /// <param name="texture"></param>
    /// <returns></returns>
    public bool LoadTexture2DFromAbsolutePath(string absolutePath, out Texture2D texture)
    {
        if (FileLoader.Instance.Exists(absolutePath))
        {
            texture = FileLoader.Instance.LoadTexture2D(absolutePath);
            return true;
        }

        LogSDK.Log.warning(absolutePath + " path not exist", false, Common.Instance.extMsg);
        texture = null;
        return false;
    }

    public async Task<Sprite> LoadSprite(string _path)
    {
        var texture = await LoadTexture2D(_path);
        // The sprite covers the whole texture, and its pivot is at the center (0.5, 0.5).
        if (texture != null)
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), UnityEngine.Vector2.one / 2);
        // This point is reached only when none of the three sources in LoadTexture2D yielded a
        // texture.
        LogSDK.Log.warning(string.Format("Load Assets {0} Filed", _path), false, Common.Instance.extMsg);
        return null;
    }

    /// <summary>
    /// 手动选择文件
    /// </summary>
    /// <returns></returns>
    public XDocument LoadXmlManually(string directory = "")
    {
        var extensions = new[]
       {
            new ExtensionFilter("XML", "xml"),
        };
        // With multiselect off, at most one path comes back. A cancelled dialog gives an empty
        // array, and the method then returns null.
        var paths = StandaloneFileBrowser.OpenFilePanel("Open A File", directory, extensions, false);
        if (paths.Length != 0)
        {
            return LoadXml(paths[0]);
        }
        return null;
    }

    XDocument LoadXml(string _path)
    {
        Log.log($"Load XML Path:{_path}");
        if (FileLoader.Instance.Exists(_path))
        {
            var xmlStr = FileLoader.Instance.LoadXml(_path);
            // XDocument.Parse throws on malformed XML, and nothing here catches it. A missing file
            // returns null instead.
            return XDocument.Parse(xmlStr);
        }
        return null;
    }
    public Texture2D LoadTexture2DManually(string part, string clothes, out string imageRelativePath)
    {
        var extensions = new[]
        {
            new ExtensionFilter("Image File", "png","PNG" ),
        };

        // This texture is returned even when the dialog is cancelled, as a blank 2x2 image.
        // Callers tell success by a non-empty imageRelativePath, not by a null texture.
        Texture2D tex = new Texture2D(2, 2);
        var paths = StandaloneFileBrowser.OpenFilePanel("Open A File", "", extensions, false);
        if (paths.Length != 0)
        {
            if (string.IsNullOrEmpty(paths[0]))
            {
                imageRelativePath = "";
            }
            else
            {
                // Move copies the chosen image into persistent storage. The texture is then read
                // from that copy, not from the original location.
                imageRelativePath = this.Move(paths[0], part, clothes);
                var absoluteImgPath = Path.Combine(Application.persistentDataPath, imageRelativePath);
                tex.LoadImage(File.ReadAllBytes(absoluteImgPath));
            }
        }
        else
        {
            imageRelativePath = string.Empty;
        }
        return tex;
    }

    string Move(string filepath, string part, string clothes)
    {
        // Naming the file by its content hash means importing the same image twice, even from
        // different places, maps to one file. The second copy is then skipped by the File.Exists
        // check below.
        var md5 = Utils.BuildFileMd5(filepath);
        var fileName = md5 + ".png";

        var directory = Path.Combine(Application.persistentDataPath, part, clothes);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        var target = Path.Combine(Application.persistentDataPath, part, clothes, fileName);
        if (File.Exists(target) == false)
        {
            File.Copy(filepath, target);
        }
        // The result is relative to persistentDataPath. For example, part "Top", clothes "A" and
        // hash "abc" give Top/A/abc.png, using the platform separator. LoadTexture2D expects
        // exactly this form.
        return Path.Combine(part, clothes, fileName);
    }
    /// <summary>
    /// 从按应用版本号加载的配置中 收集款式数据
    /// </summary>
    /// <returns></returns>
    public async Task<List<ClothesStyle>> CollectionStyleClothesesInfo()
    {
        // The clothes list has to be loaded first, because each style's versions are looked up in
        // it by ID.
        List<ClothesInfo> clothesInfos = await LoaderManager.Instance.CollectionClothesesInfo();
        string json;
        JArray array;
        int id;
        string icon;
        string name;
        int[] iDs;
        Style style;
        string[] versionNames;
        List<Style> styles = new List<Style>();

        List<ClothesStyle> styleDatas = new List<ClothesStyle>();

        try
        {
            int i = 0, j = 0;

            // The Addressables key is Application.version, so each app version reads its own style
            // config.
            var handle_confg = Addressables.LoadAssetAsync<TextAsset>(Application.version);

            json = (await handle_confg.Task).text;
            Addressables.Release(handle_confg);
            array = JsonConvert.DeserializeObject<JArray>(json);
            for (i = 0; i < array.Count; i++)
            {
                id = array[i].Value<int>("ID");
                icon = array[i].Value<string>("Icon");
                name = array[i].Value<string>("Name");
                Utils.StringToIntArray(array[i].Value<string>("IDs"), out iDs);
                List<ClothesInfo> versions = new List<ClothesInfo>();
                // Versions is pre-filled with one null per ID, so Versions[j] lines up with IDs[j]
                // for the assignment loop below.
                iDs.ToList().ForEach(_id => versions.Add(null));
                versionNames = array[i].Value<string>("VersionName").Split(',');
                style = new Style { ID = id, Icon = icon, Name = name, VersionNames = versionNames, IDs = iDs, Versions = versions };
                // The last listed ID is selected by default. For IDs [3, 7, 9], the index is 2,
                // which is ID 9.
                style.CurrentSelectVersionIndex = iDs.Length - 1;

                styles.Add(style);
            }


            for (i = 0; i < styles.Count; i++)
            {
                for (j = 0; j < styles[i].IDs.Length; j++)
                {
                    // Find returns null for an ID missing from the clothes data; the property
                    // access that follows then throws, and the catch below logs it and throws it on.
                    styles[i].Versions[j] = clothesInfos.Find(clothesInfo => clothesInfo.ID == styles[i].IDs[j]);
                    if (j == 0)
                    {
                        // The first version's values replace the style's Name and set its Tag,
                        // Sex, SameStyle and StyleType, which the grouping below depends on.
                        styles[i].Name = styles[i].Versions[j].Name;
                        styles[i].Tag = styles[i].Versions[j].Tag;
                        styles[i].Sex = styles[i].Versions[j].Sex;
                        styles[i].SameStyle = styles[i].Versions[j].SameStyle;
                        styles[i].StyleType = styles[i].Versions[j].StyleType;
                    }
                }

                // A style whose versions disagree with the first version on any of these five
                // fields only triggers a warning. It is still kept and grouped.
                if (styles[i].Versions.Any(v => v.Name != styles[i].Name || v.Tag != styles[i].Tag || v.Sex != styles[i].Sex || v.SameStyle != styles[i].SameStyle || v.StyleType != styles[i].StyleType))
                {
                    Log.warning(string.Format("Found Error When Parse Config! ID:{0}", styles[i].ID), false, Common.Instance.extMsg);
                }

            }

            // Styles are grouped first by StyleType and then by SameStyle, and each inner group
            // becomes one ClothesStyle. For example, a female and a male style that both have
            // StyleType 1 and SameStyle 5 produce one ClothesStyle with both slots filled.
            styles.GroupBy(menudata => menudata.StyleType, menudata => menudata).ToList().ForEach(listGroup =>
            {
                var g = listGroup.GroupBy(menudata => menudata.SameStyle, menudata => menudata);

                styleDatas.AddRange(g.Select(group =>
                {
                    ClothesStyle styleData = new ClothesStyle();
                    foreach (var styleItem in group)
                    {
                        // When a group has two styles of the same sex, the later one overwrites
                        // the earlier one. Sex values other than Female and Male are not stored.
                        if (styleItem.Sex == Sex.Female)
                        {
                            styleData.femaleClothes = styleItem;
                        }
                        else if (styleItem.Sex == Sex.Male)
                        {
                            styleData.maleClothes = styleItem;
                        }
                    }
                    return styleData;
                }));

            });
        }
        catch (Exception ex)
        {
            Log.warning(string.Format("CollectionStyleClothesesInfo found exception:{0} \r\n {1}", ex.Message, ex.StackTrace), false, Common.Instance.extMsg);
            // The exception is logged and then rethrown, so the awaiting caller still sees the
            // failure.
            throw;
        }
        return styleDatas;
    }

    public async Task<List<ClothesInfo>> CollectionClothesesInfo()
    {
        var datas = new List<ClothesInfo>();
        var handle = Addressables.LoadAssetAsync<TextAsset>("DataUgcResources");
        string json = (await handle.Task).text;
        JArray array = JsonConvert.DeserializeObject<JArray>(json);
        for (int i = 0; i < array.Count; i++)
        {
            int iD = array[i].Value<int>("ID");
            string name = array[i].Value<string>("Name");
            string fileName = array[i].Value<string>("FileName");
            int tag = array[i].Value<int>("Tag");
            string resource = array[i].Value<string>("Resources");
            string previewvc = array[i].Value<string>("VcPreview");
            string editvc = array[i].Value<string>("VcEdit");
            // Only the exact string "1" gives true. Any other value, including a missing one,
            // gives false.
            bool springBone = array[i].Value<string>("Springbone") == "1" ? true : false;
            // Position and Rotation are comma-separated strings parsed with the invariant culture,
            // so "0.5,1,0" reads the same on any locale. Fewer than three values makes the Vector3
            // construction below throw.
            var position = array[i].Value<string>("Position").Split(",").Select(x => Convert.ToSingle(x, CultureInfo.InvariantCulture)).ToArray();
            var rotation = array[i].Value<string>("Rotation").Split(",").Select(x => Single.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            int sameStyle = array[i].Value<int>("SameStyle");
            int sex = array[i].Value<int>("Sex");
            int styleType = array[i].Value<int>("StyleType");
            ClothesInfo data = new()
            {
                ID = iD,
                Name = name,
                DirectoryForGLB = fileName,
                Tag = (Tag)tag,
                ResourcePath = resource,
                VCPreview = previewvc,
                VCEdit = editvc,
                Springbone = springBone,
                Position = new Vector3(position[0], position[1], position[2]),
                Rotation = new Vector3(rotation[0], rotation[1], rotation[2]),
                SameStyle = sameStyle,
                Sex = (Sex)sex,
                StyleType = (StyleType)styleType
            };
            datas.Add(data);
        }
        // The handle is released only after the JSON text has been fully parsed.
        Addressables.Release(handle);
        // Stores the freshly parsed list on the shared Common instance, replacing any previous
        // list.
        Common.Instance.ClothesInfos = datas;
        return datas;
    }
}
