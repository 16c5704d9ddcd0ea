// Stands in for Amazon S3 (an outside service, not rebuilt here): path-style requests to the one
// bucket of the settings, signed with the temporary credentials the editor server issued (the access
// key, the session token and their expiry are checked, the signature is not), each limited to its
// folder. Multipart upload (initiate, upload part, complete) with the aws-chunked framing decoded,
// with or without chunk signatures and trailers, and GetObject/HeadObject. Objects are kept as files
// under S3Folder, their metadata in memory; both are cleared when the server starts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace EditorServer
{
    public sealed class S3
    {
        const long MinPartSize = 5 * 1024 * 1024;
        static readonly XNamespace Ns = "http://s3.amazonaws.com/doc/2006-03-01/";

        public sealed class Issued
        {
            public string AccessKey;
            public string Secret;
            public string Token;
            public string Folder;
            public long Expire;
        }

        sealed class StoredObject
        {
            public string ETag;
            public long Length;
            public DateTime Modified;
            public string ContentType;
        }

        sealed class Upload
        {
            public string Bucket;
            public string Key;
            public string ContentType;
            public readonly Dictionary<int, Part> Parts = new Dictionary<int, Part>();
        }

        sealed class Part
        {
            public string ETag;
            public byte[] Md5;
            public long Size;
        }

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

        /// <summary>A request body as received: its decoded length, MD5 and the checksums to echo.</summary>
        sealed class Body
        {
            public long Length;
            public byte[] Md5;
            public readonly Dictionary<string, string> Checksums = new Dictionary<string, string>();
        }

        readonly Settings settings;
        readonly string objectsRoot;
        readonly string uploadsRoot;
        readonly object gate = new object();
        readonly Dictionary<string, Issued> issued = new Dictionary<string, Issued>();
        readonly Dictionary<string, StoredObject> objects = new Dictionary<string, StoredObject>();
        readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();

        public S3(Settings settings)
        {
            this.settings = settings;
            objectsRoot = Path.Combine(settings.S3Folder, "buckets");
            uploadsRoot = Path.Combine(settings.S3Folder, "uploads");
            foreach (var folder in new[] { objectsRoot, uploadsRoot })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                Directory.CreateDirectory(folder);
            }
            Directory.CreateDirectory(Path.Combine(objectsRoot, settings.Bucket));
        }

        /// <summary>Temporary credentials for one folder of the bucket.</summary>
        public Issued Issue(string folder, int seconds)
        {
            var credentials = new Issued
            {
                AccessKey = "ASIA" + Random("ABCDEFGHIJKLMNOPQRSTUVWXYZ234567", 16),
                Secret = Random("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/", 40),
                Token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(96)),
                Folder = folder,
                Expire = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + seconds,
            };
            lock (gate)
            {
                issued[credentials.AccessKey] = credentials;
            }
            return credentials;
        }

        static string Random(string alphabet, int length)
        {
            var chars = new char[length];
            for (int i = 0; i < length; i++)
            {
                chars[i] = alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)];
            }
            return new string(chars);
        }

        public bool Exists(string bucket, string key)
        {
            lock (gate)
            {
                return objects.ContainsKey(bucket + "/" + key);
            }
        }

        public string Url(string bucket, string key)
        {
            return "http://127.0.0.1:" + settings.S3Port + "/" + bucket + "/" + string.Join("/", key.Split('/').Select(Uri.EscapeDataString));
        }

        string ObjectFile(string bucket, string key) => Path.Combine(objectsRoot, bucket, Path.Combine(key.Split('/')));

        public async Task Handle(HttpContext context)
        {
            string requestId = Random("0123456789ABCDEF", 16);
            context.Response.Headers["x-amz-request-id"] = requestId;
            try
            {
                await Dispatch(context);
            }
            catch (S3Error error)
            {
                context.Response.Clear();
                context.Response.Headers["x-amz-request-id"] = requestId;
                context.Response.StatusCode = error.Status;
                if (!HttpMethods.IsHead(context.Request.Method))
                {
                    await WriteXml(context, new XElement("Error",
                        new XElement("Code", error.Code),
                        new XElement("Message", error.Message),
                        new XElement("Resource", context.Request.Path.Value),
                        new XElement("RequestId", requestId)));
                }
            }
        }

        async Task Dispatch(HttpContext context)
        {
            var request = context.Request;
            string target = context.Features.Get<IHttpRequestFeature>().RawTarget;
            int queryStart = target.IndexOf('?');
            string path = (queryStart < 0 ? target : target.Substring(0, queryStart)).TrimStart('/');
            int slash = path.IndexOf('/');
            string bucket = Uri.UnescapeDataString(slash < 0 ? path : path.Substring(0, slash));
            string key = slash < 0 ? "" : Uri.UnescapeDataString(path.Substring(slash + 1));

            if (bucket.Length == 0 || key.Length == 0)
            {
                throw new S3Error(501, "NotImplemented", "This S3 stand-in serves objects only, path-style: /bucket/key.");
            }
            if (bucket != settings.Bucket)
            {
                throw new S3Error(404, "NoSuchBucket", "The specified bucket does not exist.");
            }
            if (key.Split('/').Any(segment => segment.Length == 0 || segment == "." || segment == ".."))
            {
                throw new S3Error(400, "InvalidArgument", "This S3 stand-in keeps objects as files: a key may not have empty, '.' or '..' segments.");
            }
            Authorize(context, key);

            var query = request.Query;
            if (HttpMethods.IsPost(request.Method) && query.ContainsKey("uploads"))
            {
                await Initiate(context, bucket, key);
            }
            else if (HttpMethods.IsPut(request.Method) && query.ContainsKey("uploadId") && query.ContainsKey("partNumber"))
            {
                await UploadPart(context, bucket, key, query["uploadId"].ToString(), query["partNumber"].ToString());
            }
            else if (HttpMethods.IsPost(request.Method) && query.ContainsKey("uploadId"))
            {
                await Complete(context, bucket, key, query["uploadId"].ToString());
            }
            else if ((HttpMethods.IsGet(request.Method) || HttpMethods.IsHead(request.Method)) && query.Count == 0)
            {
                await GetObject(context, bucket, key);
            }
            else
            {
                throw new S3Error(501, "NotImplemented", "This S3 stand-in does not serve " + request.Method + " " + request.QueryString + ".");
            }
        }

        /// <summary>The access key of the Authorization header and the session token must be ones issued and not expired.</summary>
        void Authorize(HttpContext context, string key)
        {
            string authorization = context.Request.Headers.Authorization.ToString();
            if (authorization.Length == 0)
            {
                throw new S3Error(403, "AccessDenied", "Anonymous access is not allowed.");
            }
            int credential = authorization.IndexOf("Credential=", StringComparison.Ordinal);
            if (!authorization.StartsWith("AWS4-HMAC-SHA256 ", StringComparison.Ordinal) || credential < 0)
            {
                throw new S3Error(400, "AuthorizationHeaderMalformed", "The authorization header is not AWS4-HMAC-SHA256 with a Credential.");
            }
            string accessKey = authorization.Substring(credential + "Credential=".Length).Split('/')[0];
            Issued credentials;
            lock (gate)
            {
                issued.TryGetValue(accessKey, out credentials);
            }
            if (credentials == null)
            {
                throw new S3Error(403, "InvalidAccessKeyId", "The AWS Access Key Id you provided does not exist in our records.");
            }
            if (context.Request.Headers["x-amz-security-token"].ToString() != credentials.Token)
            {
                throw new S3Error(403, "InvalidToken", "The provided token is malformed or otherwise invalid.");
            }
            if (DateTimeOffset.UtcNow.ToUnixTimeSeconds() > credentials.Expire)
            {
                throw new S3Error(400, "ExpiredToken", "The provided token has expired.");
            }
            if (!key.StartsWith(credentials.Folder + "/", StringComparison.Ordinal))
            {
                throw new S3Error(403, "AccessDenied", "Access Denied: these credentials are for " + credentials.Folder + "/ only.");
            }
        }

        async Task Initiate(HttpContext context, string bucket, string key)
        {
            await Receive(context, Stream.Null);
            string uploadId = Random("abcdefghijklmnopqrstuvwxyz0123456789", 32);
            string contentType = context.Request.ContentType;
            var upload = new Upload
            {
                Bucket = bucket,
                Key = key,
                ContentType = string.IsNullOrEmpty(contentType) ? "binary/octet-stream" : contentType,
            };
            Directory.CreateDirectory(Path.Combine(uploadsRoot, uploadId));
            lock (gate)
            {
                uploads[uploadId] = upload;
            }
            string algorithm = context.Request.Headers["x-amz-checksum-algorithm"].ToString();
            if (algorithm.Length > 0)
            {
                context.Response.Headers["x-amz-checksum-algorithm"] = algorithm;
            }
            await WriteXml(context, new XElement(Ns + "InitiateMultipartUploadResult",
                new XElement(Ns + "Bucket", bucket),
                new XElement(Ns + "Key", key),
                new XElement(Ns + "UploadId", uploadId)));
        }

        Upload FindUpload(string uploadId, string bucket, string key)
        {
            lock (gate)
            {
                if (uploads.TryGetValue(uploadId, out var upload) && upload.Bucket == bucket && upload.Key == key)
                {
                    return upload;
                }
            }
            throw new S3Error(404, "NoSuchUpload", "The specified multipart upload does not exist.");
        }

        async Task UploadPart(HttpContext context, string bucket, string key, string uploadId, string partNumberText)
        {
            var upload = FindUpload(uploadId, bucket, key);
            if (!int.TryParse(partNumberText, NumberStyles.None, CultureInfo.InvariantCulture, out int partNumber) || partNumber < 1 || partNumber > 10000)
            {
                throw new S3Error(400, "InvalidArgument", "Part number must be an integer between 1 and 10000, inclusive.");
            }
            string folder = Path.Combine(uploadsRoot, uploadId);
            string receiving = Path.Combine(folder, partNumber + "." + Random("0123456789abcdef", 8));
            Body body;
            try
            {
                using (var file = new FileStream(receiving, FileMode.CreateNew, FileAccess.Write))
                {
                    body = await Receive(context, file);
                }
                File.Move(receiving, Path.Combine(folder, partNumber.ToString(CultureInfo.InvariantCulture)), true);
            }
            finally
            {
                File.Delete(receiving);
            }
            var part = new Part { ETag = Quote(Convert.ToHexStringLower(body.Md5)), Md5 = body.Md5, Size = body.Length };
            lock (gate)
            {
                upload.Parts[partNumber] = part;
            }
            context.Response.Headers.ETag = part.ETag;
            foreach (var checksum in body.Checksums)
            {
                context.Response.Headers[checksum.Key] = checksum.Value;
            }
        }

        async Task Complete(HttpContext context, string bucket, string key, string uploadId)
        {
            var upload = FindUpload(uploadId, bucket, key);
            var xml = new MemoryStream();
            await Receive(context, xml);
            var listed = new List<(int, string)>();
            try
            {
                xml.Position = 0;
                var document = XDocument.Load(xml);
                foreach (var element in document.Root.Elements().Where(e => e.Name.LocalName == "Part"))
                {
                    string number = element.Elements().First(e => e.Name.LocalName == "PartNumber").Value;
                    string etag = element.Elements().First(e => e.Name.LocalName == "ETag").Value;
                    listed.Add((int.Parse(number, CultureInfo.InvariantCulture), etag));
                }
            }
            catch (Exception)
            {
                throw new S3Error(400, "MalformedXML", "The XML you provided was not well-formed or did not validate against our published schema.");
            }
            if (listed.Count == 0)
            {
                throw new S3Error(400, "MalformedXML", "The XML you provided lists no parts.");
            }

            var parts = new List<(int, Part)>();
            lock (gate)
            {
                for (int i = 0; i < listed.Count; i++)
                {
                    var (number, etag) = listed[i];
                    if (i > 0 && number <= listed[i - 1].Item1)
                    {
                        throw new S3Error(400, "InvalidPartOrder", "The list of parts was not in ascending order.");
                    }
                    if (!upload.Parts.TryGetValue(number, out var part) || Quote(etag.Trim('"')) != part.ETag)
                    {
                        throw new S3Error(400, "InvalidPart", "One or more of the specified parts could not be found or its entity tag did not match: part " + number + ".");
                    }
                    if (i < listed.Count - 1 && part.Size < MinPartSize)
                    {
                        throw new S3Error(400, "EntityTooSmall", "Your proposed upload is smaller than the minimum allowed size: part " + number + " has " + part.Size + " bytes.");
                    }
                    parts.Add((number, part));
                }
                uploads.Remove(uploadId);
            }

            string folder = Path.Combine(uploadsRoot, uploadId);
            string target = ObjectFile(bucket, key);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            string joining = target + ".joining-" + uploadId;
            long length = 0;
            var md5s = new MemoryStream();
            using (var output = new FileStream(joining, FileMode.Create, FileAccess.Write))
            {
                foreach (var (number, part) in parts)
                {
                    using (var input = File.OpenRead(Path.Combine(folder, number.ToString(CultureInfo.InvariantCulture))))
                    {
                        await input.CopyToAsync(output);
                    }
                    length += part.Size;
                    md5s.Write(part.Md5);
                }
            }
            File.Move(joining, target, true);
            Directory.Delete(folder, true);

            string objectETag = Quote(Convert.ToHexStringLower(MD5.HashData(md5s.ToArray())) + "-" + parts.Count);
            lock (gate)
            {
                objects[bucket + "/" + key] = new StoredObject
                {
                    ETag = objectETag,
                    Length = length,
                    Modified = DateTime.UtcNow,
                    ContentType = upload.ContentType,
                };
            }
            await WriteXml(context, new XElement(Ns + "CompleteMultipartUploadResult",
                new XElement(Ns + "Location", Url(bucket, key)),
                new XElement(Ns + "Bucket", bucket),
                new XElement(Ns + "Key", key),
                new XElement(Ns + "ETag", objectETag)));
        }

        async Task GetObject(HttpContext context, string bucket, string key)
        {
            StoredObject stored;
            lock (gate)
            {
                objects.TryGetValue(bucket + "/" + key, out stored);
            }
            if (stored == null)
            {
                throw new S3Error(404, "NoSuchKey", "The specified key does not exist.");
            }
            var response = context.Response;
            response.ContentType = stored.ContentType;
            response.ContentLength = stored.Length;
            response.Headers.ETag = stored.ETag;
            response.Headers.LastModified = stored.Modified.ToString("R", CultureInfo.InvariantCulture);
            response.Headers.AcceptRanges = "bytes";
            if (HttpMethods.IsGet(context.Request.Method))
            {
                await response.SendFileAsync(ObjectFile(bucket, key));
            }
        }

        static string Quote(string etag) => "\"" + etag + "\"";

        static async Task WriteXml(HttpContext context, XElement root)
        {
            context.Response.ContentType = "application/xml";
            await context.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + root.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// Copies the request body into target. An aws-chunked body (x-amz-content-sha256 STREAMING-…,
        /// or Content-Encoding aws-chunked) is decoded: chunks "&lt;hex size&gt;[;chunk-signature=…]\r\n
        /// &lt;data&gt;\r\n", a last chunk of size 0, then trailer lines "name:value" and an empty line.
        /// The decoded length, the payload hash and the checksums given in headers or trailers are checked.
        /// </summary>
        static async Task<Body> Receive(HttpContext context, Stream target)
        {
            var headers = context.Request.Headers;
            string payloadHash = headers["x-amz-content-sha256"].ToString();
            bool chunked = payloadHash.StartsWith("STREAMING-", StringComparison.Ordinal)
                || headers.ContentEncoding.ToString().Contains("aws-chunked", StringComparison.OrdinalIgnoreCase);
            var trailers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var sink = new Sink(target);
            var reader = new ChunkReader(context.Request.Body);
            if (chunked)
            {
                while (true)
                {
                    string line = await reader.ReadLine();
                    if (line == null)
                    {
                        throw new S3Error(400, "IncompleteBody", "The aws-chunked body ended before its last chunk.");
                    }
                    string sizeText = line.Split(';')[0].Trim();
                    if (!long.TryParse(sizeText, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out long size) || size < 0)
                    {
                        throw new S3Error(400, "InvalidRequest", "The aws-chunked body has a bad chunk header: " + line);
                    }
                    if (size == 0)
                    {
                        string trailer;
                        while ((trailer = await reader.ReadLine()) != null && trailer.Length > 0)
                        {
                            int colon = trailer.IndexOf(':');
                            if (colon > 0)
                            {
                                trailers[trailer.Substring(0, colon).Trim()] = trailer.Substring(colon + 1).Trim();
                            }
                        }
                        break;
                    }
                    await reader.CopyTo(sink, size);
                    if (await reader.ReadLine() != "")
                    {
                        throw new S3Error(400, "InvalidRequest", "An aws-chunked chunk is longer than its header says.");
                    }
                }
                string decoded = headers["x-amz-decoded-content-length"].ToString();
                if (decoded.Length > 0 && decoded != sink.Length.ToString(CultureInfo.InvariantCulture))
                {
                    throw new S3Error(400, "IncompleteBody", "The decoded body has " + sink.Length + " bytes, x-amz-decoded-content-length says " + decoded + ".");
                }
            }
            else
            {
                await reader.CopyTo(sink, -1);
                if (payloadHash.Length == 64 && !string.Equals(payloadHash, Convert.ToHexStringLower(sink.Sha256()), StringComparison.OrdinalIgnoreCase))
                {
                    throw new S3Error(400, "XAmzContentSHA256Mismatch", "The provided 'x-amz-content-sha256' header does not match what was computed.");
                }
            }

            var body = new Body { Length = sink.Length, Md5 = sink.Md5() };
            string contentMd5 = headers["Content-MD5"].ToString();
            if (contentMd5.Length > 0 && contentMd5 != Convert.ToBase64String(body.Md5))
            {
                throw new S3Error(400, "BadDigest", "The Content-MD5 you specified did not match what we received.");
            }
            var given = headers.Select(h => (h.Key, h.Value.ToString())).Concat(trailers.Select(t => (t.Key, t.Value)));
            foreach (var (header, value) in given)
            {
                string name = header.ToLowerInvariant();
                if (!name.StartsWith("x-amz-checksum-", StringComparison.Ordinal)
                    || name == "x-amz-checksum-algorithm" || name == "x-amz-checksum-type" || name == "x-amz-checksum-mode")
                {
                    continue;
                }
                string computed = name == "x-amz-checksum-crc32" ? sink.Crc32()
                    : name == "x-amz-checksum-sha256" ? Convert.ToBase64String(sink.Sha256())
                    : name == "x-amz-checksum-sha1" ? Convert.ToBase64String(sink.Sha1())
                    : null;
                if (computed != null && computed != value)
                {
                    throw new S3Error(400, "BadDigest", "The " + name.Substring("x-amz-checksum-".Length).ToUpperInvariant() + " you specified did not match the calculated checksum.");
                }
                body.Checksums[name] = value;
            }
            return body;
        }

        /// <summary>Writes the decoded body and hashes it on the way.</summary>
        sealed class Sink
        {
            readonly Stream target;
            readonly IncrementalHash md5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
            readonly IncrementalHash sha256 = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            readonly IncrementalHash sha1 = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);
            uint crc = EditorServer.Crc32.Start;

            public Sink(Stream target)
            {
                this.target = target;
            }

            public long Length { get; private set; }

            public async Task Write(byte[] buffer, int offset, int count)
            {
                await target.WriteAsync(buffer, offset, count);
                md5.AppendData(buffer, offset, count);
                sha256.AppendData(buffer, offset, count);
                sha1.AppendData(buffer, offset, count);
                crc = EditorServer.Crc32.Update(crc, buffer, offset, count);
                Length += count;
            }

            public byte[] Md5() => md5.GetCurrentHash();
            public byte[] Sha256() => sha256.GetCurrentHash();
            public byte[] Sha1() => sha1.GetCurrentHash();

            public string Crc32()
            {
                var bytes = new byte[4];
                Png.WriteBigEndian(bytes, 0, EditorServer.Crc32.Final(crc));
                return Convert.ToBase64String(bytes);
            }
        }

        /// <summary>Reads lines and counted bytes from a request body.</summary>
        sealed class ChunkReader
        {
            readonly Stream stream;
            readonly byte[] buffer = new byte[81920];
            int start;
            int end;

            public ChunkReader(Stream stream)
            {
                this.stream = stream;
            }

            async Task<bool> Fill()
            {
                if (start < end)
                {
                    return true;
                }
                start = 0;
                end = await stream.ReadAsync(buffer, 0, buffer.Length);
                return end > 0;
            }

            /// <summary>A line without its CR LF; null at the end of the body.</summary>
            public async Task<string> ReadLine()
            {
                var line = new StringBuilder();
                bool any = false;
                while (await Fill())
                {
                    any = true;
                    char c = (char)buffer[start++];
                    if (c == '\n')
                    {
                        return line.ToString().TrimEnd('\r');
                    }
                    line.Append(c);
                    if (line.Length > 64 * 1024)
                    {
                        throw new S3Error(400, "InvalidRequest", "An aws-chunked header line is too long.");
                    }
                }
                return any ? line.ToString() : null;
            }

            /// <summary>Copies count bytes, or everything up to the end of the body when count is -1.</summary>
            public async Task CopyTo(Sink sink, long count)
            {
                bool toEnd = count < 0;
                while ((toEnd || count > 0) && await Fill())
                {
                    int n = toEnd ? end - start : (int)Math.Min(count, end - start);
                    await sink.Write(buffer, start, n);
                    start += n;
                    count -= n;
                }
                if (!toEnd && count > 0)
                {
                    throw new S3Error(400, "IncompleteBody", "The body ended inside an aws-chunked chunk.");
                }
            }
        }
    }
}
