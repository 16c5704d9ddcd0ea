/*
 * Checks DownLoadPathTransform.MyCustomTransform, which maps a resource location to the id to
 * load. With the shipped ConfigSetting it returns the id unchanged. When a ConfigSetting.json
 * under Application.dataPath/Resources turns Test on with a download address, an absolute id takes
 * that address as its scheme, host and port, and a relative id is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.ResourceManagement.ResourceLocations;
using Xunit;

public class DownLoadPathTransformTests
{
    /// <summary>
    /// Carries only an InternalId; the other members return fixed empty values.
    /// </summary>
    class Location : IResourceLocation
    {
        public string InternalId { get; set; }
        public string PrimaryKey => InternalId;
        public IList<IResourceLocation> Dependencies => new List<IResourceLocation>();
        public object Data => null;
        public Type ResourceType => typeof(object);
    }

    const string Remote = "https://cdn.example.com:8443/bundles/up_a.bundle?v=2";

    [Fact]
    public void OutOfTestMode_TheShippedSettingsLeaveTheLocationAsItIs()
    {
        Assert.StartsWith("http://127.0.0.1:", ConfigSetting.GetOrCreateSettings().ServerAddress);
        Assert.Equal(Remote, DownLoadPathTransform.MyCustomTransform(new Location { InternalId = Remote }));
    }

    [Fact]
    public void InTestMode_TheHostOfAnAbsoluteIdIsSwappedAndARelativeIdKept()
    {
        var shipped = Application.dataPath;
        var assets = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(assets, "Resources"));
        File.WriteAllText(Path.Combine(assets, "Resources", "ConfigSetting.json"), "{\"Test\":true,\"AddressablesDownLoadAddress\":\"http://127.0.0.1:9000\"}");
        // Pointing dataPath at the temporary folder makes the written JSON the settings read;
        // finally restores it so later tests see the shipped settings.
        Application.dataPath = assets;
        try
        {
            // Only scheme, host and port change; the path and the query survive.
            Assert.Equal("http://127.0.0.1:9000/bundles/up_a.bundle?v=2", DownLoadPathTransform.MyCustomTransform(new Location { InternalId = Remote }));
            Assert.Equal("bundles/up_a.bundle", DownLoadPathTransform.MyCustomTransform(new Location { InternalId = "bundles/up_a.bundle" }));
        }
        finally
        {
            Application.dataPath = shipped;
            Directory.Delete(assets, true);
        }
    }
}
