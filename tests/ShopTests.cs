/*
 * Drives the shop features end to end through the designer's UI and through direct calls on
 * UserData and the upload panel, then checks the state, tips and files that result. Tests that
 * reach the network call Servers.Ensure first, while the validation test and the update-times test
 * run without it. Done is the shared way to finish an async call: it hands the task to Player and
 * waits before reading the result. The update-times test swaps the configured server address for a
 * local HttpListener and restores it in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Designer;

/// <summary>The shop jobs against the editor server and S3 stand-ins (log in, upload, files, download), then their rules.</summary>
public class ShopTests
{
    /// <summary>
    /// Both prefixes end in '/', so child names are appended directly, and TrimEnd('/') gives the
    /// panel root itself.
    /// </summary>
    const string Panel = "Canvas/UploadPanel/Root/", Chooser = "Canvas/ChooseClothingPanel/Root/";

    static UIUploadPanel Upload => UIPopBase<UIUploadPanel>.Instance;

    /// <summary>
    /// Result after the wait rethrows a faulted task's error as an AggregateException, so a failed
    /// call fails the test here.
    /// </summary>
    static T Done<T>(Task<T> task)
    {
        Player.Track(task);
        Player.Wait();
        return task.Result;
    }

    /// <summary>Exports a top as a GLB with its cover PNG beside it, as the export panel does; its path.</summary>
    static string Export(string resource, string name)
    {
        // ExportGLB must report true, and the cover PNG goes into the same folder under the same
        // name, so the returned .glb path has its cover beside it.
        var info = Utils.GetClothesInfoByResourceName(resource);
        Assert.True(Done(SaveManager.Instance.ExportGLB(info, name, Common.Instance.GlbCoverRT)));
        var folder = Path.Combine(Common.ExportRootPath, "UserResources", "Top", info.DirectoryForGLB);
        Assert.True(SaveManager.Instance.ExportCover(Common.Instance.GlbCoverRT, folder, name));
        return Path.Combine(folder, name + ".glb");
    }

    [Fact]
    public void Login_ShowsTheUserForAListedKeyTipsOtherwiseAndLogsOut()
    {
        Servers.Ensure();
        Start();
        // isLogin is static, so it is cleared to start logged out whatever ran earlier.
        UserData.isLogin = false;
        Run("click Canvas/User/Login");
        Run("click Canvas/LoginPanel/Root/Yes");
        // With the key left empty, the panel shows the local InvalidKey tip.
        Assert.Equal(Language.GetTips("InvalidKey"), Text("Canvas/LoginPanel/Root/Tips"));
        Run("type Canvas/LoginPanel/Root/Key nobody-key-0000");
        Run("click Canvas/LoginPanel/Root/Yes");
        // An unlisted key shows the server's refusal; only the word "key" is checked.
        Assert.Contains("key", Text("Canvas/LoginPanel/Root/Tips"));
        Assert.False(UserData.isLogin);

        // A listed key closes the panel and loads Alice's name, a 64-pixel head icon and her
        // avatars.
        Run("type Canvas/LoginPanel/Root/Key alice-key-0001");
        Run("click Canvas/LoginPanel/Root/Yes");
        Assert.False(Active("Canvas/LoginPanel/Root"));
        Assert.Equal("Alice", Text("Canvas/User/HeadIcon/Name"));
        Assert.Equal(64, UserData.Instance.headIconTex.width);
        Assert.Contains(UserData.Instance.avatars, a => a.name == "Spring Set");

        Run("click Canvas/User/HeadIcon/LogOut");
        Run("click Canvas/User/LogOutConfirm/Confirm");
        Assert.True(Active("Canvas/User/Login") && !Active("Canvas/User/HeadIcon"));
        Assert.False(UserData.isLogin);
    }

    [Fact]
    public void Login_TakesAMissingUpdateTimesAsZeroAndKeepsTheAvatarsOnANullList()
    {
        Start();
        // The private static configSetting is read by reflection; for a static field the instance
        // argument is ignored.
        var setting = (ConfigSetting)typeof(UserData).GetField("configSetting", BindingFlags.NonPublic | BindingFlags.Static).GetValue(UserData.Instance);
        // Binding a TcpListener to port 0 gets a free port, which the HttpListener then takes
        // after the probe stops.
        var (address, server, probe) = (setting.ServerAddress, new HttpListener(), new TcpListener(IPAddress.Loopback, 0));
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        server.Prefixes.Add(url + "/");
        server.Start();
        Task.Run(async () =>
        {
            // Every request is answered: a path ending in "info" gets user N with a head image
            // served by this listener, and any other path gets data null.
            for (var c = await server.GetContextAsync(); ; c = await server.GetContextAsync())
                c.Response.Close(Encoding.UTF8.GetBytes(c.Request.Url.AbsolutePath.EndsWith("info") ? "{\"code\":0,\"data\":{\"name\":\"N\",\"head_img\":\"" + url + "/h\"}}" : "{\"code\":0,\"data\":null}"), false);
        });
        try
        {
            setting.ServerAddress = url;
            UserData.Instance.avatars = new List<AvatarInfo> { new AvatarInfo { name = "kept" } };
            Assert.True(Done(UserData.Instance.Login("any-key")));
            // The info reply has no update-times field, so lastUploadTimes reads 0, and the null
            // avatar list leaves the existing "kept" entry in place.
            Assert.Equal((0, "kept"), (UserData.Instance.lastUploadTimes, UserData.Instance.avatars.Single().name));
        }
        finally
        {
            (setting.ServerAddress, UserData.isLogin) = (address, false);
            // Closing the listener makes the pending GetContextAsync fail, which ends the
            // answering loop.
            server.Close();
        }
    }

    [Fact]
    public void Upload_LogsInChoosesGlbsThenSavesTheAvatarFilesAndCoverWhichListAndDownload()
    {
        Servers.Ensure();
        Start();
        UserData.isLogin = false;
        var female = Export("CT_Hoodie_F_02", "shopF");
        var male = Export("CT_Hoodie_M_01", "shopM");
        Run("click Canvas/TopBar/Upload");
        // Uploading while logged out first asks the user to log in; Yes opens the login panel.
        Assert.Equal("Please log in to upload to the shop", Text("Canvas/UploadPopPanel/Root/Tips"));
        Run("click Canvas/UploadPopPanel/Root/Yes");
        Run("type Canvas/LoginPanel/Root/Key alice-key-0001");
        Run("click Canvas/LoginPanel/Root/Yes");
        // After login the panel is open, but Upload stays disabled until GLBs are chosen.
        Assert.True(Active(Panel.TrimEnd('/')) && !Interactable(Panel + "Upload"));
        // A slot lists the exported GLBs of its style and sex (Item0 cartoon female, Item1 cartoon
        // male), and of the first filled slot's SameStyle.
        Action<int> choose = slot =>
        {
            Run("click " + Panel + "Items/Item" + slot + "/Select");
            // The first entry in the chooser's content list is picked.
            Run("click " + Chooser + "Content/#0");
            Run("click " + Chooser + "Confirm");
        };
        choose(0);
        choose(1);
        var items = Upload.items;
        // The first chosen item becomes the avatar cover automatically.
        Assert.Equal((female, male, true), (items[0].GLBPath, items[1].GLBPath, items[0].UseAsAvatarCover));
        Run("click " + Panel + "Items/Item1/Info/SetCover");
        Assert.True(items[1].UseAsAvatarCover && !items[0].UseAsAvatarCover);
        Run("click " + Panel + "Items/Item1/Info/Delete");
        // Deleting the cover item hands the cover back to item 0, empties the slot's path and
        // shows item 0's cover on the panel.
        Assert.Equal((true, "", items[0].cover.texture), (items[0].UseAsAvatarCover, items[1].GLBPath, Upload.cover.texture));
        choose(1);

        Run("type " + Panel + "Name ShopSet");
        Run("click " + Panel + "Upload");
        Assert.Equal((Language.GetTips("SuccessUpload"), false), (Text("Canvas/PopPanel/Root/Title"), Active(Panel.TrimEnd('/'))));
        // The rate text carries a leading space.
        Assert.Equal(" 100%", Text("Canvas/UploadRatePanel/Root/Rate"));
        var guid = UserData.Instance.avatars.Single(a => a.name == "ShopSet").guid;
        var cover = new Texture2D(2, 2);
        // The 2×2 texture is resized by LoadImage to the PNG's own size, which must match the web
        // cover texture.
        Assert.True(cover.LoadImage(Done(new HttpClient().GetByteArrayAsync("http://127.0.0.1:5080/cover/" + guid + ".png"))));
        Assert.Equal(Common.Instance.WebCoverRT.width, cover.width);

        Run("click Canvas/DevTools/GetFiles");
        // Both GLBs are listed, the female one typed girl and the male one typed boy; sorting
        // makes the order fixed.
        Assert.Equal(new[] { "shopF.glb girl", "shopM.glb boy" }, UserData.Instance.files.Select(f => f.file_name + " " + f.file_type).OrderBy(f => f));
        Run("click Canvas/DevTools/DownloadS3");
        // The downloaded Write.glb must be byte-for-byte the male export.
        Assert.Equal(File.ReadAllBytes(male), File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "Write.glb")));
    }

    [Fact]
    public void Upload_RefusedCredentialsTipTheServersMessageAndDeleteTheNewAvatar()
    {
        Servers.Ensure();
        Start();
        // Bob logs in directly, and the item and cover are set in code, skipping the chooser.
        Assert.True(Done(UserData.Instance.Login("bob-key-0002")));
        Run("click Canvas/TopBar/Upload");
        Upload.items[0].SetGlbInfo(Export("CT_Hoodie_F_02", "bob"), Utils.GetClothesInfoByResourceName("CT_Hoodie_F_02"));
        Upload.SetAsGlbCover(Upload.items[0]);
        Run("type " + Panel + "Name BobSet");
        Upload.Upload();
        Player.Wait();
        // The tip is the server's refusal text verbatim, including its CRLF.
        Assert.Equal("You have no uploads left.\r\n", FilesTests.LastTip());
        Assert.True(Active(Panel.TrimEnd('/')));
        Assert.DoesNotContain(UserData.Instance.avatars, a => a.name == "BobSet");
    }

    [Fact]
    public void S3Upload_SendsA11MiBFileInThree5MiBPartsWithProgressToItsFullLength()
    {
        Servers.Ensure();
        Start();
        Assert.True(Done(UserData.Instance.Login("alice-key-0001")));
        var credentials = Done(UserData.Instance.CheckS3Credentials(UserData.Instance.avatars.Find(a => a.name == "Spring Set").guid)).s3Credentials;
        // 11 << 20 is 11,534,336 bytes; the fixed seed gives the same content every run.
        var bytes = new byte[11 << 20];
        new System.Random(11).NextBytes(bytes);
        var file = Path.Combine(Application.persistentDataPath, "big.glb");
        File.WriteAllBytes(file, bytes);
        var progress = new ConcurrentQueue<(long total, long current)>();
        Assert.True(Done(UserData.Instance.UploadFileToS3Async(file, credentials, (total, current) => progress.Enqueue((total, current)), null)).success);
        // (current − 1) / 5 MiB maps progress to a part index: 1 to 5,242,880 gives 0, up to
        // 10,485,760 gives 1, up to 11,534,336 gives 2, so progress was reported inside all three
        // parts.
        Assert.Equal(new long[] { 0, 1, 2 }, progress.Select(p => (p.current - 1) / (5 << 20)).Distinct().OrderBy(n => n));
        // Progress must reach the full length, and every report carries that same total.
        Assert.Equal((bytes.LongLength, bytes.LongLength), (progress.Max(p => p.current), progress.Select(p => p.total).Distinct().Single()));

        var client = new AmazonS3Client(new SessionAWSCredentials(credentials.accessKey, credentials.secret, credentials.token), Amazon.RegionEndpoint.USEast1);
        var back = new MemoryStream();
        // The object is read back with the issued credentials under the credentials' dir.
        Done(client.GetObjectAsync(credentials.bucket, credentials.dir + "/big.glb")).ResponseStream.CopyTo(back);
        Assert.Equal(bytes, back.ToArray());
    }

    [Fact]
    public void Upload_ChecksNameCoverPathsStylesAndDuplicatesEachWithItsTip()
    {
        Start();
        // No server is needed, because each check here fails before anything is sent.
        UIPopBase<UIUploadPanel>.Instance.Show();
        var items = Upload.items;
        var hoodie = Utils.GetClothesInfoByResourceName("CT_Hoodie_F_02");
        var glb = Export(hoodie.ResourceName, "a");
        items[0].SetGlbInfo(glb, hoodie);
        Func<string> upload = () =>
        {
            Upload.Upload();
            Player.Wait();
            // The rate panel never opening shows that the upload stopped at validation.
            Assert.False(Active("Canvas/UploadRatePanel/Root"));
            return FilesTests.LastTip();
        };
        Assert.Equal(Language.GetTips("NameEmpty"), upload());
        Run("type " + Panel + "Name checks");
        // With a name but no cover chosen, the PNG check fails and its error marker shows.
        Assert.Equal(Language.GetTips("ErrorPng"), upload());
        Assert.True(Active(Panel + "CoverPathError"));

        Upload.SetAsGlbCover(items[0]);
        // "a.gone.glb" does not exist and "a.png" is the cover rather than a GLB, so both slots
        // turn red while the valid one stays white.
        items[1].SetGlbInfo(Path.ChangeExtension(glb, "gone.glb"), Utils.GetClothesInfoByResourceName("CT_Hoodie_M_01"));
        items[2].SetGlbInfo(Path.ChangeExtension(glb, "png"), Utils.GetClothesInfoByResourceName("CT_Hoodie_F_01"));
        Assert.Equal(Language.GetTips("ErrorGlb"), upload());
        Assert.Equal((Color.white, Color.red, Color.red), (items[0].glbName.color, items[1].glbName.color, items[2].glbName.color));

        items[1].SetGlbInfo(Export("CT_Hoodie_M_01", "m"), Utils.GetClothesInfoByResourceName("CT_Hoodie_M_01"));
        items[2].SetGlbInfo(Export("CT_SailorTop_F_01", "s"), Utils.GetClothesInfoByResourceName("CT_SailorTop_F_01"));
        // A sailor top of another style fails the style check; the repaired male slot returns to
        // white.
        Assert.Equal(Language.GetTips("ErrorPrompt"), upload());
        Assert.Equal(Color.white, items[1].glbName.color);
        // Reusing item 0's GLB and clothes gives a duplicate, which gets the same tip and leaves
        // the panel open.
        items[2].SetGlbInfo(glb, hoodie);
        Assert.Equal(Language.GetTips("ErrorPrompt"), upload());
        Assert.True(Active(Panel.TrimEnd('/')));
    }
}
