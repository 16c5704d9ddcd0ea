/*
 * Checks how the loader groups clothes into styles, using a small catalog written to a temporary
 * Assets folder, and checks the tip lookup's fallback for an unknown key. The first test swaps
 * Application.dataPath, the console writer and the current culture, then runs the asynchronous
 * collection under the player. A finally block restores all three so later tests see the
 * originals.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class LoaderManagerTests
{
    /// <summary>
    /// Clothes 1 and 2 are female and 3 to 5 are male, all with SameStyle 7. Clothes 4 and 5 have
    /// StyleType 2, and 5 differs from 4 in both Name and Tag.
    /// </summary>
    const string Clothes = @"[
 {""ID"":1,""Name"":""Tee(F)"",""Tag"":1,""Sex"":0,""SameStyle"":7,""StyleType"":1,""Position"":""0,1.5,0"",""Rotation"":""0,0,0""},
 {""ID"":2,""Name"":""Tee(F)"",""Tag"":1,""Sex"":0,""SameStyle"":7,""StyleType"":1,""Position"":""0,0,0"",""Rotation"":""0,0,0""},
 {""ID"":3,""Name"":""Tee(M)"",""Tag"":1,""Sex"":1,""SameStyle"":7,""StyleType"":1,""Position"":""0,0,0"",""Rotation"":""0,0,0""},
 {""ID"":4,""Name"":""Tee(M)"",""Tag"":1,""Sex"":1,""SameStyle"":7,""StyleType"":2,""Position"":""0,0,0"",""Rotation"":""0,0,0""},
 {""ID"":5,""Name"":""Cap(M)"",""Tag"":2,""Sex"":1,""SameStyle"":7,""StyleType"":2,""Position"":""0,0,0"",""Rotation"":""0,0,0""}]";

    /// <summary>
    /// Style 10 pairs clothes 1 and 2 as two versions, style 11 holds clothes 3 alone, and style 12
    /// groups clothes 4 and 5; style 12 is the one expected to be reported.
    /// </summary>
    const string Styles = @"[
 {""ID"":10,""Icon"":""i"",""Name"":""Tee"",""IDs"":""1,2"",""VersionName"":""V1,V2""},
 {""ID"":11,""Icon"":""i"",""Name"":""Tee"",""IDs"":""3"",""VersionName"":""V1""},
 {""ID"":12,""Icon"":""i"",""Name"":""Tee"",""IDs"":""4,5"",""VersionName"":""V1,V2""}]";

    [Fact]
    public void CollectionStyleClothesesInfo_PairsTheSexesOfASameStyleAndWarnsOnMismatchedVersions()
    {
        var assets = Path.Combine(Path.GetTempPath(), "designer-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(assets, "aa"));
        File.WriteAllText(Path.Combine(assets, "clothes.json"), Clothes);
        File.WriteAllText(Path.Combine(assets, "styles.json"), Styles);
        // The catalog maps the key DataUgcResources to the clothes file and the running
        // Application.version to the styles file, both as text assets.
        File.WriteAllText(Path.Combine(assets, "aa", "catalog.json"), "{\"Entries\":[" +
            "{\"Keys\":[\"DataUgcResources\"],\"File\":\"clothes.json\",\"Types\":[\"TextAsset\"]}," +
            "{\"Keys\":[\"" + Application.version + "\"],\"File\":\"styles.json\",\"Types\":[\"TextAsset\"]}]}");
        var shipped = Application.dataPath;
        Application.dataPath = assets;
        var log = new StringWriter();
        var output = Console.Out;
        Console.SetOut(log);
        var culture = CultureInfo.CurrentCulture;
        // German culture reads a comma as the decimal separator, so the 1.5 checked below only
        // comes out right if the position string is parsed independently of the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Player.Install();
            var task = LoaderManager.Instance.CollectionStyleClothesesInfo();
            // The collection is asynchronous, so its Result is read only after the player has run
            // its pending work.
            Player.Wait();
            var styles = task.Result;

            Assert.Equal(2, styles.Count);
            var cartoon = styles.Find(s => s.Default.StyleType == StyleType.Cartoon);
            Assert.Equal(new[] { 10, 11 }, new[] { cartoon.femaleClothes.ID, cartoon.maleClothes.ID });
            Assert.Equal(1, cartoon.femaleClothes.CurrentSelectVersionIndex);
            Assert.Equal(1.5f, cartoon.femaleClothes.Versions[0].Position.y);
            Assert.Null(styles.Find(s => s.Default.StyleType == StyleType.Western).femaleClothes);
            Assert.Contains("Found Error When Parse Config! ID:12", log.ToString());
            Assert.DoesNotContain("ID:10", log.ToString());
        }
        finally
        {
            Console.SetOut(output);
            CultureInfo.CurrentCulture = culture;
            Application.dataPath = shipped;
        }
    }

    [Fact]
    public void GetTips_GivesTheKeyItselfForAMissingKey()
    {
        Assert.Equal("NoSuchTip", Language.GetTips("NoSuchTip"));
    }
}
