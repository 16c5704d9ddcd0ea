// Stand-in for Unity's Addressables package (UnityEngine.AddressableAssets, outside library, not rebuilt
// here): the static entry points this project calls. Content comes from the catalog Assets/aa/catalog.json
// (see ContentCatalog.cs); an updated catalog taken from the remote one is kept under persistentDataPath
// and used at the next start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly List<IResourceLocator> locators = new List<IResourceLocator>();
        static Operation<IResourceLocator> initialization;
        static string initializedFor;
        static string localHash;

        // Applied to each location's InternalId before it is loaded.
        public static Func<IResourceLocation, string> InternalIdTransformFunc { get; set; }

        public static IEnumerable<IResourceLocator> ResourceLocators => locators;

        static string CacheFolder => Path.Combine(Application.persistentDataPath, "com.unity.addressables");
        static string CachedCatalog => Path.Combine(CacheFolder, "catalog_" + localHash + ".json");
        static string CachedHash => Path.Combine(CacheFolder, "catalog_" + localHash + ".hash");

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync() => InitializeAsync(true);

        /// <summary>
        /// autoReleaseHandle is ignored here, while in Unity's Addressables true releases the
        /// handle once the operation completes. The catalog is read on the first call only, or when
        /// the data or persistent folder changes, and every handle returned until then shares that
        /// one operation.
        /// </summary>
        public static AsyncOperationHandle<IResourceLocator> InitializeAsync(bool autoReleaseHandle)
        {
            // Another data or persistent folder is another installation: its catalog is read anew.
            var folders = Application.dataPath + "|" + Application.persistentDataPath;
            if (initialization == null || initializedFor != folders)
            {
                initializedFor = folders;
                initialization = Operation<IResourceLocator>.Start("InitializeAsync", op => Task.FromResult(LoadCatalog()));
            }
            return new AsyncOperationHandle<IResourceLocator>(initialization);
        }

        /// <summary>The shipped catalog, or the update taken over it at an earlier run.</summary>
        static IResourceLocator LoadCatalog()
        {
            // Only the single catalog under Assets/aa is read, not the catalogs named in
            // settings.json as in Unity's Addressables; its MD5 also names the cached update
            // files, so a changed shipped catalog ignores an update taken over the old one.
            var shipped = File.ReadAllBytes(Path.Combine(Application.dataPath, "aa", "catalog.json"));
            localHash = ContentCatalog.Md5(shipped);
            var catalog = File.Exists(CachedCatalog) && File.Exists(CachedHash)
                ? ContentCatalog.Parse(File.ReadAllBytes(CachedCatalog), File.ReadAllText(CachedHash).Trim())
                : ContentCatalog.Parse(shipped, localHash);
            locators.Clear();
            locators.Add(catalog);
            return catalog;
        }

        static Task Initialized() => InitializeAsync().Task;

        static List<IResourceLocation> LocateAll(object key, Type type)
        {
            var all = new List<IResourceLocation>();
            foreach (var locator in locators)
            {
                if (locator.Locate(key, type, out var locations))
                {
                    all.AddRange(locations.Where(l => !all.Contains(l)));
                }
            }
            return all;
        }

        /// <summary>
        /// A key with no location fails the operation with KeyNotFoundException here, where Unity's
        /// Addressables reports an InvalidKeyException.
        /// </summary>
        static Exception InvalidKey(object key, Type type) => new KeyNotFoundException($"No Location found for Key={key}, Type={type?.Name}");

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            return new AsyncOperationHandle<TObject>(Operation<TObject>.Start($"LoadAssetAsync<{typeof(TObject).Name}>({key})", async op =>
            {
                await Initialized();
                var location = LocateAll(key, typeof(TObject)).FirstOrDefault() ?? throw InvalidKey(key, typeof(TObject));
                return (TObject)(object)await AssetProvider.Load(location, op);
            }));
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
        {
            return new AsyncOperationHandle<IList<TObject>>(Operation<IList<TObject>>.Start($"LoadAssetsAsync<{typeof(TObject).Name}>({key})", async op =>
            {
                await Initialized();
                var locations = LocateAll(key, typeof(TObject));
                if (locations.Count == 0)
                {
                    throw InvalidKey(key, typeof(TObject));
                }
                await AssetProvider.DownloadBundles(AssetProvider.Bundles(locations), op);
                var assets = new List<TObject>();
                foreach (var location in locations)
                {
                    var asset = (TObject)(object)await AssetProvider.Load(location, op);
                    callback?.Invoke(asset);
                    assets.Add(asset);
                }
                return assets;
            }));
        }

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type)
        {
            return new AsyncOperationHandle<IList<IResourceLocation>>(Operation<IList<IResourceLocation>>.Start($"LoadResourceLocationsAsync({key})", async op =>
            {
                await Initialized();
                return LocateAll(key, type);
            }));
        }

        /// <summary>Copies every bundle the key's assets depend on, and that is not cached yet, into the cache.</summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle)
        {
            // autoReleaseHandle is ignored here, unlike Unity's Addressables, which releases the
            // handle on completion when it is true.
            return new AsyncOperationHandle(Operation<object>.Start($"DownloadDependenciesAsync({key})", async op =>
            {
                await Initialized();
                var locations = LocateAll(key, null);
                if (locations.Count == 0)
                {
                    throw InvalidKey(key, null);
                }
                await AssetProvider.DownloadBundles(AssetProvider.Bundles(locations), op);
                return null;
            }));
        }

        static async Task<string> ReadText(IResourceLocation location) => Encoding.UTF8.GetString(await AssetProvider.ReadBytes(AssetProvider.TransformId(location))).Trim();

        /// <summary>The ids of the catalogs whose remote hash differs from the hash they were taken at.</summary>
        public static AsyncOperationHandle<List<string>> CheckForCatalogUpdates()
        {
            return new AsyncOperationHandle<List<string>>(Operation<List<string>>.Start("CheckForCatalogUpdates", async op =>
            {
                await Initialized();
                var updates = new List<string>();
                foreach (var catalog in locators.OfType<ContentCatalog>().Where(c => c.RemoteHash != null).ToList())
                {
                    if (await ReadText(catalog.RemoteHash) != catalog.Hash)
                    {
                        updates.Add(catalog.LocatorId);
                    }
                }
                return updates;
            }));
        }

        /// <summary>Replaces the named catalogs (all that changed, when null) by their remote version.</summary>
        public static AsyncOperationHandle<List<IResourceLocator>> UpdateCatalogs(IEnumerable<string> catalogs)
        {
            return new AsyncOperationHandle<List<IResourceLocator>>(Operation<List<IResourceLocator>>.Start("UpdateCatalogs", async op =>
            {
                await Initialized();
                var ids = catalogs != null ? catalogs.ToList() : await CheckForCatalogUpdates().Task;
                var updated = new List<IResourceLocator>();
                foreach (var id in ids)
                {
                    var index = locators.FindIndex(l => l is ContentCatalog c && c.LocatorId == id);
                    if (index < 0 || ((ContentCatalog)locators[index]).RemoteCatalog == null)
                    {
                        throw new KeyNotFoundException($"no remote catalog for '{id}'");
                    }
                    var current = (ContentCatalog)locators[index];
                    var hash = await ReadText(current.RemoteHash);
                    var json = await AssetProvider.ReadBytes(AssetProvider.TransformId(current.RemoteCatalog));
                    if (ContentCatalog.Md5(json) != hash)
                    {
                        throw new InvalidDataException($"the remote catalog of '{id}' does not match its hash {hash}");
                    }
                    var catalog = ContentCatalog.Parse(json, hash);
                    Directory.CreateDirectory(CacheFolder);
                    File.WriteAllBytes(CachedCatalog, json);
                    File.WriteAllText(CachedHash, hash);
                    locators[index] = catalog;
                    updated.Add(catalog);
                }
                return updated;
            }));
        }

        // Assets here are plain objects that the garbage collector takes back: nothing to unload.
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
        }

        public static void Release(AsyncOperationHandle handle)
        {
        }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }

    // One catalog location in the runtime settings; the project only counts them.
    [Serializable]
    public class ResourceLocationData
    {
    }
}

namespace UnityEngine.AddressableAssets.Initialization
{
    // The runtime settings (settings.json) that name the content catalogs.
    [Serializable]
    public class ResourceManagerRuntimeData
    {
        public List<ResourceLocationData> CatalogLocations { get; set; } = new List<ResourceLocationData>();
    }
}
