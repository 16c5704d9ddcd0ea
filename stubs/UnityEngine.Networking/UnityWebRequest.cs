// Stand-in for UnityEngine.Networking (Unity engine's web requests, not rebuilt here): UnityWebRequest,
// its async operation, the upload and download handlers, and the texture and asset-bundle request
// helpers, with the members this project calls. A request is sent on HttpClient (http/https) or read
// from disk (file:// URLs and local paths) off the player thread; its completion (result, error, the
// handler's data, isDone, the completed event) is seen on the player thread, as in Unity, and every
// send is tracked by UnityEngine.StandIn.Player. An asset-bundle download is read as a stand-in AssetBundle
// (a zip, see AssetBundle.cs); with a CachedAssetBundle it is kept in, and then read from, Caching's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbPOST = "POST";

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        internal readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        UnityWebRequestAsyncOperation operation;
        CancellationTokenSource cancel;
        bool aborted;
        bool disposed;

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        // Seconds; 0 means no timeout.
        public int timeout { get; set; }

        public Result result { get; internal set; } = Result.InProgress;
        public string error { get; internal set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };
        }

        /// <summary>A POST of the form's encoded fields, with the form's Content-Type.</summary>
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri) { method = kHttpVerbPOST, downloadHandler = new DownloadHandlerBuffer() };
            request.uploadHandler = new UploadHandlerRaw(formData.Encode(out string contentType)) { contentType = contentType };
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        /// <summary>
        /// Starts the transfer. Its end is posted to the SynchronizationContext of the caller (the
        /// player's, when called from the player thread), where the result is set and the operation
        /// completes.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(UnityWebRequest));
            }
            if (operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
            }
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            cancel = new CancellationTokenSource();
            if (timeout > 0)
            {
                cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            var player = SynchronizationContext.Current;
            var seen = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            StandIn.Player.Track(seen.Task);
            var transfer = Task.Run(() => Transfer(cancel.Token));
            transfer.ContinueWith(done =>
            {
                if (player != null)
                {
                    player.Post(_ => Finish(done, seen), null);
                }
                else
                {
                    Finish(done, seen);
                }
            }, TaskScheduler.Default);
            return operation;
        }

        sealed class Answer
        {
            public long status;
            public string reason;
            public byte[] body;
        }

        async Task<Answer> Transfer(CancellationToken token)
        {
            string local = LocalPath(url);
            if (local != null)
            {
                return new Answer { body = await File.ReadAllBytesAsync(local, token) };
            }
            using (var message = new HttpRequestMessage(new HttpMethod(method), url))
            {
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.payload);
                }
                foreach (var header in requestHeaders)
                {
                    if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        message.Content ??= new ByteArrayContent(Array.Empty<byte>());
                        message.Content.Headers.Remove(header.Key);
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    else
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                if (message.Content != null && message.Content.Headers.ContentType == null)
                {
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler?.contentType ?? "application/octet-stream");
                }
                using (var response = await client.SendAsync(message, HttpCompletionOption.ResponseContentRead, token))
                {
                    return new Answer
                    {
                        status = (long)response.StatusCode,
                        reason = response.ReasonPhrase,
                        body = await response.Content.ReadAsByteArrayAsync(token),
                    };
                }
            }
        }

        /// <summary>The file a file:// URL or a local path names; null for other URLs.</summary>
        static string LocalPath(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile)
            {
                return uri.LocalPath;
            }
            if (url.StartsWith("/", StringComparison.Ordinal))
            {
                return url;
            }
            return null;
        }

        /// <summary>On the player thread: sets the result and the handler's data, then completes the operation.</summary>
        void Finish(Task<Answer> transfer, TaskCompletionSource<bool> seen)
        {
            try
            {
                if (transfer.IsCompletedSuccessfully)
                {
                    var answer = transfer.Result;
                    downloadHandler?.Receive(answer.body);
                    if (answer.status >= 400)
                    {
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + answer.status + " " + answer.reason;
                    }
                    else if (downloadHandler != null && !downloadHandler.Process())
                    {
                        result = Result.DataProcessingError;
                        error = "Data Processing Error, see Download Handler error";
                    }
                    else
                    {
                        result = Result.Success;
                    }
                }
                else
                {
                    result = Result.ConnectionError;
                    error = aborted ? "Request aborted"
                        : transfer.IsCanceled ? "Request timeout"
                        : "Cannot connect to destination host";
                }
                operation.Complete();
            }
            finally
            {
                seen.TrySetResult(true);
            }
        }

        public void Abort()
        {
            if (operation != null && !operation.isDone && !aborted)
            {
                aborted = true;
                cancel.Cancel();
            }
        }

        /// <summary>Aborts a request in flight and disposes the handlers.</summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            Abort();
            uploadHandler?.Dispose();
            downloadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UploadHandler : IDisposable
    {
        internal readonly byte[] payload;

        internal UploadHandler(byte[] payload)
        {
            this.payload = payload ?? Array.Empty<byte>();
        }

        // Sent as the request's Content-Type unless the request sets that header itself.
        internal string contentType { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) : base(data)
        {
        }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] data;
        bool disposed;

        internal DownloadHandler()
        {
        }

        /// <summary>The received bytes as UTF-8 text; empty before anything arrived.</summary>
        public string text
        {
            get
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                return data == null ? "" : Encoding.UTF8.GetString(data);
            }
        }

        internal void Receive(byte[] bytes)
        {
            data = bytes;
        }

        /// <summary>Turns the received bytes into the handler's content; false when they cannot be.</summary>
        internal virtual bool Process() => true;

        public void Dispose()
        {
            disposed = true;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer()
        {
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D content;

        public DownloadHandlerTexture()
        {
        }

        /// <summary>The decoded image; null until a successful request delivered one.</summary>
        public Texture2D texture => content;

        internal override bool Process()
        {
            var decoded = new Texture2D(2, 2);
            if (!decoded.LoadImage(data))
            {
                return false;
            }
            content = decoded;
            return true;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerTexture handler))
            {
                throw new InvalidOperationException("The request's download handler is not a DownloadHandlerTexture.");
            }
            return handler.texture;
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        AssetBundle content;

        internal DownloadHandlerAssetBundle()
        {
        }

        // Stand-in only: the name a bundle without a manifest takes, and the cache version a
        // downloaded bundle is kept as (none: not kept).
        internal string bundleName;
        internal CachedAssetBundle? cacheAs;

        /// <summary>The bundle; null until a successful request delivered one.</summary>
        public AssetBundle assetBundle => content;

        internal override bool Process()
        {
            content = AssetBundle.FromBytes(data, bundleName);
            if (content == null)
            {
                return false;
            }
            if (cacheAs is CachedAssetBundle cached)
            {
                var file = Caching.DataFile(cached.name, cached.hash);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, data);
            }
            return true;
        }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerAssetBundle handler))
            {
                throw new InvalidOperationException("The request's download handler is not a DownloadHandlerAssetBundle.");
            }
            return handler.assetBundle;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAssetBundle { bundleName = NameOf(uri) } };
        }

        /// <summary>
        /// A version already in Caching's folder is read from there; otherwise the bundle is
        /// downloaded from uri and kept there. The crc is not checked.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cachedAssetBundle, uint crc)
        {
            bool cached = Caching.IsVersionCached(cachedAssetBundle);
            var source = cached ? Caching.DataFile(cachedAssetBundle.name, cachedAssetBundle.hash) : uri;
            var handler = new DownloadHandlerAssetBundle { bundleName = NameOf(uri), cacheAs = cached ? null : cachedAssetBundle };
            return new UnityWebRequest(source) { downloadHandler = handler };
        }

        static string NameOf(string uri) => Path.GetFileNameWithoutExtension(uri.Split('?')[0]);
    }
}
