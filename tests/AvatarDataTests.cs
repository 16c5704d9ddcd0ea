/*
 * Tests the avatar save data. Save builds a save JSON string, which is fed to
 * DIYArtisan.CreateAvatarData or the DIYAvatarData constructor; the tests then check the fields,
 * the part dictionaries and the id lists that come back, and one test reloads the data from its
 * ToString output. DIYAssetInfo.LoadInfo is tested on its own, reading a TextAsset. Parts are
 * keyed in the JSON by the numeric value of DIYPartType, so Body, Head and Editor hold those
 * values cast to int.
 */
using System.Collections.Generic;
using DIYAvatar;
using UnityEngine;
using Xunit;

public class AvatarDataTests
{
    static readonly int Body = (int)DIYPartType.Body;
    static readonly int Head = (int)DIYPartType.Head;
    static readonly int Editor = (int)DIYPartType.Editor;

    /// <summary>
    /// Fixes the role, height, sex, version and the three default ids, each written as "0,name".
    /// ids and body are spliced in as raw JSON text, so callers must pass valid objects, for
    /// example "{}".
    /// </summary>
    static string Save(string ids, string body = "{}") =>
        "{\"roleType\":\"boy\",\"height\":1.75,\"sex\":1,\"version\":\"2\"," +
        "\"idsDefault\":{\"" + Body + "\":\"0,body01\",\"" + Head + "\":\"0,head01\",\"" + Editor + "\":\"0,editor01\"}," +
        "\"ids\":" + ids + ",\"body\":" + body + "}";

    [Fact]
    public void CreateAvatarData_ReadsTheDataAndListsChosenThenDefaultLocalIds()
    {
        var ids = new List<string>();
        var data = DIYArtisan.CreateAvatarData(Save("{\"" + Head + "\":\"0,head02\",\"" + Body + "\":\"1,remote\"}"), ref ids);
        Assert.Equal(("boy", 1.75f, "2"), (data.RoleType, data.Height, data.Version));
        // These names come from idsDefault, not from ids: Head stays head01 even though ids chose
        // head02.
        Assert.Equal(("body01", "head01", "editor01"), (data.Body, data.Head, data.Editor));
        // The chosen head02 comes first and the defaults follow. The Body entry with prefix 1 is
        // not listed, but its default body01 is.
        Assert.Equal(new[] { "head02", "body01", "head01", "editor01" }, ids);
    }

    [Fact]
    public void GetPartInfoDic_LetsIdsWinOverBodyAndSkipsEmptyValues()
    {
        // The Body entry in ids is empty, so Body falls back to the body object's "0.3". Head's
        // ids value wins over body's "0.5".
        var data = new DIYAvatarData(Save("{\"" + Head + "\":\"0,head02\",\"" + Body + "\":\"\"}", "{\"" + Head + "\":\"0.5\",\"" + Body + "\":\"0.3\"}"));
        var parts = new Dictionary<DIYPartType, string>();
        data.GetPartInfoDic(ref parts);
        Assert.Equal("0,head02", parts[DIYPartType.Head]);
        Assert.Equal("0.3", parts[DIYPartType.Body]);
        var defaults = new Dictionary<DIYPartType, string>();
        data.GetDefaultInfoDic(ref defaults);
        Assert.Equal("0,editor01", defaults[DIYPartType.Editor]);
    }

    [Fact]
    public void SetPart_IsReadBackAndKeptInTheSavedString()
    {
        var data = new DIYAvatarData(Save("{}"));
        data.SetPart(DIYPartType.Head, "0,head03");
        Assert.Equal("0,head03", data.GetPart(DIYPartType.Head));
        // Reloading from ToString shows the change is written into the saved string, not only held
        // in memory.
        Assert.Equal("0,head03", new DIYAvatarData(data.ToString()).GetPart(DIYPartType.Head));
    }

    [Fact]
    public void AMissingDefaultId_IsLoggedAndTheDataStillBuilt()
    {
        // Only Body has a default, so the missing Head reads as "" and the missing height reads as
        // 0.
        var data = new DIYAvatarData("{\"idsDefault\":{\"" + Body + "\":\"0,body01\"}}");
        Assert.Equal("body01", data.Body);
        Assert.Equal("", data.Head);
        Assert.Equal(0f, data.Height);
        var ids = new List<string>();
        data.GetAllIds(ref ids);
        Assert.Equal(new[] { "body01" }, ids);
    }

    [Fact]
    public void LoadInfo_ReadsThePartAndTheMutexArrayWhenPresent()
    {
        var info = new DIYAssetInfo();
        info.LoadInfo(new TextAsset("{\"role\":\"girl\",\"part\":" + Head + ",\"mutex\":[" + Body + "," + Editor + "]}"));
        Assert.Equal("girl", info.RoleType);
        Assert.Equal(DIYPartType.Head, info.PartType);
        Assert.Equal(new[] { DIYPartType.Body, DIYPartType.Editor }, info.Mutexes);

        var plain = new DIYAssetInfo();
        plain.LoadInfo(new TextAsset("{\"part\":" + Body + "}"));
        // Without a mutex key Mutexes is null, not an empty array, and AddType is enum value 0.
        Assert.Null(plain.Mutexes);
        Assert.Equal((DIYAddType)0, plain.AddType);
    }
}
