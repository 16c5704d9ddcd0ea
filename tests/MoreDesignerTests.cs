/*
 * Drives the designer scene and the samples scene through the statically imported Designer
 * helpers. The tests cover quitting, tips, label fitting, buttons, dragging, cameras, bundle
 * caching, the sample tools and the virtual camera stack. Each test starts its own scene. Quitting
 * is observed through a static flag that Application.quitting sets, so each test clears it before
 * acting. Output is checked by searching the shared Log text, so the order of logged lines matters
 * wherever a test reads them in sequence.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Host;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Designer;

/// <summary>The designer's other jobs, tools and samples through the host, and the rules they rest on.</summary>
public class MoreDesignerTests
{
    /// <summary>
    /// Scene paths of the quit button and of the save panel that edit mode opens before quitting.
    /// </summary>
    const string Quit = "Canvas/WinTools/Quit", Save = "Canvas/SaveXMLPanel/Root";
    static bool quit;

    /// <summary>
    /// The handler is attached once per test run, from the static constructor, and only ever sets
    /// the flag to true.
    /// </summary>
    static MoreDesignerTests() => Application.quitting += () => quit = true;

    static bool Logged(string text) => Log.ToString().Contains(text);

    /// <summary>Starts the samples scene on Assets linked two folders down in a temporary folder:
    /// PngToGLB writes into Clothes/ two levels above Assets' parent. Returns that folder.</summary>
    static string StartSamples()
    {
        // With the temporary folder as T, dataPath becomes T/a/b/Assets, a link to the shipped
        // Assets. Assets' parent is T/a/b, and two levels above that is T, so the returned folder
        // is T/Clothes.
        var shipped = Application.dataPath;
        var top = Path.Combine(Path.GetTempPath(), "designer-tests", Path.GetRandomFileName());
        Application.dataPath = Path.Combine(top, "a", "b", "Assets");
        // Only the parent folder is created, because the symbolic link itself must take the Assets
        // name.
        Directory.CreateDirectory(Path.GetDirectoryName(Application.dataPath));
        Directory.CreateSymbolicLink(Application.dataPath, shipped);
        try
        {
            Start(SamplesScene.Build);
        }
        finally
        {
            // dataPath goes back to the shipped folder as soon as Start returns, so later paths
            // built under Application.dataPath use the original folder, which holds the same files
            // as the link.
            Application.dataPath = shipped;
        }
        return Path.Combine(top, "Clothes");
    }

    [Fact]
    public void Quit_InPreview_GoesThrough_ButARightClickDoesNothing()
    {
        Start();
        quit = false;
        // A right click sent straight to the component must leave the flag false; only the click
        // issued through Run quits.
        Get<MyButton>(Quit).OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Right });
        Assert.False(quit);
        Run("click " + Quit);
        Assert.True(quit);
    }

    [Theory]
    [InlineData("Cancel")]
    [InlineData("No")]
    [InlineData("Yes")]
    public void Quit_InEditMode_SavesAndQuits_QuitsWithoutSaving_OrStays(string answer)
    {
        EnterEdit();
        quit = false;
        // In edit mode the first quit only opens the save panel, and quitting waits on the answer.
        Run("quit");
        Assert.Equal((true, false), (Active(Save), quit));
        Run($"type {Save}/Name before-quit");
        Run($"click {Save}/{answer}");
        // Whatever the answer, the panel closes. No and Yes both quit, and only Yes writes
        // before-quit.xml to the export archive folder.
        Assert.Equal((answer != "Cancel", answer == "Yes", false), (quit, File.Exists(Path.Combine(Common.ExportArchivePath, "before-quit.xml")), Active(Save)));
        // Once the quit went through, another goes straight on.
        Run("quit");
        Assert.Equal(answer == "Cancel", Active(Save));
    }

    [Fact]
    public void Tips_RiseAndClose_OneAtATime_1point2SecondsApart()
    {
        Start();
        UITips.Instance.Show("one");
        UITips.Instance.Show("two");
        Assert.Equal("one", Tip());
        var clock = Stopwatch.StartNew();
        var root = Find("Canvas/Tips/Root");
        // Thirty frames in, the panel has risen to between 45 and 60 units; thirty-one frames
        // later it is hidden.
        Player.Frames(30);
        Assert.InRange(root.transform.localPosition.y, 45f, 60f);
        Player.Frames(31);
        Assert.False(root.activeSelf);
        // Stepping one frame at a time until the text changes finds when the queued tip appears,
        // and by then more than 1.1 seconds of wall-clock time must have passed.
        while (UITips.Instance.tips.text == "one")
        {
            Player.Frame();
        }
        Assert.True(clock.Elapsed.TotalSeconds > 1.1);
        Assert.Equal(("two", true), (UITips.Instance.tips.text, root.activeSelf));
        // The second tip starts near y 0 again, not where the first tip ended.
        Assert.InRange(root.transform.localPosition.y, 0f, 5f);
    }

    [Fact]
    public void TextSetter_TakesTheEnglishText_CutWithAnEllipsisToItsRect()
    {
        Start();
        var label = SceneKit.Label(Find("Canvas").transform, "", 120f, 40f);
        // The label stays inactive while the component is added and its key set, so whatever
        // TextSetter does on becoming active runs with the key already in place.
        label.gameObject.SetActive(false);
        label.gameObject.AddComponent<TextSetter>().key = "SameNameResource";
        label.gameObject.SetActive(true);
        Assert.True(label.preferredWidth <= 120f);
        // The expected text is rebuilt from the label's own length. If the label shows 20
        // characters, they must be the tip's first 17 followed by three dots.
        Assert.Equal(Language.GetTips("SameNameResource").Substring(0, label.text.Length - 3) + "...", label.text);
    }

    [Fact]
    public void EnableButtonAfter_SwapButton_Drag_Cameras_Alpha_Launch_ReadMe()
    {
        Start();
        var edit = Get<Button>("Canvas/MenuTwo/Edit");
        // The button is disabled at once and enabled again only after the player's pending work
        // has run.
        Get<EnableButtonAfter>("Canvas/MenuTwo/Edit").EnableBtnAfter();
        Assert.False(edit.interactable);
        Player.Wait();
        Assert.True(edit.interactable);

        var swap = Get<MyButton>(Quit);
        Run($"pointer enter {Quit} {At(Quit)}");
        // Entering shows the highlighted sprite and leaving shows the disabled one, both read from
        // the button's own sprite state.
        Assert.Equal(swap.m_SpriteState.highlightedSprite, swap.target.sprite);
        Run($"pointer exit {Quit} {At(Quit)}");
        Assert.Equal(swap.m_SpriteState.disabledSprite, swap.target.sprite);

        // 100 pixels to the left after the drag began turn the models 100 degrees; the direction follows
        // the drag and is zero after waitTime without a change.
        var model = Find("Models/Root/Preview").transform.GetChild(0);
        var drag = Get<Drag>("Canvas/ModelView");
        float y = model.localEulerAngles.y;
        Run("pointer down Canvas/ModelView 960 540");
        Run("pointer drag Canvas/ModelView 950 540");
        Run("pointer drag Canvas/ModelView 850 540");
        Assert.Equal((y + 100f) % 360f, model.localEulerAngles.y, 3);
        Assert.Equal(Vector2.left, drag.MoveDirection);
        // Moving back to 900 is 50 pixels to the right, which undoes 50 of the 100 degrees and
        // flips the direction to right.
        Run("pointer drag Canvas/ModelView 900 540");
        Assert.Equal((y + 50f) % 360f, model.localEulerAngles.y, 3);
        Assert.Equal(Vector2.right, drag.MoveDirection);
        // The frame count is waitTime times 60; after that many frames with no drag, the direction
        // reads zero.
        Player.Frames((int)(drag.waitTime * 60));
        Assert.Equal(Vector2.zero, drag.MoveDirection);

        // The preview camera of the clothes by name, and the screenshot camera placed for them.
        var info = Find("UIManager").GetComponent<UIManager>().CurrentStyle.Default.CurrentSelectVersion;
        Assert.True(Active("VirtualCameras/" + info.VCPreview));
        Assert.Equal(info.Position, Find("ScreenshotCamera").transform.position);

        Run("click Canvas/DevTools/LoadAlpha");
        Assert.Equal("alpha_bg", Get<Image>("Canvas/DevTools/AlphaImage").sprite.name);
        // Launch was logged during start. Printing Export logs the same shape with its own point
        // name.
        Assert.True(Logged("AnalysePoint {AnalysePoint=Launch, Version=3.2.0}"));
        Analyser.PrintPoint(Analyser.AnalysePoint.Export);
        Assert.True(Logged("AnalysePoint {AnalysePoint=Export, Version=3.2.0}"));

        UIPopReadMePanel.Instance.Show();
        // Showing the read-me panel counts one open pop-up in Common, and closing it brings the
        // count back to zero.
        Assert.Equal((true, 1), (Active("Canvas/ReadMePanel/Root"), Common.Instance.PopPanelNumber));
        Run("click Canvas/ReadMePanel/Root/Close");
        Assert.Equal((false, 0), (Active("Canvas/ReadMePanel/Root"), Common.Instance.PopPanelNumber));
    }

    [Fact]
    public void Utils_BundleChecks_BeforeAndAfterADownload_AndACatalogUpdate()
    {
        (bool, bool) Cached(string key) => (Utils.DependenceAssetBundleIsDownLoad(key), Utils.DependenceAssetBundleSomeVersionIsDownLoad(key));
        Start();
        Assert.Equal((true, false), (Utils.AddressablesHasKey("CT_Hoodie_F_01"), Utils.AddressablesHasKey("NoSuchKey")));
        // Cached gives the pair (this version of the key's bundle is cached, some version of it is
        // cached).
        Assert.Equal((false, false), Cached("CT_Hoodie_F_01"));
        Player.Track(Addressables.DownloadDependenciesAsync("CT_Hoodie_F_01", true).Task);
        Player.Wait();
        Assert.Equal((true, true), Cached("CT_Hoodie_F_01"));
        var update = Utils.CheckAndUpdateCatalog();
        Player.Wait();
        // The first catalog check finds an update and returns true; the second, with nothing new,
        // returns false.
        Assert.True(update.Result);
        // The remote catalog changed the config bundle: another version of it is cached, not this one.
        Assert.Equal((false, true), Cached("3.2.0"));
        update = Utils.CheckAndUpdateCatalog();
        Player.Wait();
        Assert.False(update.Result);
        // Looking up by resource name gives the clothes' info, Male for this hoodie, and null for
        // a name with no entry.
        Assert.Equal((Sex.Male, null), (Utils.GetClothesInfoByResourceName("CT_Hoodie_M_01").Sex, Utils.GetClothesInfoByResourceName("NoSuch")));
    }

    [Fact]
    public void Samples_Viewer_Demo_FileOpen_PngToGLB()
    {
        var clothes = StartSamples();
        Assert.True(Logged("name:3.2.0  type:UnityEngine.TextAsset") && Logged("Complete!"));
        // PngToGLB: a GLB of the model with its config, the spring bones of a _B model, and a cover.
        foreach (var (name, springBones) in new[] { ("CT_Hoodie_F_01", false), ("CT_SailorTop_F_01", true) })
        {
            var glb = Path.Combine(clothes, name, name + ".glb");
            // The GLB is read as text only so that names inside its embedded JSON can be searched
            // for.
            var json = File.ReadAllText(glb);
            Assert.True(Logged("outpath:") && File.Exists(Path.ChangeExtension(glb, "png")));
            // Each tuple is (clothes name from the path, sex from the config, whether the body
            // mesh is named in the GLB, whether the spring bone extension is present); only the
            // sailor top carries that extension.
            Assert.Equal((name, "girl", true, springBones), (Utils.GetClothesName2(glb), Utils.GetSexFromConfigJson(glb), json.Contains(name + "_Body"), json.Contains("\"" + DIYSpringBoneInfosExtensionFactory.Extension_Name + "\"")));
        }
        var viewer = Get<AssetBundleViewer>("Canvas/Viewer");
        // Binding a listener to port 0 lets the system pick a free port. The listener is stopped
        // at once so the HTTP listener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using (var server = new HttpListener())
        {
            server.Prefixes.Add(url);
            server.Start();
            // The server answers one request with the bytes of the viewer's own bundle file and
            // then closes the response.
            server.GetContextAsync().ContinueWith(t => t.Result.Response.Close(File.ReadAllBytes(viewer.filePath), false));
            Run($"type Canvas/Viewer/Url {url}config.bundle");
            Run("submit Canvas/Viewer/Url");
            Run("click Canvas/Viewer/FromWeb");
        }
        Assert.True(Logged("UnityEngine.TextAsset:3.2.0") && Logged("count:2"));
        Run("click Canvas/Viewer/CheckCache");
        Run("click Canvas/Demo/TestCache");
        Run("click Canvas/Viewer/CheckCache");
        // CheckCache, TestCache's two checks before and after its load, CheckCache: the config bundle comes.
        Assert.EndsWith("FFFTTT", string.Concat(Log.ToString().Split('\n').Where(l => l.EndsWith("False") || l.EndsWith("True")).Select(l => l[^4] == 'T' ? "T" : "F")));

        Run("click Canvas/Demo/CheckUpdate");
        // After the update check, the demo's first three objects are shown and the fourth stays
        // hidden.
        Assert.Equal(new[] { true, true, true, false }, Get<AddressablesDemo>("Canvas/Demo").gameObjects.Select(g => g.activeSelf));
        Run("click Canvas/Demo/Show2");
        Assert.Contains("1001,1002,1003", Text("Canvas/Demo/Text"));

        var alpha = Path.Combine(Application.dataPath, "Resources", "alpha.png");
        var config = Path.Combine(Application.dataPath, "ServerData", "Data", "UCGConfig.txt");
        // Each pick chooses the file or files that the following Open click reads; opening the
        // same text twice gives it concatenated.
        Run($"pick {alpha}");
        Run("click Canvas/Files/OpenImage");
        Run($"pick {config}");
        Run("click Canvas/Files/OpenText");
        Run($"pick {config} {config}");
        Run("click Canvas/Files/OpenTexts");
        var text = File.ReadAllText(config);
        Assert.Equal(FileLoader.Instance.LoadTexture2D(alpha).width, Get<RawImage>("Canvas/Files/OpenImage/Output").texture.width);
        Assert.Equal((text, text + text), (Text("Canvas/Files/Text"), Text("Canvas/Files/Texts")));
        // Single requires the Resources folder to hold exactly one Texture2D, and its width must
        // match what ResourcesLoader loads for alpha.png.
        Assert.Equal(ResourcesLoader.Instance.LoadTexture2D("alpha.png").width, Resources.LoadAll<Texture2D>("").Single().width);
    }

    [Fact]
    public void VirtualCamera_ShowsByName_StackShowsAndHidesTheTopOnly_AndTakesTargets()
    {
        StartSamples();
        // Concatenates the names of the active cameras in child order, so each expected string
        // lists exactly which cameras are shown.
        string Shown() => string.Concat(Children("VirtualCameras").Select(n => Active("VirtualCameras/" + n) ? n : ""));
        Run("click Canvas/Cameras/Side");
        Assert.Equal("VcSide", Shown());
        Run("click Canvas/Cameras/PushNew");
        Run("click Canvas/Cameras/PushEdit");
        Assert.Equal("VcNewVcEditVcSide", Shown());
        Run("click Canvas/Cameras/HideNew");
        // HideNew does nothing while VcEdit sits above VcNew on the stack, because only the top
        // can hide.
        Assert.Equal("VcNewVcEditVcSide", Shown());
        Run("click Canvas/Cameras/HideEdit");
        Assert.Equal("VcNewVcSide", Shown());
        Run("click Canvas/Cameras/HideNew");
        Assert.Equal("VcSide", Shown());
        Assert.Null(VirtualCamera.Instance.ShowVirtualCamera("NoSuch", true));
        Run("click Canvas/Cameras/Target");
        Assert.True(Logged("VcNew looks at Target, follows Target"));
    }
}
