// Stands in for Amazon S3 (an outside service, not rebuilt here): path-style requests to the one
// bucket of the settings, signed with temporary credentials the editor server issued (access key,
// session token and expiry are checked, the signature is not), each kept inside its folder.
// Multipart upload with the aws-chunked framing decoded, and GetObject; objects are files under
// S3Folder, cleared when the server starts.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace EditorServer
{
    public sealed class S3
    {
        public sealed record Issued(string AccessKey, string Secret, string Token, string Folder, long Expire);

        sealed class S3Error : Exception
        {
            public readonly int Status;
            public readonly string Code;

            public S3Error(int status, string code, string message) : base(message)
            {
                Status = status;
                Code = code;
            }
        }

        static readonly XNamespace Ns = "http://s3.amazonaws.com/doc/2006-03-01/";
        readonly Settings settings;
        readonly string objects;
        readonly string uploads;
        readonly ConcurrentDictionary<string, Issued> issued = new ConcurrentDictionary<string, Issued>();
        readonly ConcurrentDictionary<string, string> uploadKeys = new ConcurrentDictionary<string, string>();

        public S3(Settings settings)
        {
            this.settings = settings;
            objects = Path.Combine(settings.S3Folder, "objects");
            uploads = Path.Combine(settings.S3Folder, "uploads");
            foreach (var folder in new[] { objects, uploads })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                Directory.CreateDirectory(folder);
            }
        }

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static string Random(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes));

        public Issued Issue(string folder, int seconds)
        {
            var credentials = new Issued("ASIA" + Random(8), Convert.ToBase64String(RandomNumberGenerator.GetBytes(30)),
                Convert.ToBase64String(RandomNumberGenerator.GetBytes(96)), folder, Now + seconds);
            issued[credentials.AccessKey] = credentials;
            return credentials;
        }

        /// <summary>The file of a key; null for a key with an empty, "." or ".." segment.</summary>
        string ObjectFile(string key) => key.Split('/').Any(s => s.Length == 0 || s == "." || s == "..") ? null : Path.Combine(objects, key);

        public bool Exists(string key) => ObjectFile(key) is string file && File.Exists(file);

        public string Url(string key)
        {
            return "http://127.0.0.1:" + settings.S3Port + "/" + settings.Bucket + "/" + string.Join("/", key.Split('/').Select(Uri.EscapeDataString));
        }

        public async Task Handle(HttpContext context)
        {
            try
            {
                await Dispatch(context);
            }
            catch (S3Error error)
            {
                context.Response.StatusCode = error.Status;
                await Xml(context, new XElement("Error", new XElement("Code", error.Code), new XElement("Message", error.Message)));
            }
        }

        async Task Dispatch(HttpContext context)
        {
            var request = context.Request;
            string path = request.Path.Value.TrimStart('/');
            int slash = path.IndexOf('/');
            if (slash < 0 || path.Substring(0, slash) != settings.Bucket)
            {
                throw new S3Error(404, "NoSuchBucket", "This S3 serves objects of the bucket " + settings.Bucket + ", path-style.");
            }
            string key = path.Substring(slash + 1);
            Authorize(request, key);
            string method = request.Method;
            if (method == "POST" && request.Query.ContainsKey("uploads"))
            {
                string id = Random(16);
                uploadKeys[id] = key;
                Directory.CreateDirectory(Path.Combine(uploads, id));
                await Xml(context, new XElement(Ns + "InitiateMultipartUploadResult",
                    new XElement(Ns + "Bucket", settings.Bucket), new XElement(Ns + "Key", key), new XElement(Ns + "UploadId", id)));
            }
            else if (method == "PUT" && request.Query.ContainsKey("partNumber"))
            {
                // Any integer is taken as a part number here, including zero and negative ones,
                // while S3 accepts only part numbers 1 to 10,000 and rejects others with
                // InvalidArgument.
                string part = Path.Combine(UploadFolder(request, key), int.Parse(request.Query["partNumber"]).ToString());
                byte[] body = await Body(request);
                await File.WriteAllBytesAsync(part, body);
                context.Response.Headers.ETag = "\"" + Convert.ToHexStringLower(MD5.HashData(body)) + "\"";
            }
            else if (method == "POST" && request.Query.ContainsKey("uploadId"))
            {
                await Complete(context, key, UploadFolder(request, key));
            }
            else if (method == "GET")
            {
                string file = ObjectFile(key);
                if (!File.Exists(file))
                {
                    throw new S3Error(404, "NoSuchKey", "The specified key does not exist.");
                }
                // Every object is served as application/octet-stream, with no Range handling,
                // while S3 returns the Content-Type stored when the object was uploaded and
                // answers Range requests with partial content.
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength = new FileInfo(file).Length;
                await context.Response.SendFileAsync(file);
            }
            else
            {
                throw new S3Error(501, "NotImplemented", "This S3 stand-in does not serve " + method + " " + request.QueryString + ".");
            }
        }

        /// <summary>The request must name an access key and session token issued and not expired, and a key in their folder.</summary>
        void Authorize(HttpRequest request, string key)
        {
            string authorization = request.Headers.Authorization.ToString();
            int at = authorization.IndexOf("Credential=", StringComparison.Ordinal);
            // Only a Credential= in the Authorization header is read, so a presigned request is
            // refused here as InvalidAccessKeyId; S3 would take its credential and session token
            // from the X-Amz-Credential and X-Amz-Security-Token query parameters.
            string accessKey = at < 0 ? "" : authorization.Substring(at + "Credential=".Length).Split('/')[0];
            if (!issued.TryGetValue(accessKey, out var credentials)
                || request.Headers["x-amz-security-token"] != credentials.Token || Now > credentials.Expire)
            {
                throw new S3Error(403, "InvalidAccessKeyId", "These credentials were not issued by the editor server, or have expired.");
            }
            if (!key.StartsWith(credentials.Folder + "/", StringComparison.Ordinal) || ObjectFile(key) == null)
            {
                throw new S3Error(403, "AccessDenied", "These credentials are for " + credentials.Folder + "/ only.");
            }
        }

        string UploadFolder(HttpRequest request, string key)
        {
            if (!uploadKeys.TryGetValue(request.Query["uploadId"].ToString(), out string uploadKey) || uploadKey != key)
            {
                throw new S3Error(404, "NoSuchUpload", "The specified multipart upload does not exist.");
            }
            return Path.Combine(uploads, request.Query["uploadId"].ToString());
        }

        /// <summary>Joins the listed parts, whose ETags must match, into the object.</summary>
        async Task Complete(HttpContext context, string key, string folder)
        {
            var document = XDocument.Parse(Encoding.UTF8.GetString(await Body(context.Request)));
            // The parts are joined in the order listed, and any part may have any size; S3 answers
            // InvalidPartOrder when the part numbers are not ascending and EntityTooSmall for a
            // part under 5 MiB other than the last.
            var parts = document.Root.Elements().Where(e => e.Name.LocalName == "Part")
                .Select(e => (number: int.Parse(Child(e, "PartNumber")), etag: Child(e, "ETag").Trim('"')))
                .ToList();
            string joined = Path.Combine(folder, "object");
            var md5s = new MemoryStream();
            using (var output = File.Create(joined))
            {
                foreach (var (number, etag) in parts)
                {
                    string part = Path.Combine(folder, number.ToString());
                    byte[] data = File.Exists(part) ? await File.ReadAllBytesAsync(part) : Array.Empty<byte>();
                    byte[] md5 = MD5.HashData(data);
                    if (Convert.ToHexStringLower(md5) != etag)
                    {
                        throw new S3Error(400, "InvalidPart", "Part " + number + " was not uploaded or its ETag does not match.");
                    }
                    await output.WriteAsync(data);
                    md5s.Write(md5);
                }
            }
            string file = ObjectFile(key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.Move(joined, file, true);
            Directory.Delete(folder, true);
            uploadKeys.TryRemove(context.Request.Query["uploadId"].ToString(), out _);
            await Xml(context, new XElement(Ns + "CompleteMultipartUploadResult",
                new XElement(Ns + "Location", Url(key)), new XElement(Ns + "Bucket", settings.Bucket), new XElement(Ns + "Key", key),
                new XElement(Ns + "ETag", "\"" + Convert.ToHexStringLower(MD5.HashData(md5s.ToArray())) + "-" + parts.Count + "\"")));
        }

        static string Child(XElement element, string name) => element.Elements().First(e => e.Name.LocalName == name).Value;

        static Task Xml(HttpContext context, XElement root)
        {
            context.Response.ContentType = "application/xml";
            return context.Response.WriteAsync(root.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// The request body; an aws-chunked one (x-amz-content-sha256 STREAMING-…) is decoded: chunks
        /// "hex-size[;chunk-signature=…]\r\ndata\r\n" up to a chunk of size 0; signatures and trailers are skipped.
        /// </summary>
        static async Task<byte[]> Body(HttpRequest request)
        {
            var raw = new MemoryStream();
            await request.Body.CopyToAsync(raw);
            byte[] bytes = raw.ToArray();
            if (!request.Headers["x-amz-content-sha256"].ToString().StartsWith("STREAMING-", StringComparison.Ordinal)
                && !request.Headers.ContentEncoding.ToString().Contains("aws-chunked", StringComparison.Ordinal))
            {
                return bytes;
            }
            var decoded = new MemoryStream();
            int at = 0;
            while (true)
            {
                int end = Array.IndexOf(bytes, (byte)'\n', at);
                int size = end < 0 ? 0 : Convert.ToInt32(Encoding.ASCII.GetString(bytes, at, end - at).Split(';')[0].Trim(), 16);
                if (size == 0)
                {
                    return decoded.ToArray();
                }
                decoded.Write(bytes, end + 1, size);
                at = end + 1 + size + 2;
            }
        }
    }
}
