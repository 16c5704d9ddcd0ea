// Stand-in for Unity's Addressables package (UnityEngine.AddressableAssets, outside library, not rebuilt
// here): the static entry points this project calls. Loading from the content catalog under Assets/,
// locators, bundle downloads and catalog updates are the job of issue [2/8].
using System;
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // Applied to each location's InternalId before it is loaded.
        public static Func<IResourceLocation, string> InternalIdTransformFunc { get; set; }

        public static IEnumerable<IResourceLocator> ResourceLocators => throw new NotImplementedException("[2/8]");

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync() => throw new NotImplementedException("[2/8]");
        public static AsyncOperationHandle<IResourceLocator> InitializeAsync(bool autoReleaseHandle) => throw new NotImplementedException("[2/8]");

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) => throw new NotImplementedException("[2/8]");
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback) => throw new NotImplementedException("[2/8]");
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type) => throw new NotImplementedException("[2/8]");
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle) => throw new NotImplementedException("[2/8]");

        public static AsyncOperationHandle<List<string>> CheckForCatalogUpdates() => throw new NotImplementedException("[2/8]");
        public static AsyncOperationHandle<List<IResourceLocator>> UpdateCatalogs(IEnumerable<string> catalogs) => throw new NotImplementedException("[2/8]");

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => throw new NotImplementedException("[2/8]");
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
