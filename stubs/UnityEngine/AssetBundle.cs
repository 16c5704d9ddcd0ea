// Stand-in for UnityEngine.AssetBundle, Hash128 and Caching (Unity engine, not rebuilt here): a bundle
// file is a zip of plain asset files with a manifest.json ({"BundleName", "Assets": [{"Keys", "File",
// "Prefab"}]}); its GameObject assets are the host's prefabs, registered under the keys the manifest
// names. Caching keeps downloaded bundle versions in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        // Stand-in state: the files of the zip, the assets its manifest.json lists (without one, each
        // file is an asset named by its file name) and the objects loaded so far, one an asset.
        sealed class Entry
        {
            public string[] Keys = new string[0];
            public string File;
            public string Prefab;
        }

        sealed class Manifest
        {
            public string BundleName;
            public List<Entry> Assets = new List<Entry>();
        }

        Dictionary<string, byte[]> files;
        List<Entry> entries;
        Dictionary<Entry, Object> loaded = new Dictionary<Entry, Object>();

        /// <summary>
        /// Stand-in only: the bundle in a bundle file's bytes, null when they are not one. An asset is a
        /// File (a file of the zip or, when the zip does not hold it, a path under Assets/, as the
        /// Addressables bundles name theirs: .png/.jpg a Texture2D, any other a TextAsset) or a Prefab
        /// (a key the host registered with StandIn.Prefabs: the GameObject).
        /// </summary>
        internal static AssetBundle FromBytes(byte[] data, string defaultName)
        {
            var files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(data ?? new byte[0]), ZipArchiveMode.Read))
                {
                    foreach (var file in zip.Entries)
                    {
                        using (var stream = file.Open())
                        using (var bytes = new MemoryStream())
                        {
                            stream.CopyTo(bytes);
                            files[file.FullName] = bytes.ToArray();
                        }
                    }
                }
                var bundle = new AssetBundle { files = files, name = defaultName };
                if (files.TryGetValue("manifest.json", out var manifestBytes))
                {
                    var manifest = JsonConvert.DeserializeObject<Manifest>(Encoding.UTF8.GetString(manifestBytes));
                    bundle.name = manifest.BundleName ?? defaultName;
                    bundle.entries = manifest.Assets;
                }
                else
                {
                    bundle.entries = files.Keys.Select(f => new Entry { Keys = new[] { Path.GetFileNameWithoutExtension(f) }, File = f }).ToList();
                }
                return bundle;
            }
            catch (Exception e) when (e is InvalidDataException || e is JsonException)
            {
                return null;
            }
        }

        /// <summary>The bundle of LoadFromFile, handed over on the next frame.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            StandIn.Player.Track(Open(request, path));
            return request;
        }

        static async System.Threading.Tasks.Task Open(AssetBundleCreateRequest request, string path)
        {
            await System.Threading.Tasks.Task.Yield();
            request.assetBundle = LoadFromFile(path);
            request.Complete();
        }

        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = File.Exists(path) ? FromBytes(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path)) : null;
            if (bundle == null)
            {
                Debug.LogError("Unable to open archive file: " + path);
            }
            return bundle;
        }

        /// <summary>Every asset of the manifest that loads.</summary>
        public Object[] LoadAllAssets() => entries.Select(Load).Where(a => a != null).ToArray();

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        /// <summary>The asset named so (a key, or a file name with or without its extension, in any case) of the type; else null.</summary>
        public Object LoadAsset(string name, Type type)
        {
            if (entries == null)
            {
                Debug.LogError("The AssetBundle '" + this.name + "' has been unloaded.");
                return null;
            }
            foreach (var entry in entries)
            {
                bool named = entry.Keys.Any(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase))
                    || entry.File != null && (string.Equals(entry.File, name, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Path.GetFileNameWithoutExtension(entry.File), name, StringComparison.OrdinalIgnoreCase));
                if (named && Load(entry) is Object asset && type.IsInstanceOfType(asset))
                {
                    return asset;
                }
            }
            return null;
        }

        Object Load(Entry entry)
        {
            if (loaded.TryGetValue(entry, out var asset) && asset != null)
            {
                return asset;
            }
            if (entry.Prefab != null)
            {
                return StandIn.Prefabs.TryGet(entry.Prefab, out var prefab) ? prefab : null;
            }
            if (entry.File == null)
            {
                return null;
            }
            if (!files.TryGetValue(entry.File, out var bytes))
            {
                var path = Path.Combine(Application.dataPath, entry.File);
                if (!File.Exists(path))
                {
                    return null;
                }
                bytes = File.ReadAllBytes(path);
            }
            var assetName = entry.Keys.FirstOrDefault() ?? Path.GetFileNameWithoutExtension(entry.File);
            var extension = Path.GetExtension(entry.File).ToLowerInvariant();
            if (extension == ".png" || extension == ".jpg")
            {
                var texture = new Texture2D(2, 2) { name = assetName };
                asset = texture.LoadImage(bytes) ? texture : null;
            }
            else
            {
                asset = new TextAsset(bytes) { name = assetName };
            }
            loaded[entry] = asset;
            return asset;
        }

        /// <summary>Frees the bundle; with true the objects loaded from it are destroyed too (the host's prefabs stay registered).</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var asset in loaded.Values)
                {
                    DestroyImmediate(asset);
                }
            }
            loaded.Clear();
            files = null;
            entries = null;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        readonly string text;

        Hash128(string text)
        {
            this.text = text;
        }

        public bool isValid => !string.IsNullOrEmpty(text);
        public static Hash128 Parse(string hashString) => new Hash128((hashString ?? "").ToLowerInvariant());
        public override string ToString() => text ?? "";
        public bool Equals(Hash128 other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is Hash128 other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }

    public struct CachedAssetBundle
    {
        public CachedAssetBundle(string name, Hash128 hash)
        {
            this.name = name;
            this.hash = hash;
        }

        public string name { get; set; }
        public Hash128 hash { get; set; }
    }

    public static class Caching
    {
        // Stand-in only: the cache is the folder UnityCache under persistentDataPath, one folder a
        // bundle name, one sub-folder a cached hash, holding the bundle file "__data".
        internal static string Folder => Path.Combine(Application.persistentDataPath, "UnityCache");
        internal static string VersionFolder(string name, Hash128 hash) => Path.Combine(Folder, name, hash.ToString());
        internal static string DataFile(string name, Hash128 hash) => Path.Combine(VersionFolder(name, hash), "__data");

        public static bool IsVersionCached(CachedAssetBundle cachedBundle)
        {
            return !string.IsNullOrEmpty(cachedBundle.name) && cachedBundle.hash.isValid && File.Exists(DataFile(cachedBundle.name, cachedBundle.hash));
        }

        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
        {
            outCachedVersions.Clear();
            var folder = Path.Combine(Folder, assetBundleName);
            if (string.IsNullOrEmpty(assetBundleName) || !Directory.Exists(folder))
            {
                return;
            }
            foreach (var version in Directory.GetDirectories(folder))
            {
                if (File.Exists(Path.Combine(version, "__data")))
                {
                    outCachedVersions.Add(Hash128.Parse(Path.GetFileName(version)));
                }
            }
        }

        public static bool ClearAllCachedVersions(string assetBundleName)
        {
            var folder = Path.Combine(Folder, assetBundleName ?? "");
            if (!string.IsNullOrEmpty(assetBundleName) && Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            return true;
        }

        public static bool ClearCache()
        {
            try
            {
                if (Directory.Exists(Folder))
                {
                    Directory.Delete(Folder, true);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
