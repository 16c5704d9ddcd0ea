// Stand-in for UnityEngine.AssetBundle, Hash128 and Caching (Unity engine, not rebuilt here): a bundle
// file is a zip of plain asset files; its GameObject assets are the host's prefabs registered under the
// bundle's name. Caching keeps downloaded bundle versions in a folder.
using System;
using System.Collections.Generic;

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
        public static bool IsVersionCached(CachedAssetBundle cachedBundle) => throw new NotImplementedException("[2/8]");
        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions) => throw new NotImplementedException("[2/8]");
        public static bool ClearCache() => throw new NotImplementedException("[6/8]");
    }
}
