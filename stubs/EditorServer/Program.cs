// Stands in for the shop's editor server and for S3 (outside services, not rebuilt here): one plain
// ASP.NET Core program that listens on 127.0.0.1 on two ports from appsettings.json, the editor
// server's endpoints on EditorPort and a small S3 on S3Port. State is kept in memory; S3 objects are
// kept on disk under S3Folder. Settings may be overridden as usual, e.g. EditorServer__S3Port=5090.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace EditorServer
{
    public sealed class Settings
    {
        public int EditorPort { get; set; } = 5080;
        public int S3Port { get; set; } = 5082;
        public string Bucket { get; set; } = "ugc-editor";

        // Empty: a folder under the system's temporary folder.
        public string S3Folder { get; set; } = "";
        public int CredentialSeconds { get; set; } = 3600;
        public List<UserSetting> Users { get; set; } = new List<UserSetting>();
    }

    public sealed class UserSetting
    {
        public string Key { get; set; }
        public long Id { get; set; }
        public string Name { get; set; }

        // The colour of the head image, #RRGGBB.
        public string HeadColor { get; set; } = "#808080";

        // Uploads the user has left; credentials are refused at 0.
        public int UploadTimes { get; set; }

        // Names of the avatars the user already has when the server starts.
        public List<string> Avatars { get; set; } = new List<string>();
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory,
            });
            var settings = builder.Configuration.GetSection("EditorServer").Get<Settings>() ?? new Settings();
            if (string.IsNullOrEmpty(settings.S3Folder))
            {
                settings.S3Folder = Path.Combine(Path.GetTempPath(), "EditorServerS3");
            }
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Listen(IPAddress.Loopback, settings.EditorPort);
                kestrel.Listen(IPAddress.Loopback, settings.S3Port);
            });

            var app = builder.Build();
            var s3 = new S3(settings);
            var editor = new Editor(settings, s3);
            app.MapWhen(context => context.Connection.LocalPort == settings.S3Port, branch => branch.Run(s3.Handle));
            editor.Map(app);

            Console.WriteLine("editor server on http://127.0.0.1:" + settings.EditorPort
                + ", S3 on http://127.0.0.1:" + settings.S3Port + " (bucket " + settings.Bucket + ", objects in " + settings.S3Folder + ")");
            app.Run();
        }
    }
}
