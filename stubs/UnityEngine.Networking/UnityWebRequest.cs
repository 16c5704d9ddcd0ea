// Stand-in for UnityEngine.Networking (Unity engine's web requests, not rebuilt here): UnityWebRequest,
// its async operation, the upload and download handlers, and the texture and asset-bundle request
// helpers, with the members this project calls. The request's plain data (url, method, headers,
// handlers, timeout) is real; sending is the job of issue [5/8], reading an asset bundle that of [7/8].
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbPOST = "POST";

        internal readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();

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

        public static UnityWebRequest Post(string uri, WWWForm formData) => throw new NotImplementedException("[5/8]");

        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest() => throw new NotImplementedException("[5/8]");
        public void Abort() => throw new NotImplementedException("[5/8]");
        public void Dispose() => throw new NotImplementedException("[5/8]");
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
            this.payload = payload;
        }

        public void Dispose() => throw new NotImplementedException("[5/8]");
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) : base(data)
        {
        }
    }

    public class DownloadHandler
    {
        internal DownloadHandler()
        {
        }

        public string text => throw new NotImplementedException("[5/8]");
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer()
        {
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public DownloadHandlerTexture()
        {
        }

        public Texture2D texture => throw new NotImplementedException("[5/8]");

        public static Texture2D GetContent(UnityWebRequest www) => throw new NotImplementedException("[5/8]");
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        internal DownloadHandlerAssetBundle()
        {
        }

        public static AssetBundle GetContent(UnityWebRequest www) => throw new NotImplementedException("[7/8]");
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
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAssetBundle() };
        }
    }
}
