// Stands in for the shop's editor server (a game's server, not rebuilt here): the endpoints UserData
// calls, state in memory. Every request names its key in the Authorization header; only the keys of
// appsettings.json are accepted. Every answer is HTTP 200 with {code, message, data}; code 0 is
// success, any other code comes with a message saying why.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace EditorServer
{
    public sealed class Editor
    {
        const int Ok = 0;
        const int BadKey = 10001;
        const int BadRequest = 10002;
        const int NoAvatar = 10003;
        const int NoUploadsLeft = 10004;
        const int NotUploaded = 10005;

        sealed class Account
        {
            public UserSetting setting;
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
            public long createTime;
            public string status = "draft";
            public byte[] cover;
            public readonly List<FileEntry> files = new List<FileEntry>();
        }

        sealed class FileEntry
        {
            public int id;
            public string fileName;
            public string fileType;
            public string fileUrl;
            public long createTime;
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
        readonly object gate = new object();
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        readonly List<Avatar> avatars = new List<Avatar>();
        ulong nextGuid = 100001;
        int nextFileId = 1;

        public Editor(Settings settings, S3 s3)
        {
            this.settings = settings;
            this.s3 = s3;
            foreach (var user in settings.Users)
            {
                accounts[user.Key] = new Account { setting = user, uploadTimes = user.UploadTimes, head = Png.Solid(64, 64, user.HeadColor) };
                foreach (var name in user.Avatars)
                {
                    avatars.Add(new Avatar { guid = nextGuid++, owner = user.Id, name = name, introduce = name, createTime = Now() });
                }
            }
        }

        public void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/v1/account/info", context => Answer(context, AccountInfo));
            app.MapPost("/v1/editor/avatar/list", context => Answer(context, AvatarList));
            app.MapPost("/v1/editor/avatar/save", context => Answer(context, SaveAvatar));
            app.MapPost("/v1/editor/avatar/delete", context => Answer(context, DeleteAvatar));
            app.MapPost("/v1/editor/avatar/files", context => Answer(context, Files));
            app.MapPost("/v1/editor/getS3TempCredentials", context => Answer(context, Credentials));
            app.MapPost("/v1/editor/avatar/file/save-resource", context => Answer(context, SaveResource));
            app.MapPost("/v1/editor/avatar/upload-cover", context => Answer(context, UploadCover));
            app.MapGet("/head/{file}", HeadImage);
            app.MapGet("/cover/{file}", CoverImage);
        }

        static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static string Origin(HttpContext context) => context.Request.Scheme + "://" + context.Request.Host;

        async Task Answer(HttpContext context, Func<HttpContext, Account, Task<object>> handler)
        {
            int code = Ok;
            string message = "success";
            object data = null;
            try
            {
                data = await handler(context, Authorize(context));
            }
            catch (Failure failure)
            {
                code = failure.code;
                message = failure.Message;
            }
            await context.Response.WriteAsJsonAsync(new { code, message, data });
        }

        Account Authorize(HttpContext context)
        {
            string key = context.Request.Headers["Authorization"].ToString().Trim();
            if (key.Length == 0)
            {
                throw new Failure(BadKey, "No key given: log in with your editor key.");
            }
            lock (gate)
            {
                if (!accounts.TryGetValue(key, out var account))
                {
                    throw new Failure(BadKey, "Unknown key: this key is not registered for the editor.");
                }
                return account;
            }
        }

        static async Task<JsonNode> ReadJson(HttpContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.Body))
            {
                body = await reader.ReadToEndAsync();
            }
            try
            {
                return JsonNode.Parse(body) ?? throw new Failure(BadRequest, "The request body is empty.");
            }
            catch (System.Text.Json.JsonException)
            {
                throw new Failure(BadRequest, "The request body is not JSON.");
            }
        }

        static ulong ReadGuid(JsonNode node, string name)
        {
            if (node[name] is JsonValue value && value.TryGetValue(out ulong guid))
            {
                return guid;
            }
            throw new Failure(BadRequest, "The request has no number " + name + ".");
        }

        static string ReadString(JsonNode node, string name)
        {
            if (node[name] is JsonValue value && value.TryGetValue(out string text))
            {
                return text;
            }
            throw new Failure(BadRequest, "The request has no text " + name + ".");
        }

        Avatar OwnAvatar(Account account, ulong guid)
        {
            var avatar = avatars.Find(a => a.guid == guid && a.owner == account.setting.Id);
            if (avatar == null)
            {
                throw new Failure(NoAvatar, "Avatar " + guid + " was not found among your avatars.");
            }
            return avatar;
        }

        static object Describe(Avatar avatar)
        {
            return new
            {
                guid = avatar.guid,
                name = avatar.name,
                introduce = avatar.introduce,
                image_url = avatar.imageUrl,
                create_time = avatar.createTime,
                status = avatar.status,
            };
        }

        string Folder(Account account, Avatar avatar) => "editor/" + account.setting.Id + "/" + avatar.guid;

        Task<object> AccountInfo(HttpContext context, Account account)
        {
            lock (gate)
            {
                object data = new
                {
                    id = account.setting.Id,
                    name = account.setting.Name,
                    head_img = Origin(context) + "/head/" + account.setting.Id + ".png",
                    update_times = account.uploadTimes,
                };
                return Task.FromResult(data);
            }
        }

        Task<object> AvatarList(HttpContext context, Account account)
        {
            lock (gate)
            {
                object data = avatars.Where(a => a.owner == account.setting.Id).Select(Describe).ToList();
                return Task.FromResult(data);
            }
        }

        /// <summary>guid 0 creates an avatar; another guid renames one of the user's avatars.</summary>
        async Task<object> SaveAvatar(HttpContext context, Account account)
        {
            var body = await ReadJson(context);
            ulong guid = ReadGuid(body, "guid");
            string name = ReadString(body, "name").Trim();
            string introduce = body["introduce"] is JsonValue text && text.TryGetValue(out string given) ? given : "";
            if (name.Length == 0)
            {
                throw new Failure(BadRequest, "The avatar name is empty.");
            }
            lock (gate)
            {
                Avatar avatar;
                if (guid == 0)
                {
                    avatar = new Avatar { guid = nextGuid++, owner = account.setting.Id, createTime = Now() };
                    avatars.Add(avatar);
                }
                else
                {
                    avatar = OwnAvatar(account, guid);
                }
                avatar.name = name;
                avatar.introduce = introduce;
                return Describe(avatar);
            }
        }

        async Task<object> DeleteAvatar(HttpContext context, Account account)
        {
            ulong guid = ReadGuid(await ReadJson(context), "avatar_guid");
            lock (gate)
            {
                avatars.Remove(OwnAvatar(account, guid));
                return null;
            }
        }

        async Task<object> Files(HttpContext context, Account account)
        {
            ulong guid = ReadGuid(await ReadJson(context), "avatar_guid");
            lock (gate)
            {
                return OwnAvatar(account, guid).files.Select(f => new
                {
                    id = f.id,
                    file_name = f.fileName,
                    file_type = f.fileType,
                    file_url = f.fileUrl,
                    create_time = f.createTime,
                }).ToList();
            }
        }

        /// <summary>Credentials for the avatar's folder in the S3 stand-in, while the user has uploads left.</summary>
        async Task<object> Credentials(HttpContext context, Account account)
        {
            ulong guid = ReadGuid(await ReadJson(context), "avatar_guid");
            lock (gate)
            {
                var avatar = OwnAvatar(account, guid);
                if (account.uploadTimes <= 0)
                {
                    throw new Failure(NoUploadsLeft, "You have no uploads left.");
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
        }

        /// <summary>Records the uploaded files of an avatar, each with its role; every file must be in S3.</summary>
        async Task<object> SaveResource(HttpContext context, Account account)
        {
            var body = await ReadJson(context);
            ulong guid = ReadGuid(body, "avatar_guid");
            if (!(body["resource_list"] is JsonArray list) || list.Count == 0)
            {
                throw new Failure(BadRequest, "The request has no resource_list.");
            }
            var resources = new List<(string, string)>();
            foreach (var item in list)
            {
                if (item == null)
                {
                    throw new Failure(BadRequest, "The resource_list holds an empty entry.");
                }
                resources.Add((Uri.UnescapeDataString(ReadString(item, "file_name")), ReadString(item, "role_type")));
            }
            lock (gate)
            {
                var avatar = OwnAvatar(account, guid);
                if (account.uploadTimes <= 0)
                {
                    throw new Failure(NoUploadsLeft, "You have no uploads left.");
                }
                string folder = Folder(account, avatar);
                foreach (var (name, _) in resources)
                {
                    if (name.Contains('/') || !s3.Exists(settings.Bucket, folder + "/" + name))
                    {
                        throw new Failure(NotUploaded, "The file " + name + " has not been uploaded.");
                    }
                }
                foreach (var (name, role) in resources)
                {
                    avatar.files.RemoveAll(f => f.fileName == name);
                    avatar.files.Add(new FileEntry
                    {
                        id = nextFileId++,
                        fileName = name,
                        fileType = role,
                        fileUrl = s3.Url(settings.Bucket, folder + "/" + name),
                        createTime = Now(),
                    });
                }
                avatar.status = "uploaded";
                account.uploadTimes--;
                return null;
            }
        }

        /// <summary>A multipart form: the PNG in "file" and the avatar in "avatar_guid".</summary>
        async Task<object> UploadCover(HttpContext context, Account account)
        {
            if (!context.Request.HasFormContentType)
            {
                throw new Failure(BadRequest, "The cover must be sent as a form.");
            }
            var form = await context.Request.ReadFormAsync();
            var file = form.Files["file"];
            if (!ulong.TryParse(form["avatar_guid"].ToString(), NumberStyles.None, CultureInfo.InvariantCulture, out ulong guid))
            {
                throw new Failure(BadRequest, "The form has no number avatar_guid.");
            }
            if (file == null)
            {
                throw new Failure(BadRequest, "The form has no file.");
            }
            var bytes = new MemoryStream();
            await file.CopyToAsync(bytes);
            if (!Png.IsPng(bytes.ToArray()))
            {
                throw new Failure(BadRequest, "The cover " + file.FileName + " is not a PNG image.");
            }
            lock (gate)
            {
                var avatar = OwnAvatar(account, guid);
                avatar.cover = bytes.ToArray();
                avatar.imageUrl = Origin(context) + "/cover/" + avatar.guid + ".png";
                return new { image_url = avatar.imageUrl };
            }
        }

        async Task HeadImage(HttpContext context)
        {
            byte[] image = null;
            string file = (string)context.Request.RouteValues["file"];
            lock (gate)
            {
                image = accounts.Values.FirstOrDefault(a => a.setting.Id + ".png" == file)?.head;
            }
            await Image(context, image);
        }

        async Task CoverImage(HttpContext context)
        {
            byte[] image = null;
            string file = (string)context.Request.RouteValues["file"];
            lock (gate)
            {
                image = avatars.Find(a => a.guid + ".png" == file)?.cover;
            }
            await Image(context, image);
        }

        static async Task Image(HttpContext context, byte[] image)
        {
            if (image == null)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            context.Response.ContentType = "image/png";
            context.Response.ContentLength = image.Length;
            await context.Response.Body.WriteAsync(image);
        }
    }
}
