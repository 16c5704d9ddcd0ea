/*
 * Tests the DIY avatar SDK: building characters from avatar JSON, swapping and clearing parts,
 * colours, body shapes, presets, emoji, bundle downloads and reference counts. Before each test,
 * the static Diy class resets the scene, the SDK singletons, the persistent data folder and the
 * log. It then builds the diy scene from the example JSON and keeps the source and a command
 * runner over it. Every Run and Create waits for the player afterwards, so asynchronous loads have
 * finished before assertions read their results. The console is redirected into Diy.Log, which
 * several tests search for expected lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DIYAvatar;
using Host;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.StandIn;
using VRM;
using Xunit;

/// <summary>
/// Starts the diy scene as the host does, on a fresh user folder and fresh SDK singletons, and runs
/// its typed commands; what the program logs is kept in Log.
/// </summary>
static class Diy
{
    /// <summary>
    /// Shared by all tests. Start clears it rather than replacing it, because the console stays
    /// pointed at this one writer.
    /// </summary>
    public static readonly StringWriter Log = new StringWriter();
    /// <summary>
    /// The example avatar lives in a host folder beside the folder that contains Assets.
    /// </summary>
    public static readonly string Example = Path.GetFullPath(Path.Combine(Application.dataPath, "..", "host", "diy-avatar.json"));
    static DiyCommands commands;

    public static DIYCharacterSource Source { get; private set; }

    public static DIYCharacter Current => DIYManager.Instance.CurrentEditorRoot.Character;

    public static void Start()
    {
        // The previous scene is unloaded and the SDK singletons purged before anything new is
        // built. A fresh persistentDataPath gives each test an empty folder, and that folder is
        // where the UnityCache checked later lives.
        Player.Install();
        Scene.Unload();
        DIYManager.Instance.PurgeInstance();
        DIYAssetLibary.Instance.PurgeInstance();
        DIYAssetBundleManager.Instance.PurgeInstance();
        DIYDebug.Level = DIYDebugLevel.Error;
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "diy-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(Application.persistentDataPath);
        Log.GetStringBuilder().Clear();
        Console.SetOut(Log);
        // The source must exist before the command runner, which is given it. Scene.Load then
        // starts the scene, and Wait lets the first character finish building.
        Source = DiyScene.Build(Json());
        commands = new DiyCommands(Log, Source);
        Scene.Load();
        Player.Wait();
    }

    public static void Run(string command)
    {
        commands.Run(command);
        Player.Wait();
    }

    /// <summary>The example avatar JSON, with an id replaced.</summary>
    public static string Json(string id = null, string by = null) => id == null ? File.ReadAllText(Example) : File.ReadAllText(Example).Replace(id, by);

    /// <summary>
    /// Only direct children whose names end in _mesh count, sorted so that lists compare regardless
    /// of creation order.
    /// </summary>
    public static string[] Meshes(DIYCharacter character) =>
        character.transform.Cast<Transform>().Select(t => t.name).Where(n => n.EndsWith("_mesh")).OrderBy(n => n).ToArray();

    public static string Value(DIYPartType part) => DIYManager.Instance.GetBodyValue(part, Current);

    public static DIYAssetsData Data(string id) => DIYAssetLibary.Instance.GetAssetsData(id);

    /// <summary>
    /// Sums the reference counts of every asset held by that id's data, so 0 means nothing uses it.
    /// </summary>
    public static int Retained(string id) => Data(id).GetAssetDic().Values.Sum(a => a.GetRefCount());

    /// <summary>DIYArtisan.CreateCharacter, checking that it calls back once.</summary>
    public static DIYCharacter Create(string json, List<float> progress = null, GameObject on = null)
    {
        var built = new List<DIYCharacter>();
        // Assert.Single fails if the callback ran twice or never. The returned character may be
        // null when creation failed.
        DIYArtisan.CreateCharacter(json, built.Add, on, p => progress?.Add(p));
        Player.Wait();
        return Assert.Single(built);
    }
}

public class SdkTests
{
    /// <summary>
    /// Mesh names of the example avatar's full build, in the sorted order Meshes returns.
    /// </summary>
    static readonly string[] Built = { "Body_mesh", "Bottom_mesh", "Hair_mesh", "Head_mesh", "Shoes_mesh", "Top_mesh" };

    [Fact]
    public void TheHostRegistersEachBundleLink_AndTheAvatarDataListsItsIds()
    {
        Diy.Start();
        var hair = Diy.Data("diy_hair_01");
        // Registered links are file URIs pointing at bundles on disk.
        Assert.True(File.Exists(new Uri(hair.Link).LocalPath));
        var ids = new List<string>();
        var avatar = DIYArtisan.CreateAvatarData(Diy.Json(), ref ids);
        Assert.Equal(("diy_body_f", "diy_head_01", "diy_editor"), (avatar.Body, avatar.Head, avatar.Editor));
        // CreateAvatarData also fills ids with every asset id in the data, in this order.
        Assert.Equal(new[] { "diy_hair_01", "diy_top_01", "diy_shoes_01", "diy_body_f", "diy_head_01", "diy_editor", "diy_bottom_01" }, ids);
    }

    [Fact]
    public void TheSourceBuildsAtStart_AndAgainWhenItsDataChanges()
    {
        Diy.Start();
        var character = Diy.Source.Character;
        // The source's character lives on the source's own object and is Ready once Start has
        // waited.
        Assert.Equal((DIYCharacterStates.Ready, Diy.Source.gameObject), (character.State, character.gameObject));
        Assert.Equal(Built, Diy.Meshes(character));
        Assert.Equal("DIY_Female", character.GetComponent<Animator>().runtimeAnimatorController.name);
        // Every transform of the character, inactive ones included, is on the scene's layer.
        Assert.All(character.GetComponentsInChildren<Transform>(true), t => Assert.Equal(DiyScene.Layer, t.gameObject.layer));

        var file = Path.Combine(Application.persistentDataPath, "changed.json");
        File.WriteAllText(file, Diy.Json("diy_hair_01", "diy_hair_02"));
        Diy.Run("avatar " + file);
        // Loading new data from a file keeps a single DIYCharacter and a single Root instead of
        // adding a second set.
        Assert.Single(Diy.Source.GetComponents<DIYCharacter>());
        Assert.Equal("0,diy_hair_02", DIYManager.Instance.GetBodyValue(DIYPartType.Hair, Diy.Source.Character));
        Assert.Single(Diy.Source.transform.Cast<Transform>(), t => t.name == "Root");

        // The male editor: the source gives the character the male animator and its trigger.
        Diy.Run("avatar " + Path.Combine(Path.GetDirectoryName(Diy.Example), "diy-avatar-m.json"));
        var animator = Diy.Source.Character.GetComponent<Animator>();
        // The male file switches the sex and the animator, and Wave is already set on the new
        // animator.
        Assert.Equal((DIYSexType.Male, "DIY_Male", true), (Diy.Source.Character.Sex, animator.runtimeAnimatorController.name, animator.GetBool("Wave")));

        // A change of the data alone replaces the character, on the source or on an object of its own.
        Diy.Source.AvatarStringData = Diy.Json();
        Player.Wait();
        Assert.Equal(Built, Diy.Meshes(Assert.Single(Diy.Source.GetComponents<DIYCharacter>())));
        // After two rebuilds with AttachCurrentGameObject off, only one DIYCharacter remains
        // anywhere under the source, inactive objects included.
        Diy.Source.AttachCurrentGameObject = false;
        Diy.Source.AvatarStringData = Diy.Json("diy_hair_01", "diy_hair_02");
        Player.Wait();
        Diy.Source.AvatarStringData = Diy.Json();
        Player.Wait();
        Assert.Single(Diy.Source.GetComponentsInChildren<DIYCharacter>(true));
    }

    [Fact]
    public void CreateCharacter_ReportsProgressOnANewObject_AndAnUnknownIdFailsAndCleansUp()
    {
        Diy.Start();
        var progress = new List<float>();
        var character = Diy.Create(Diy.Json(), progress);
        Assert.Equal("DIYCharactor", character.name);
        // Progress starts at 0.02 and ends at 1, and comparing it with its sorted copy checks that
        // it never goes down.
        Assert.Equal((0.02f, 1f), (progress.First(), progress.Last()));
        Assert.Equal(progress.OrderBy(p => p), progress);

        int roots = Scene.Roots.Count;
        // A failed build calls back with null and leaves no new root object behind.
        Assert.Null(Diy.Create(Diy.Json("diy_shoes_01", "diy_nope")));
        Assert.Equal(roots, Scene.Roots.Count);
        var given = new GameObject("Given");
        // With a given object, a failed build adds no DIYCharacter to it and leaves it active.
        Assert.Null(Diy.Create(Diy.Json("diy_editor", "diy_nope"), null, given));
        Assert.Null(given.GetComponent<DIYCharacter>());
        Assert.Null(Diy.Create(Diy.Json("diy_shoes_01", "diy_nope"), null, given));
        Assert.True(given.activeSelf);
        Assert.Contains("Unknown asset id 'diy_nope'", Diy.Log.ToString());
    }

    [Fact]
    public void ChangeAndClear_PutPartsOnWithTheirBonesAndMeshes()
    {
        Diy.Start();
        var character = Diy.Current;
        var head = character.transform.Find("Root").FindRecursive("Head");
        // The example hair's bones hang under the head bone of the body skeleton.
        Assert.Equal(head, character.transform.FindRecursive("Hair_1_F").parent);
        var spring = character.transform.Find("SpringBones").GetComponent<VRMSpringBone>();
        Assert.Equal(new[] { "Hair_1_F", "Hair_2_F" }, spring.RootBones.Select(b => b.name));
        // The hair's spring bone takes its two hair roots and collides with the head and chest
        // groups.
        Assert.Equal(new[] { "Head", "Chest" }, spring.ColliderGroups.Select(g => g.name));

        Diy.Run("change diy_hair_02");
        Assert.Equal(head, character.transform.FindRecursive("HairRoot_a").parent);
        Assert.Null(character.transform.FindRecursive("Hair_1_F"));
        // After the swap, no VRMSpringBone stays on SpringBones.
        Assert.Empty(character.transform.Find("SpringBones").GetComponents<VRMSpringBone>());
        var hair = character.transform.Find("Hair_mesh").GetComponent<SkinnedMeshRenderer>();
        // The new hair's skinned mesh is bound to the character's head bone, both as its root bone
        // and as its first bone.
        Assert.Equal((head, head), (hair.rootBone, hair.bones[0]));

        DIYManager.Instance.LoadAndProcessAsset("diy_bottom_02", character);
        Player.Wait();
        Assert.Equal("0,diy_bottom_02", Diy.Value(DIYPartType.Bottom));
        // An unknown id leaves the bottom as it was.
        DIYManager.Instance.LoadAndProcessAsset("diy_nope", character);
        Player.Wait();
        Assert.Equal("0,diy_bottom_02", Diy.Value(DIYPartType.Bottom));
        Diy.Run("clear Hair");
        Assert.DoesNotContain("Hair_mesh", Diy.Meshes(character));
        // Clearing leaves an empty value for the part.
        Assert.Equal("", Diy.Value(DIYPartType.Hair));
        Diy.Run("body HeightTrans 0.9");
        Assert.Equal("0.9", Diy.Value(DIYPartType.HeightTrans));
        // HeightTrans 0.9 scales the upper leg bone to 1.08 on y, checked to four decimals.
        Assert.Equal(1.08f, character.transform.FindRecursive("LeftUpperLeg").localScale.y, 4);
    }

    [Fact]
    public void ReadBack_GivesDataThatBuildsTheSameCharacter()
    {
        Diy.Start();
        Diy.Run("change diy_dress_01");
        Diy.Run("body IrisDistanceTrans 0.25");
        Diy.Run("colour SkinColor 102030FF 405060FF");
        var data = DIYManager.Instance.GetAvatarStringData();
        var copy = Diy.Create(data);
        // The copy is built from the data read back, and it yields the same meshes and the same
        // data again.
        Assert.Equal(Diy.Meshes(Diy.Source.Character), Diy.Meshes(copy));
        Assert.Equal(data, DIYManager.Instance.GetAvatarStringData(copy));
        Assert.Equal((DIYSexType.Female, 1.6f), (DIYManager.Instance.GetSexType(copy), copy.GetHeight()));
        // Sex, height and an untouched body value are read back from the copy itself.
        Assert.Equal("0.5", DIYManager.Instance.GetBodyValue(DIYPartType.HeightTrans, copy));
        // The data's look-at and colours hold on the head the manager put on (it is not put on again).
        var look = copy.GetComponent<VRMLookAtBoneApplyer>();
        Assert.Equal((11.5625f, 7.5f), (look.HorizontalOuter.CurveYRangeDegree, look.HorizontalInner.CurveYRangeDegree));
        Assert.Equal(("102030FF", "102030FF"), (Colour("Body_mesh", "_Color"), Colour("Head_mesh", "_Color")));
    }

    [Fact]
    public void DestroyCancelReleaseClearTimeoutAndDebugLevel()
    {
        Diy.Start();
        var cache = Path.Combine(Application.persistentDataPath, "UnityCache");
        // Start left seven __data files under UnityCache in the fresh persistent folder.
        Assert.Equal(7, Directory.GetFiles(cache, "__data", SearchOption.AllDirectories).Length);
        Diy.Run("destroy");
        Assert.Null(Diy.Source.GetComponent<DIYCharacter>());
        // Destroying removes the character component and every child of the source, and clears
        // every asset data's Info.
        Assert.Empty(Diy.Source.transform.Cast<Transform>());
        Assert.All(DIYAssetLibary.Instance.GetAllAssetsData(), d => Assert.Null(d.Info));

        int calls = 0;
        DIYArtisan.CreateCharacter(Diy.Json(), c => calls++);
        DIYArtisan.CancelAllGenerating();
        Player.Wait();
        // Cancelling right after the request means the callback never runs and no character object
        // is left. Creating again afterwards still works.
        Assert.Equal(0, calls);
        Assert.Null(Scene.Find("DIYCharactor"));
        Assert.NotNull(Diy.Create(Diy.Json()));

        DIYArtisan.ReleaseAllAssetBundles();
        Assert.All(DIYAssetLibary.Instance.GetAllAssetsData(), d => Assert.Null(d.Info));
        DIYArtisan.ClearAllPersistentFiles();
        // Clearing persistent files leaves no file anywhere in the cache folder.
        Assert.Empty(Directory.GetFiles(cache, "*", SearchOption.AllDirectories));
        DIYArtisan.SetRequestTimeout(3);
        Assert.Equal(3, DIYAssetBundleManager.Instance.Timeout);
        DIYArtisan.SetDebugLevel(DIYDebugLevel.None);
        DIYAssetBundleManager.Instance.LoadAssetData("diy_quiet", a => { });
        // With debug level None, loading this unregistered id writes nothing about it to the log.
        Assert.DoesNotContain("diy_quiet", Diy.Log.ToString());
    }

    [Fact]
    public void AWebRequest_IsAwaitedThroughUnityWebRequestAwaiter_OnThePlayerThread()
    {
        Player.Install();
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "hello");
        string text = null;
        int thread = 0;
        // Fetch is async void, so nothing here awaits it; only the player drives it to completion.
        async void Fetch()
        {
            using (var request = UnityWebRequest.Get(new Uri(file).AbsoluteUri))
            {
                await request.SendWebRequest();
                (text, thread) = (request.downloadHandler.text, Environment.CurrentManagedThreadId);
            }
        }
        Fetch();
        // The await has not resumed yet, because the request completes only when the player runs.
        Assert.Null(text);
        Player.Wait();
        // The continuation ran on the thread that called Player.Wait, which here is the test's own
        // thread.
        Assert.Equal(("hello", Environment.CurrentManagedThreadId), (text, thread));
    }

    [Fact]
    public void TheManager_CallsBackOnce_SharesOneDownloadPerLink_AndGivesNullForUnknownIdsAndFailures()
    {
        Diy.Start();
        var bundle = File.ReadAllBytes(new Uri(Diy.Data("diy_hair_02").Link).LocalPath);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        int hits = 0;
        var held = new List<TcpClient>();
        // A server of one bundle: /hair answers it, /gone is not found, /slow never answers.
        Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                // Only the first request line is read, and it alone picks the reply.
                var request = new StreamReader(client.GetStream()).ReadLine() ?? "";
                hits++;
                // Every client is kept, so the unanswered slow one stays open until the test
                // closes them all at the end.
                held.Add(client);
                if (!request.Contains("/slow"))
                {
                    var body = request.Contains("/hair") ? bundle : new byte[0];
                    // A hand-written HTTP/1.1 header with Content-Length and Connection: close,
                    // followed by the body; a 404 has an empty body.
                    client.GetStream().Write(System.Text.Encoding.ASCII.GetBytes((body.Length > 0 ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found")
                        + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n").Concat(body).ToArray());
                    client.Close();
                }
            }
        });
        var links = new Dictionary<string, string>
        {
            ["diy_hair_02"] = "http://127.0.0.1:" + port + "/hair/diy_hair_02.bundle",
            ["diy_gone"] = "http://127.0.0.1:" + port + "/gone/diy_gone.bundle",
            ["diy_slow"] = "http://127.0.0.1:" + port + "/slow/diy_slow.bundle",
        };
        // Registering the links makes these three ids known to the manager.
        DIYArtisan.AddAssetsInfo(ref links);
        var got = new List<DIYAssetBase>();
        var manager = DIYAssetBundleManager.Instance;
        manager.LoadAssetData("diy_hair_02", got.Add);
        manager.LoadAssetData("diy_hair_02", got.Add);
        // Both requests stay pending until the player runs, so nothing has called back yet.
        Assert.Empty(got);
        Player.Wait();
        manager.LoadAssetData("diy_hair_02", got.Add);
        // The third request calls back at once with the loaded asset. All three callbacks got the
        // same object, and the server was hit only once.
        Assert.Equal(3, got.Count);
        Assert.All(got, a => Assert.Same(got[0], a));
        Assert.Equal((1, DIYPartType.Hair), (hits, got[0].AssetsData.Info.PartType));

        manager.LoadAssetData("diy_nope", got.Add);
        // An unregistered id calls back with null immediately, without waiting for the player.
        Assert.Null(got[3]);
        var texture = new List<DIYAssetBase>();
        var failed = new List<DIYAssetBase>();
        manager.LoadAssetData("diy_tex_freckles", texture.Add);
        manager.LoadAssetData("diy_gone", failed.Add);
        // The one-second timeout is set before the slow request, and that request ends with null
        // instead of waiting for an answer that never comes.
        DIYArtisan.SetRequestTimeout(1);
        manager.LoadAssetData("diy_slow", failed.Add);
        Player.Wait();
        Assert.Equal(8, Assert.IsType<DIYAssetTexture>(Assert.Single(texture)).CreateTexture().width);
        // The missing bundle and the timed-out one each call back once with null, and the earlier
        // requests do not call back again.
        Assert.Equal(new DIYAssetBase[] { null, null }, failed);
        Assert.Equal(4, got.Count);
        listener.Stop();
        held.ForEach(c => c.Close());
    }

    [Fact]
    public void Mutexes_ClearTheExcludedParts_AndDefaultsReturn()
    {
        Diy.Start();
        var character = Diy.Current;
        Diy.Run("change diy_dress_01");
        Assert.DoesNotContain("Bottom_mesh", Diy.Meshes(character));
        // Putting on the dress clears the bottom, and the example's bottom is no longer retained.
        Assert.Equal(("", 0), (Diy.Value(DIYPartType.Bottom), Diy.Retained("diy_bottom_01")));
        Diy.Run("change diy_bottom_02");
        // A bottom in turn clears the top, which the dress occupies.
        Assert.Equal(("", "0,diy_bottom_02"), (Diy.Value(DIYPartType.Top), Diy.Value(DIYPartType.Bottom)));
        Assert.DoesNotContain("Top_mesh", Diy.Meshes(character));

        Diy.Run("clear Bottom");
        // Clearing the bottom brings the example's bottom back to one retain, though the bottom's
        // value reads empty.
        Assert.Equal(("", 1), (Diy.Value(DIYPartType.Bottom), Diy.Retained("diy_bottom_01")));
        Diy.Run("change diy_dress_01");
        Diy.Run("change diy_top_01");
        Assert.Equal(Built, Diy.Meshes(character));
        Diy.Run("change diy_dress_01");
        Diy.Run("clear Top");
        // After the dress and then clear Top, every mesh but the top is present and the example's
        // bottom is retained once.
        Assert.Equal(Built.Where(m => m != "Top_mesh"), Diy.Meshes(character));
        Assert.Equal(1, Diy.Retained("diy_bottom_01"));
    }

    [Fact]
    public void RetainCounts_FollowAPartSwapAndADestroy()
    {
        Diy.Start();
        // At start the head's assets are retained twice, and the hair and editor once each.
        Assert.Equal((1, 2, 1), (Diy.Retained("diy_hair_01"), Diy.Retained("diy_head_01"), Diy.Retained("diy_editor")));
        Diy.Run("change diy_hair_02");
        Assert.Equal((0, 1), (Diy.Retained("diy_hair_01"), Diy.Retained("diy_hair_02")));
        DIYArtisan.ReleaseUnusedAssetBundles();
        // Releasing unused bundles unloads only hair 01, which nothing retains after the swap.
        Assert.Equal((false, true), (Diy.Data("diy_hair_01").Info != null, Diy.Data("diy_hair_02").Info != null));

        var held = DIYAssetLibary.Instance.GetAllAssetsData().SelectMany(d => d.GetAssetDic().Values).ToList();
        Assert.Equal(7, held.Count);
        Diy.Run("destroy");
        // held is a snapshot taken before destroy, so its assets can still be checked after their
        // data is unloaded.
        Assert.All(held, a => Assert.Equal(0, a.GetRefCount()));
        Assert.All(DIYAssetLibary.Instance.GetAllAssetsData(), d => Assert.Null(d.Info));
    }

    static string Colour(string mesh, string property, int index = 0)
    {
        // Reads one material's colour as a Color32 and formats it as hex RRGGBBAA; for example,
        // Color32(16, 32, 48, 255) gives 102030FF.
        var c = (Color32)Diy.Current.transform.Find(mesh).GetComponent<Renderer>().sharedMaterials[index].GetColor(property);
        return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
    }

    [Fact]
    public void Colours_GoOnMaterialsByIndexAndByName_AndIntoTheAvatarData()
    {
        Diy.Start();
        Diy.Run("colour SkinColor 102030FF 405060FF");
        Assert.Equal(("102030FF", "405060FF"), (Colour("Body_mesh", "_Color"), Colour("Body_mesh", "_ShadeColor")));
        Assert.Equal(("102030FF", "405060FF"), (Colour("Head_mesh", "_Color"), Colour("Head_mesh", "_ShadeColor")));
        // The avatar data stores the colour pair under the key "7" as two hex values joined by a
        // comma.
        Assert.Contains("\"color\":{\"7\":\"102030FF,405060FF\"}", DIYManager.Instance.GetAvatarStringData());
        Diy.Run("tint Top_mesh 0 _Color FF0000FF");
        Diy.Run("tint Top_mesh Shirt _ShadeColor 00FF00FF");
        Diy.Run("tint Top_mesh Skirt _ShadeColor 0000FFFF");
        Diy.Run("tint Top_mesh 1 _Color 0000FFFF");
        // Only material 0 is read. The index-0 tint sets its _Color and the Shirt tint its
        // _ShadeColor, so the Skirt and index-1 tints must not reach it.
        Assert.Equal(("FF0000FF", "00FF00FF"), (Colour("Top_mesh", "_Color"), Colour("Top_mesh", "_ShadeColor")));
        Diy.Run("defaultcolor");
        // defaultcolor returns the head's two colours to these values.
        Assert.Equal(("C89070FF", "906048FF"), (Colour("Head_mesh", "_Color"), Colour("Head_mesh", "_ShadeColor")));
        Diy.Run("texture Head_mesh Face _MainTex diy_tex_freckles");
        Assert.Equal("diy_tex_freckles", Diy.Current.transform.Find("Head_mesh").GetComponent<Renderer>().sharedMaterial.mainTexture.name);
    }

    [Fact]
    public void BodyShape_SetsTheLookAtRanges_RebuildsTheAvatarReplayingItsStates_AndFitsTheFeet()
    {
        Diy.Start();
        Diy.Run("body IrisDistanceTrans 0.25");
        var look = Diy.Current.GetComponent<VRMLookAtBoneApplyer>();
        // IrisDistanceTrans 0.25 gives these two look-at ranges and a 0.9 x scale on the left eye.
        Assert.Equal((11.5625f, 7.5f), (look.HorizontalOuter.CurveYRangeDegree, look.HorizontalInner.CurveYRangeDegree));
        Assert.Equal(0.9f, Diy.Current.transform.FindRecursive("LeftEye").localScale.x, 4);
        var animator = Diy.Current.GetComponent<Animator>();
        var avatar = animator.avatar;
        animator.Play(77, 0, 0.4f);
        Diy.Run("body HeightTrans 0.9");
        Assert.NotSame(avatar, animator.avatar);
        // The rebuild makes a new Avatar object, yet the animator resumes the same state at the
        // same time as before.
        Assert.Equal((77, 0.4f), (animator.GetCurrentAnimatorStateInfo(0).fullPathHash, animator.GetCurrentAnimatorStateInfo(0).normalizedTime));
        Assert.Equal("Head", Diy.Current.GetHead().name);

        // A created character keeps its reference skeleton: the feet stay 0.08 above the ground.
        var character = Diy.Create(Diy.Json());
        Diy.Run("body HeightTrans 1");
        Assert.Equal(1.1332f, character.transform.FindRecursive("Hips").position.y, 4);
        // With HeightTrans 1 the hips sit at 1.1332, and the reference hips match them.
        Assert.Equal(0.08f, character.transform.FindRecursive("LeftFoot").position.y, 4);
        Assert.Equal(1.1332f, character.transform.FindRecursive("HipsRef").position.y, 4);
    }

    [Fact]
    public void Presets_ApplyTheirData_AndApplyAndPrintCoverEveryEntity()
    {
        Diy.Start();
        var root = Diy.Current.EditorRoot;
        // Outfit presets are listed in this order, so index 0 is Summer.
        Assert.Equal(new[] { "Summer", "Casual" }, root.GetDIYPresetConfigs(DIYPresetType.Outfit).Select(p => p.name));
        Diy.Run("preset Outfit 0");
        Diy.Run("preset Face 1");
        Assert.Equal(("0,diy_hair_02", "0,diy_dress_01", "C89070FF,906048FF"), (Diy.Value(DIYPartType.Hair), Diy.Value(DIYPartType.Top), Diy.Value(DIYPartType.SkinColor)));
        var meshes = Diy.Meshes(Diy.Current);
        Diy.Run("apply");
        // Applying leaves the meshes unchanged and puts the Face preset's skin colour on the body.
        Assert.Equal(meshes, Diy.Meshes(Diy.Current));
        Assert.Equal("C89070FF", Colour("Body_mesh", "_Color"));
        Diy.Run("print");
        // print writes the root's text and logs the avatar data after a "Log: " prefix.
        Assert.Contains("\"Top\":\"0,diy_dress_01\",\"Bottom\":\"\"", root.ToString());
        Assert.Contains("Log: " + DIYManager.Instance.GetAvatarStringData(), Diy.Log.ToString());
    }

    [Fact]
    public void SetEmoji_SetsItsClipAtOnceOrOverTime_AndZeroesTheOthers()
    {
        Diy.Start();
        var body = Diy.Current.transform.Find("Body_mesh").GetComponent<SkinnedMeshRenderer>();
        // Reads the first three blend shape weights of the body mesh.
        float[] Weights() => Enumerable.Range(0, 3).Select(body.GetBlendShapeWeight).ToArray();
        Diy.Run("emoji Joy 0.5");
        // A value of 0.5 shows up as a weight of 50, since blend shape weights run from 0 to 100.
        Assert.Equal(new[] { 0f, 50f, 0f }, Weights());
        Diy.Current.SetEmoji("Angry", 1f, 0.5f);
        Player.Frames(10);
        Assert.Equal(0f, Weights()[1]);
        // Ten frames into the half-second fade, Joy is already zero and Angry is partway up.
        Assert.InRange(Weights()[2], 1f, 50f);
        Player.Frames(30);
        Assert.Equal(new[] { 0f, 0f, 100f }, Weights());
        // A second fade ends the first.
        Diy.Current.SetEmoji("Angry", 1f, 0.5f);
        Player.Frames(2);
        Diy.Current.SetEmoji("Joy", 1f, 0.5f);
        Player.Frames(40);
        // Joy's fade ends at 100, and Angry, interrupted after two frames, is back at 0.
        Assert.Equal(new[] { 0f, 100f, 0f }, Weights());
    }

    [Fact]
    public void Optimize_DropsTheReferenceSkeletonAfterTwoFrames_AndTheCharacterHelpers()
    {
        Diy.Start();
        var source = Diy.Current;
        var character = Diy.Create(Diy.Json());
        character.Optimize();
        Player.Frame();
        Assert.True(character.EditorRoot.AvatarRootRef != null);
        Player.Frame();
        Assert.True(character.EditorRoot.AvatarRootRef == null);
        Diy.Run("springs off");
        Assert.False(character.transform.Find("SpringBones").gameObject.activeSelf);
        Assert.True(character.IsRenderVisible());
        Diy.Run("bounds");
        // bounds sets the body mesh's bounds to 0.5 by 1.6 by 0.3.
        Assert.Equal(new Vector3(0.5f, 1.6f, 0.3f), character.transform.Find("Body_mesh").GetComponent<SkinnedMeshRenderer>().sharedMesh.bounds.size);
        Diy.Run("collect");
        Assert.Equal(8, character.GetComponent<DIYCharacterAssetsHelper>().Assets.Count);
        Diy.Run("ready");
        // ready leaves the source's character as the current one.
        Assert.Same(source, Diy.Current);
    }

    [Fact]
    public void BlendTexture_AndBlendTextureWithJob_GiveTheSamePixels()
    {
        var texture = new Texture2D(2, 2);
        texture.SetPixels32(new[] { new Color32(0, 0, 0, 0), new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 128), new Color32(0, 0, 255, 255) });
        // Twelve grey pixels, read as three rows of four. The job path gets its own copy so both
        // results can be compared.
        var plain = Enumerable.Repeat(new Color32(100, 100, 100, 255), 12).ToArray();
        var job = (Color32[])plain.Clone();
        DIYCore.BlendTexture(texture, plain, new Vector2(1f, 1f), 4);
        DIYCore.BlendTextureWithJob(texture, job, new Vector2(1f, 1f), 4);
        Assert.Equal(plain, job);
        // The asserted indices fit the texture landing offset by (1, 1) in rows of 4. Texture
        // pixel (1, 0) maps to 0*4 + 1 + 4 + 1 = 6 and turns red. Pixel (0, 0), with alpha 0,
        // leaves index 5 grey.
        Assert.Equal(new[] { new Color32(100, 100, 100, 255), new Color32(255, 0, 0, 255) }, plain.Skip(5).Take(2));
        // Texture pixel (1, 1) maps to 2*4 + 2 = 10, and being fully opaque it replaces the grey
        // with blue. Index 8, in column 0, lies outside the texture.
        Assert.Equal(new Color32(0, 0, 255, 255), plain[10]);
        Assert.Equal(new Color32(100, 100, 100, 255), plain[8]);

        Diy.Start();
        Diy.Run("blend diy_tex_freckles 4 4");
        // The command logs the count of changed pixels and whether both blend paths agree.
        Assert.Contains("blend diy_tex_freckles: 63 pixels changed, the job's the same: True", Diy.Log.ToString());
    }
}
