// Stand-in for Unity's ResourceManager package (UnityEngine.ResourceManagement, outside library, not
// rebuilt here): operation handles, resource locations and the asset-bundle request options, with the
// members this project reads. What a handle reports comes from the operations of issue [2/8].
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed,
    }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
    }

    public struct AsyncOperationHandle
    {
        public bool IsDone => throw new NotImplementedException("[2/8]");
        public AsyncOperationStatus Status => throw new NotImplementedException("[2/8]");
        public DownloadStatus GetDownloadStatus() => throw new NotImplementedException("[2/8]");
    }

    public struct AsyncOperationHandle<TObject>
    {
        public TObject Result => throw new NotImplementedException("[2/8]");
        public Task<TObject> Task => throw new NotImplementedException("[2/8]");
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        string PrimaryKey { get; }
        IList<IResourceLocation> Dependencies { get; }
        object Data { get; }
        Type ResourceType { get; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    // The resource type of a location that stands for an asset bundle.
    public interface IAssetBundleResource
    {
    }

    // The Data of an asset-bundle location.
    [Serializable]
    public class AssetBundleRequestOptions
    {
        public string BundleName { get; set; }
        public string Hash { get; set; }
    }
}
