// Stand-in for UnityEngine.AssetBundle, Hash128 and Caching (Unity engine, not rebuilt here): a bundle
// file is a zip of plain asset files; its GameObject assets are the host's prefabs registered under the
// bundle's name. Caching keeps downloaded bundle versions in a folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => throw new NotImplementedException("[6/8]");
        public static AssetBundle LoadFromFile(string path) => throw new NotImplementedException("[7/8]");
        public Object[] LoadAllAssets() => throw new NotImplementedException("[6/8]");
        public T LoadAsset<T>(string name) where T : Object => throw new NotImplementedException("[7/8]");
        public Object LoadAsset(string name, Type type) => throw new NotImplementedException("[7/8]");
        public string[] GetAllAssetNames() => throw new NotImplementedException("[6/8]");
        public void Unload(bool unloadAllLoadedObjects) => throw new NotImplementedException("[7/8]");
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
