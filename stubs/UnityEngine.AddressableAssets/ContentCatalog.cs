// Stand-in for the content catalog and the resource providers of Unity's Addressables package (outside
// library, not rebuilt here). The catalog is a plain JSON file (format in README.md, "Data"): bundles
// with name, hash, size and InternalId, and entries with keys, labels, an asset file or a host prefab,
// the types they load as and the bundles they depend on. Paths are relative to Assets/ unless they are
// URLs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.StandIn;

namespace UnityEngine.AddressableAssets
{
    /// <summary>A loaded content catalog: the locator of its keys and labels.</summary>
    internal sealed class ContentCatalog : IResourceLocator
    {
        class CatalogData
        {
            public string LocatorId;
            public string RemoteCatalog;
            public List<BundleData> Bundles = new List<BundleData>();
            public List<EntryData> Entries = new List<EntryData>();
        }

        class BundleData
        {
            public string BundleName;
            public string Hash;
            public long Size;
            public string InternalId;
        }

        class EntryData
        {
            public string[] Keys = new string[0];
            public string[] Labels = new string[0];
            public string File;
            public string Prefab;
            public string[] Types = new string[0];
            public string[] Bundles = new string[0];
        }

        /// <summary>
        /// Only these four type names may appear in a catalog entry, and any other name makes Parse
        /// throw, while Unity's Addressables can load assets of any type.
        /// </summary>
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>
        {
            { "TextAsset", typeof(TextAsset) },
            { "Texture2D", typeof(Texture2D) },
            { "Sprite", typeof(Sprite) },
            { "GameObject", typeof(GameObject) },
        };

        readonly Dictionary<string, List<IResourceLocation>> map = new Dictionary<string, List<IResourceLocation>>();

        ContentCatalog(string locatorId, string hash)
        {
            LocatorId = locatorId;
            Hash = hash;
        }

        public string LocatorId { get; }

        /// <summary>The hash this catalog was taken at: MD5 of its file, or the remote hash file's text.</summary>
        public string Hash { get; }

        /// <summary>Where the remote catalog and its hash file are; null when there is none.</summary>
        public IResourceLocation RemoteCatalog { get; private set; }
        public IResourceLocation RemoteHash { get; private set; }

        public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
        {
            locations = null;
            if (key == null || !map.TryGetValue(key.ToString(), out var all))
            {
                return false;
            }
            var found = all.Where(l => type == null || type.IsAssignableFrom(l.ResourceType)).ToList();
            if (found.Count == 0)
            {
                return false;
            }
            locations = found;
            return true;
        }

        internal static string Md5(byte[] data) => Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();

        /// <summary>A path relative to Assets/ becomes absolute; a URL stays as it is.</summary>
        static string Resolve(string id) => id.Contains("://") ? id : Path.GetFullPath(Path.Combine(Application.dataPath, id));

        internal static ContentCatalog Parse(byte[] json, string hash)
        {
            var data = JsonConvert.DeserializeObject<CatalogData>(System.Text.Encoding.UTF8.GetString(json));
            var catalog = new ContentCatalog(data.LocatorId, hash);
            if (!string.IsNullOrEmpty(data.RemoteCatalog))
            {
                var remote = Resolve(data.RemoteCatalog);
                var remoteHash = remote.Substring(0, remote.Length - Path.GetExtension(remote).Length) + ".hash";
                var none = new List<IResourceLocation>();
                catalog.RemoteCatalog = new ResourceLocation(remote, data.LocatorId, typeof(string), none, null);
                catalog.RemoteHash = new ResourceLocation(remoteHash, data.LocatorId + "Hash", typeof(string), none, null);
            }

            var bundles = new Dictionary<string, IResourceLocation>();
            foreach (var bundle in data.Bundles)
            {
                var internalId = Resolve(bundle.InternalId);
                var options = new AssetBundleRequestOptions { BundleName = bundle.BundleName, Hash = bundle.Hash, BundleSize = bundle.Size };
                bundles.Add(bundle.BundleName, new ResourceLocation(internalId, Path.GetFileName(internalId), typeof(IAssetBundleResource), new List<IResourceLocation>(), options));
            }

            foreach (var entry in data.Entries)
            {
                if (entry.Keys.Length == 0 || (entry.File == null) == (entry.Prefab == null))
                {
                    throw new InvalidDataException($"catalog {data.LocatorId}: an entry needs keys and either a File or a Prefab");
                }
                var dependencies = entry.Bundles.Select(name => bundles.TryGetValue(name, out var b) ? b
                    : throw new InvalidDataException($"catalog {data.LocatorId}: unknown bundle '{name}'")).ToList();
                var internalId = entry.File != null ? Resolve(entry.File) : entry.Prefab;
                foreach (var typeName in entry.Types)
                {
                    if (!types.TryGetValue(typeName, out var type) || (type == typeof(GameObject)) != (entry.Prefab != null))
                    {
                        throw new InvalidDataException($"catalog {data.LocatorId}: '{entry.Keys[0]}' cannot load as {typeName}");
                    }
                    var location = new ResourceLocation(internalId, entry.Keys[0], type, dependencies, null);
                    foreach (var key in entry.Keys.Concat(entry.Labels))
                    {
                        if (!catalog.map.TryGetValue(key, out var list))
                        {
                            catalog.map[key] = list = new List<IResourceLocation>();
                        }
                        list.Add(location);
                    }
                }
            }
            return catalog;
        }
    }

    /// <summary>
    /// Loads what a location names, after the bundles it depends on are in the cache; copies bundles
    /// into the cache (Caching's folder) in chunks, counting the bytes on the operation.
    /// </summary>
    internal static class AssetProvider
    {
        const int ChunkSize = 256;
        static readonly HttpClient http = new HttpClient();
        static readonly Dictionary<string, Task> downloads = new Dictionary<string, Task>();

        internal static string TransformId(IResourceLocation location)
        {
            var transform = Addressables.InternalIdTransformFunc;
            return transform != null ? transform(location) : location.InternalId;
        }

        static bool IsHttp(string id) => id.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || id.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

        static string LocalPath(string id) => id.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(id).LocalPath : id;

        internal static async Task<byte[]> ReadBytes(string id)
        {
            if (IsHttp(id))
            {
                return await http.GetByteArrayAsync(id);
            }
            return File.ReadAllBytes(LocalPath(id));
        }

        static AssetBundleRequestOptions Options(IResourceLocation bundle) => (AssetBundleRequestOptions)bundle.Data;

        static bool IsCached(IResourceLocation bundle) => Caching.IsVersionCached(new CachedAssetBundle(Options(bundle).BundleName, Hash128.Parse(Options(bundle).Hash)));

        internal static IEnumerable<IResourceLocation> Bundles(IEnumerable<IResourceLocation> locations) =>
            locations.SelectMany(l => l.Dependencies).Where(d => d.ResourceType == typeof(IAssetBundleResource)).Distinct();

        /// <summary>Downloads the bundles not yet cached; the operation's TotalBytes grows by their sizes.</summary>
        internal static async Task DownloadBundles(IEnumerable<IResourceLocation> bundles, Operation operation)
        {
            var missing = bundles.Where(b => !IsCached(b)).ToList();
            operation.TotalBytes += missing.Sum(b => Options(b).BundleSize);
            foreach (var bundle in missing)
            {
                var key = Options(bundle).BundleName + "/" + Options(bundle).Hash;
                if (downloads.TryGetValue(key, out var running))
                {
                    // Another operation is fetching it: wait for that copy.
                    await running;
                    operation.DownloadedBytes += Options(bundle).BundleSize;
                    continue;
                }
                var copy = Copy(bundle, operation);
                downloads[key] = copy;
                try
                {
                    await copy;
                }
                finally
                {
                    downloads.Remove(key);
                }
            }
        }

        static async Task<Stream> Open(string id)
        {
            if (IsHttp(id))
            {
                var response = await http.GetAsync(id, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync();
            }
            return new FileStream(LocalPath(id), FileMode.Open, FileAccess.Read, FileShare.Read, ChunkSize, true);
        }

        /// <summary>
        /// Copies the bundle from its (transformed) InternalId into the cache, a chunk at a time with a
        /// turn of the player loop between chunks, and checks it against its hash (MD5 of the file).
        /// </summary>
        static async Task Copy(IResourceLocation bundle, Operation operation)
        {
            var options = Options(bundle);
            var source = TransformId(bundle);
            var hash = Hash128.Parse(options.Hash);
            Directory.CreateDirectory(Caching.VersionFolder(options.BundleName, hash));
            var target = Caching.DataFile(options.BundleName, hash);
            var part = target + ".part";
            try
            {
                using (var md5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5))
                {
                    using (var input = await Open(source))
                    using (var output = new FileStream(part, FileMode.Create, FileAccess.Write))
                    {
                        var buffer = new byte[ChunkSize];
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            md5.AppendData(buffer, 0, read);
                            operation.DownloadedBytes += read;
                            // Unity's Addressables fetches remote bundles through UnityWebRequest,
                            // not by copying fixed chunks of this size with a yield between them.
                            await Task.Yield();
                        }
                    }
                    // The bundle's hash is checked here as the MD5 of the downloaded file; in
                    // Unity's Addressables that hash names the bundle's version in the cache and
                    // is not compared with the file's content.
                    var actual = Convert.ToHexString(md5.GetHashAndReset()).ToLowerInvariant();
                    if (actual != hash.ToString())
                    {
                        throw new InvalidDataException($"bundle {options.BundleName} from {source} does not match its hash {hash}");
                    }
                }
                File.Move(part, target, true);
            }
            catch
            {
                File.Delete(part);
                throw;
            }
        }

        /// <summary>Loads the asset of a location as its resource type, downloading its bundles first.</summary>
        internal static async Task<Object> Load(IResourceLocation location, Operation operation)
        {
            await DownloadBundles(Bundles(new[] { location }), operation);
            var id = TransformId(location);
            if (location.ResourceType == typeof(GameObject))
            {
                // A prefab is taken from the Prefabs registry under its transformed id, not loaded
                // out of the bundles it depends on as in Unity's Addressables, though those
                // bundles are still downloaded above.
                if (!Prefabs.TryGet(id, out var prefab))
                {
                    throw new InvalidOperationException($"no prefab is registered under '{id}'");
                }
                return prefab;
            }
            var bytes = await ReadBytes(id);
            var name = Path.GetFileNameWithoutExtension(LocalPath(id));
            if (location.ResourceType == typeof(TextAsset))
            {
                return new TextAsset(bytes) { name = name };
            }
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(bytes))
            {
                throw new InvalidDataException($"{id} is not an image");
            }
            texture.name = name;
            if (location.ResourceType == typeof(Sprite))
            {
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            return texture;
        }
    }
}
