// Stands in for the shop's editor server and for S3 (outside services, not rebuilt here): one plain
// ASP.NET Core program on 127.0.0.1, the editor endpoints on EditorPort and S3 on S3Port, settings
// from appsettings.json (overridable as usual, e.g. EditorServer__S3Folder=/tmp/s3).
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
        public int EditorPort { get; set; }
        public int S3Port { get; set; }
        public string Bucket { get; set; }
        public string S3Folder { get; set; }
        public int CredentialSeconds { get; set; }
        public List<UserSetting> Users { get; set; }
    }

    public sealed class UserSetting
    {
        public string Key { get; set; }
        public long Id { get; set; }
        public string Name { get; set; }
        public string HeadColor { get; set; }
        public int UploadTimes { get; set; }
        public List<string> Avatars { get; set; } = new List<string>();
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var settings = builder.Configuration.GetSection("EditorServer").Get<Settings>();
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
            app.MapWhen(context => context.Connection.LocalPort == settings.S3Port, branch => branch.Run(s3.Handle));
            new Editor(settings, s3).Map(app);
            Console.WriteLine("editor server on http://127.0.0.1:" + settings.EditorPort + ", S3 on http://127.0.0.1:" + settings.S3Port
                + ", objects in " + settings.S3Folder);
            app.Run();
        }
    }
}
