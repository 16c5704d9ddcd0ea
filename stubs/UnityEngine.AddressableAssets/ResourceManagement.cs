// Stand-in for Unity's ResourceManager package (UnityEngine.ResourceManagement, outside library, not
// rebuilt here): operation handles backed by a Task, resource locations and the asset-bundle request
// options. The work behind a handle is an ordinary async method, so it resumes on the caller's
// SynchronizationContext (the player thread); every operation is registered with the player loop.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.StandIn;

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
        public bool IsDone;

        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : (IsDone ? 1f : 0f);
    }

    /// <summary>
    /// Stand-in only: the state behind a handle. A failed operation logs its error and completes its
    /// Task with the default result, as Unity's handles do.
    /// </summary>
    internal abstract class Operation
    {
        readonly string description;
        readonly List<(Delegate, Action)> completed = new List<(Delegate, Action)>();

        protected Operation(string description)
        {
            this.description = description;
        }

        internal AsyncOperationStatus Status { get; private set; }
        internal bool IsDone { get; private set; }
        internal long TotalBytes { get; set; }
        internal long DownloadedBytes { get; set; }
        internal abstract Task BaseTask { get; }

        internal float PercentComplete => IsDone ? 1f : (TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : 0f);

        internal DownloadStatus GetDownloadStatus() => new DownloadStatus { TotalBytes = TotalBytes, DownloadedBytes = DownloadedBytes, IsDone = IsDone };

        internal void AddCompleted(Delegate key, Action callback)
        {
            if (IsDone)
            {
                callback();
            }
            else
            {
                completed.Add((key, callback));
            }
        }

        internal void RemoveCompleted(Delegate key) => completed.RemoveAll(c => c.Item1 == key);

        protected void Finish(Exception error)
        {
            if (error != null)
            {
                Status = AsyncOperationStatus.Failed;
                Debug.LogError(description + " failed: " + error.Message);
            }
            else
            {
                Status = AsyncOperationStatus.Succeeded;
            }
            IsDone = true;
            foreach (var (_, callback) in completed.ToArray())
            {
                callback();
            }
            completed.Clear();
        }
    }

    internal sealed class Operation<TObject> : Operation
    {
        Operation(string description) : base(description)
        {
        }

        internal TObject Result { get; private set; }
        internal Task<TObject> Task { get; private set; }
        internal override Task BaseTask => Task;

        internal static Operation<TObject> Start(string description, Func<Operation<TObject>, Task<TObject>> work)
        {
            var operation = new Operation<TObject>(description);
            operation.Task = operation.Run(work);
            Player.Track(operation.Task);
            return operation;
        }

        async Task<TObject> Run(Func<Operation<TObject>, Task<TObject>> work)
        {
            Exception error = null;
            try
            {
                Result = await work(this);
            }
            catch (Exception e)
            {
                error = e;
            }
            Finish(error);
            return Result;
        }
    }

    public struct AsyncOperationHandle
    {
        readonly Operation operation;

        internal AsyncOperationHandle(Operation operation)
        {
            this.operation = operation;
        }

        Operation Op => operation ?? throw new InvalidOperationException("Attempting to use an invalid operation handle");

        public bool IsDone => Op.IsDone;
        public AsyncOperationStatus Status => Op.Status;
        public float PercentComplete => Op.PercentComplete;
        public Task Task => Op.BaseTask;
        public DownloadStatus GetDownloadStatus() => Op.GetDownloadStatus();

        public event Action<AsyncOperationHandle> Completed
        {
            add
            {
                var handle = this;
                Op.AddCompleted(value, () => value(handle));
            }
            remove => Op.RemoveCompleted(value);
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        readonly Operation<TObject> operation;

        internal AsyncOperationHandle(Operation<TObject> operation)
        {
            this.operation = operation;
        }

        Operation<TObject> Op => operation ?? throw new InvalidOperationException("Attempting to use an invalid operation handle");

        public bool IsDone => Op.IsDone;
        public AsyncOperationStatus Status => Op.Status;
        public float PercentComplete => Op.PercentComplete;
        public TObject Result => Op.Result;
        public Task<TObject> Task => Op.Task;
        public DownloadStatus GetDownloadStatus() => Op.GetDownloadStatus();
        /// <summary>
        /// A handle is invalid in this stub only when it has no operation. Unity's IsValid also
        /// compares a version kept in the handle with the operation's own, so Unity's handles
        /// become invalid once their operation has been released.
        /// </summary>
        public bool IsValid() => operation != null;

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.operation);

        /// <summary>Runs the player loop until the operation is done; its result.</summary>
        public TObject WaitForCompletion()
        {
            while (!IsDone)
            {
                Player.Frame();
            }
            return Result;
        }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                var handle = this;
                Op.AddCompleted(value, () => value(handle));
            }
            remove => Op.RemoveCompleted(value);
        }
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

    /// <summary>One location of the content catalog: an asset file, a host prefab or a bundle.</summary>
    internal sealed class ResourceLocation : IResourceLocation
    {
        public ResourceLocation(string internalId, string primaryKey, Type resourceType, IList<IResourceLocation> dependencies, object data)
        {
            InternalId = internalId;
            PrimaryKey = primaryKey;
            ResourceType = resourceType;
            Dependencies = dependencies;
            Data = data;
        }

        public string InternalId { get; }
        public string PrimaryKey { get; }
        public IList<IResourceLocation> Dependencies { get; }
        public object Data { get; }
        public Type ResourceType { get; }

        public override string ToString() => PrimaryKey;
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
        public long BundleSize { get; set; }
    }
}
