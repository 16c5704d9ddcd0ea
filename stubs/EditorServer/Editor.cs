// Stands in for the shop's editor server (a game's server, not rebuilt here): the endpoints UserData
// calls, state in memory. The key in the Authorization header must be one of the settings' users;
// every answer is HTTP 200 with {code, message, data}, code 0 on success.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using StbImageWriteSharp;

namespace EditorServer
{
    public sealed class Editor
    {
        sealed class Account
        {
            public UserSetting user;
            public int uploadTimes;
            public byte[] head;
        }

        sealed class Avatar
        {
            public ulong guid;
            public long owner;
            public string name;
            public string introduce;
            public string imageUrl = "";
            public long createTime = S3.Now;
            public string status = "draft";
            public byte[] cover;
            public Dictionary<string, object> files = new Dictionary<string, object>();
        }

        sealed class Failure : Exception
        {
            public readonly int code;

            public Failure(int code, string message) : base(message)
            {
                this.code = code;
            }
        }

        readonly Settings settings;
        readonly S3 s3;
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        readonly List<Avatar> avatars = new List<Avatar>();
        readonly SemaphoreSlim gate = new SemaphoreSlim(1);
        ulong nextGuid = 100001;
        int nextFileId = 1;

        public Editor(Settings settings, S3 s3)
        {
            this.settings = settings;
            this.s3 = s3;
            foreach (var user in settings.Users)
            {
                accounts[user.Key] = new Account { user = user, uploadTimes = user.UploadTimes, head = Head(user.HeadColor) };
                avatars.AddRange(user.Avatars.Select(name => new Avatar { guid = nextGuid++, owner = user.Id, name = name, introduce = name }));
            }
        }

        /// <summary>A 64x64 PNG of one colour, #RRGGBB.</summary>
        static byte[] Head(string color)
        {
            int rgb = Convert.ToInt32(color.TrimStart('#'), 16);
            var pixel = new byte[] { (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255 };
            byte[] pixels = Enumerable.Repeat(pixel, 64 * 64).SelectMany(p => p).ToArray();
            var png = new MemoryStream();
            new ImageWriter().WritePng(pixels, 64, 64, ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }

        public void Map(WebApplication app)
        {
            app.MapGet("/v1/account/info", context => Answer(context, AccountInfo));
            Post(app, "/v1/editor/avatar/list", (context, account) =>
                Task.FromResult<object>(avatars.Where(a => a.owner == account.user.Id).Select(Describe).ToList()));
            Post(app, "/v1/editor/avatar/save", SaveAvatar);
            Post(app, "/v1/editor/avatar/delete", DeleteAvatar);
            Post(app, "/v1/editor/avatar/files", async (context, account) => Own(account, await Guid(context, "avatar_guid")).files.Values.ToList());
            Post(app, "/v1/editor/getS3TempCredentials", Credentials);
            Post(app, "/v1/editor/avatar/file/save-resource", SaveResource);
            Post(app, "/v1/editor/avatar/upload-cover", UploadCover);
            app.MapGet("/head/{file}", context => Image(context, file => accounts.Values.FirstOrDefault(a => a.user.Id + ".png" == file)?.head));
            app.MapGet("/cover/{file}", context => Image(context, file => avatars.Find(a => a.guid + ".png" == file)?.cover));
        }

        void Post(WebApplication app, string path, Func<HttpContext, Account, Task<object>> handler)
        {
            app.MapPost(path, context => Answer(context, handler));
        }

        /// <summary>Runs a handler for the key's account, one request at a time.</summary>
        async Task Answer(HttpContext context, Func<HttpContext, Account, Task<object>> handler)
        {
            int code = 0;
            string message = "success";
            object data = null;
            try
            {
                string key = context.Request.Headers.Authorization.ToString().Trim();
                if (!accounts.TryGetValue(key, out var account))
                {
                    throw new Failure(10001, "Unknown key: log in with a key registered for the editor.");
                }
                await gate.WaitAsync();
                try
                {
                    data = await handler(context, account);
                }
                finally
                {
                    gate.Release();
                }
            }
            catch (Failure failure)
            {
                (code, message) = (failure.code, failure.Message);
            }
            catch (Exception error)
            {
                (code, message) = (10002, "Bad request: " + error.Message);
            }
            await context.Response.WriteAsJsonAsync(new { code, message, data });
        }

        static async Task<JsonNode> Json(HttpContext context) => await JsonNode.ParseAsync(context.Request.Body);

        static async Task<ulong> Guid(HttpContext context, string name) => (await Json(context))[name].GetValue<ulong>();

        Avatar Own(Account account, ulong guid)
        {
            return avatars.Find(a => a.guid == guid && a.owner == account.user.Id)
                ?? throw new Failure(10003, "Avatar " + guid + " was not found among your avatars.");
        }

        static object Describe(Avatar a) => new { a.guid, a.name, a.introduce, image_url = a.imageUrl, create_time = a.createTime, a.status };

        static string Origin(HttpContext context) => context.Request.Scheme + "://" + context.Request.Host;

        static string Folder(Account account, Avatar avatar) => "editor/" + account.user.Id + "/" + avatar.guid;

        Task<object> AccountInfo(HttpContext context, Account account)
        {
            var user = account.user;
            string head = Origin(context) + "/head/" + user.Id + ".png";
            return Task.FromResult<object>(new { id = user.Id, name = user.Name, head_img = head, update_times = account.uploadTimes });
        }

        /// <summary>guid 0 creates an avatar; another guid renames one of the user's.</summary>
        async Task<object> SaveAvatar(HttpContext context, Account account)
        {
            var body = await Json(context);
            ulong guid = body["guid"].GetValue<ulong>();
            string name = body["name"].GetValue<string>().Trim();
            if (name.Length == 0)
            {
                throw new Failure(10002, "The avatar name is empty.");
            }
            var avatar = guid == 0 ? new Avatar { guid = nextGuid++, owner = account.user.Id } : Own(account, guid);
            if (guid == 0)
            {
                avatars.Add(avatar);
            }
            avatar.name = name;
            avatar.introduce = body["introduce"]?.GetValue<string>() ?? "";
            return Describe(avatar);
        }

        async Task<object> DeleteAvatar(HttpContext context, Account account)
        {
            avatars.Remove(Own(account, await Guid(context, "avatar_guid")));
            return null;
        }

        /// <summary>S3 credentials for the avatar's folder, while the user has uploads left.</summary>
        async Task<object> Credentials(HttpContext context, Account account)
        {
            var avatar = Own(account, await Guid(context, "avatar_guid"));
            if (account.uploadTimes <= 0)
            {
                throw new Failure(10004, "You have no uploads left.");
            }
            var issued = s3.Issue(Folder(account, avatar), settings.CredentialSeconds);
            return new
            {
                accessKey = issued.AccessKey,
                expire = issued.Expire,
                remainingTimes = account.uploadTimes,
                secret = issued.Secret,
                token = issued.Token,
                bucket = settings.Bucket,
                dir = issued.Folder,
            };
        }

        /// <summary>Records the avatar's uploaded files with their roles; uses one upload.</summary>
        async Task<object> SaveResource(HttpContext context, Account account)
        {
            var body = await Json(context);
            var avatar = Own(account, body["avatar_guid"].GetValue<ulong>());
            var list = body["resource_list"].AsArray()
                .Select(r => (name: Uri.UnescapeDataString(r["file_name"].GetValue<string>()), role: r["role_type"].GetValue<string>()))
                .ToList();
            if (account.uploadTimes <= 0)
            {
                throw new Failure(10004, "You have no uploads left.");
            }
            if (list.Count == 0)
            {
                throw new Failure(10002, "The resource_list is empty.");
            }
            string folder = Folder(account, avatar);
            var missing = list.FirstOrDefault(r => !s3.Exists(folder + "/" + r.name));
            if (missing.name != null)
            {
                throw new Failure(10005, "The file " + missing.name + " has not been uploaded.");
            }
            foreach (var (name, role) in list)
            {
                string url = s3.Url(folder + "/" + name);
                avatar.files[name] = new { id = nextFileId++, file_name = name, file_type = role, file_url = url, create_time = S3.Now };
            }
            avatar.status = "uploaded";
            account.uploadTimes--;
            return null;
        }

        /// <summary>A form with the PNG in "file" and the avatar in "avatar_guid".</summary>
        async Task<object> UploadCover(HttpContext context, Account account)
        {
            var form = await context.Request.ReadFormAsync();
            var avatar = Own(account, ulong.Parse(form["avatar_guid"].ToString()));
            var bytes = new MemoryStream();
            await (form.Files["file"] ?? throw new Failure(10002, "The form has no file.")).CopyToAsync(bytes);
            avatar.cover = bytes.ToArray();
            avatar.imageUrl = Origin(context) + "/cover/" + avatar.guid + ".png";
            return new { image_url = avatar.imageUrl };
        }

        async Task Image(HttpContext context, Func<string, byte[]> find)
        {
            await gate.WaitAsync();
            byte[] png = find((string)context.Request.RouteValues["file"]);
            gate.Release();
            if (png == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = "image/png";
            await context.Response.Body.WriteAsync(png);
        }
    }
}
