/*
 * Runs xUnit checks on the Utils helpers: MD5 hex formatting and file hashing, parsing
 * comma-separated numbers, and placing a design resolution on a screen.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class UtilsTests
{
    [Fact]
    public void FormatMD5_GivesLowercaseHexWithoutDashes()
    {
        Assert.Equal("ab01ff", Utils.FormatMD5(new byte[] { 0xAB, 0x01, 0xFF }));
    }

    [Fact]
    public void BuildFileMd5_HashesTheFileAndGivesNullForAMissingFile()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, "abc");
        // The expected value is the standard MD5 digest of "abc".
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.BuildFileMd5(path));
        File.Delete(path);
        // The deleted path serves as the missing-file case.
        Assert.Null(Utils.BuildFileMd5(path));
    }

    [Fact]
    public void StringToArrays_SkipEntriesThatDoNotParse()
    {
        // The empty entry and "x" are both dropped.
        Utils.StringToIntArray("3,,x,4", out int[] ints);
        Assert.Equal(new[] { 3, 4 }, ints);
        Utils.StringToFloatArray("1.5,x,2", out float[] floats);
        Assert.Equal(new[] { 1.5f, 2f }, floats);
        // Null input gives an empty array, not null.
        Utils.StringToIntArray(null, out ints);
        Assert.Empty(ints);
    }

    [Fact]
    public void WindowRect_CentresTheDesignOnALargerScreen()
    {
        var rect = Utils.WindowRect(1280, 720, new Vector2Int(1920, 1080));
        // The offsets are (1920 - 1280) / 2 = 320 and (1080 - 720) / 2 = 180.
        Assert.Equal((320, 180, 1600, 900), (rect.left, rect.top, rect.right, rect.bottom));
    }

    [Fact]
    public void WindowRect_ShrinksToTheLimitingSideOfASmallerScreen()
    {
        var byWidth = Utils.WindowRect(1920, 1080, new Vector2Int(1280, 1024));
        // The asserted 791 by 444 box keeps the design's 16:9 ratio.
        Assert.Equal((244, 290, 1035, 734), (byWidth.left, byWidth.top, byWidth.right, byWidth.bottom));
        var byHeight = Utils.WindowRect(1920, 1080, new Vector2Int(3000, 1000));
        // The 1098 by 618 size is also 16:9.
        Assert.Equal(618, byHeight.bottom - byHeight.top);
        Assert.Equal(1098, byHeight.right - byHeight.left);
    }
}
