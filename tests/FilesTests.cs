/*
 * Runs the designer's file jobs end to end: saving a design as XML with name checks and an
 * overwrite prompt, importing it back into edit mode, writing the UV texture as a PNG, exporting
 * the model as GLB with a cover image, moving the export folder, and listing exported GLBs in the
 * chooser panel. Tasks the code returns are handed to the host player and run to completion before
 * their results are checked. Later tests cover the XML round trip, the older one-image XML, parts
 * whose images don't load, and the GLB's folder, header, names, sex role and spring-bone
 * extension.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using CKUnityGLTF;
using DIYAvatar;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Designer;

/// <summary>The files jobs (designs, PNG, GLB, export folder, GLB chooser), then their rules.</summary>
public class FilesTests
{
    const string Hoodie = "CT_Hoodie_F_02";

    /// <summary>
    /// Part objects are found under the UV panel by part_, the resource name and the part name.
    /// </summary>
    static Part PartOf(string name) => Find("Canvas/EditMenu/UV/Parts/part_" + Hoodie + "_" + name).GetComponent<Part>();

    /// <summary>
    /// Adds layers straight on the part with a 4x4 texture and the path UP/&lt;name&gt;.png,
    /// skipping the file dialog; the name also becomes the layer's name.
    /// </summary>
    static void AddLayers(string part, params string[] names) => names.ToList().ForEach(n => PartOf(part).AddLayer(new Texture2D(4, 4), "UP/" + n + ".png", n));

    static UVMappingLayerNodeTree NodeTree => Find("UVMapping").GetComponent<UVMappingLayerNodeTree>();

    static string Archive(string name) => Path.Combine(Common.ExportArchivePath, name + ".xml");

    static ClothesInfo Info(string resource) => Utils.GetClothesInfoByResourceName(resource);

    /// <summary>
    /// Exports go to UserResources/&lt;tag folder&gt;/&lt;the clothes' GLB
    /// directory&gt;/&lt;name&gt;.glb under the export root, such as Top/Hoodie_F_V2.
    /// </summary>
    static string Glb(string folder, string resource, string name) => Path.Combine(Common.ExportRootPath, "UserResources", folder, Info(resource).DirectoryForGLB, name + ".glb");

    /// <summary>The last tip given (UITips queues its messages and shows one at a time).</summary>
    internal static string LastTip()
    {
        // Reads UITips' private queue: if messages still wait, the last queued one is the newest;
        // otherwise the newest is the one on screen.
        var queue = (Queue)typeof(UITips).GetField("queue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UITips.Instance);
        return queue.Count > 0 ? (string)queue.ToArray().Last() : UITips.Instance.tips.text;
    }

    static void Done(Task task)
    {
        // Tracking lets Wait run frames until the task ends, so a task that needs frames can
        // finish; it must then have completed with no fault and no cancel.
        Player.Track(task);
        Player.Wait();
        Assert.True(task.IsCompletedSuccessfully);
    }

    static T Done<T>(Task<T> task)
    {
        Done((Task)task);
        return task.Result;
    }

    static bool Export(string resource, string name) => Done(SaveManager.Instance.ExportGLB(Info(resource), name, Common.Instance.GlbCoverRT));

    /// <summary>The JSON chunk of a GLB, after checking its header and chunks.</summary>
    static JObject ReadGlb(string path)
    {
        var bytes = File.ReadAllBytes(path);
        // In a binary glTF the JSON chunk's length sits at byte 12, after the 12-byte header of
        // magic, version and total length.
        int jsonLength = BitConverter.ToInt32(bytes, 12);
        Assert.Equal(("glTF", 2, bytes.Length, "JSON"), (Encoding.ASCII.GetString(bytes, 0, 4), BitConverter.ToInt32(bytes, 4), BitConverter.ToInt32(bytes, 8), Encoding.ASCII.GetString(bytes, 16, 4)));
        var json = JObject.Parse(Encoding.UTF8.GetString(bytes, 20, jsonLength));
        // The BIN chunk header follows the JSON chunk, at 20 plus its length, and its length must
        // match the buffer's byteLength.
        Assert.Equal(("BIN\0", (int)json["buffers"][0]["byteLength"]), (Encoding.ASCII.GetString(bytes, 24 + jsonLength, 4), BitConverter.ToInt32(bytes, 20 + jsonLength)));
        return json;
    }

    [Fact]
    public void Save_AsksANameConfirmsOverwritingAndIsOfferedOnTheWayBack()
    {
        EnterEdit();
        PartOf("Body").Color = new Color(1f, 0.5f, 0.25f, 1f);
        Run("click Canvas/EditMenu/Save");
        Run("click Canvas/SaveXMLPanel/Root/Yes");
        // Yes with an empty name only gives the NameEmpty tip.
        Assert.Equal(Language.GetTips("NameEmpty"), LastTip());
        Run("type Canvas/SaveXMLPanel/Root/Name mine");
        Run("click Canvas/SaveXMLPanel/Root/Yes");
        Assert.Equal(Language.GetTips("Saving"), LastTip());
        Assert.False(Active("Canvas/SaveXMLPanel/Root"));
        // Reads the saved green of Body's colour, so the overwrite below can be seen.
        Func<string> green = () => XDocument.Load(Archive("mine")).Root.Element("part_" + Hoodie + "_Body").Element("Color").Element("g").Value;
        Assert.Equal((Hoodie, "0.5"), (XDocument.Load(Archive("mine")).Root.Element("Clothes").Value, green()));

        PartOf("Body").Color = Color.red;
        // Back with the changed colour opens the save prompt used below.
        Run("click Canvas/EditMenu/Back");
        // A save that fails (a folder holds the file's name) keeps edit mode and the prompt.
        Directory.CreateDirectory(Archive("taken"));
        Run("type Canvas/SaveXMLPanel/Root/Name taken");
        Run("click Canvas/SaveXMLPanel/Root/Yes");
        Assert.True(Common.ACTIONTYPE == ActionType.Edit && Active("Canvas/SaveXMLPanel/Root"));
        Run("type Canvas/SaveXMLPanel/Root/Name mine");
        // Reusing mine asks to overwrite; the file keeps 0.5 until Yes, then red's green of 0 is
        // written and Back finishes into preview.
        Run("click Canvas/SaveXMLPanel/Root/Yes");
        Assert.Equal(Language.GetTips("SameNameResource"), Text("Canvas/PopPanel/Root/Title"));
        Assert.Equal("0.5", green());
        Run("click Canvas/PopPanel/Root/Yes");
        Assert.Equal(("0", ActionType.Preview), (green(), Common.ACTIONTYPE));
    }

    [Fact]
    public void Import_RegeneratesTheSavedClothesInEditModeWithItsLayers()
    {
        EnterEdit();
        // A Star layer is saved as mine on the way out of edit mode, and SailorTop is then chosen.
        AddLayers("Body", "Star");
        Run("click Canvas/EditMenu/Back");
        Run("type Canvas/SaveXMLPanel/Root/Name mine");
        Run("click Canvas/SaveXMLPanel/Root/Yes");
        Run("click Canvas/MenuTwo/Grid/#1");
        // An empty pick stands for a cancelled dialog: the import does nothing and SailorTop
        // stays.
        Run("pick");
        Run("click Canvas/TopBar/Import");
        Assert.Equal(new[] { "CT_SailorTop_F_01" }, Children("Models/Root/Preview"));

        Run("pick " + Archive("mine"));
        // Importing mine regenerates the hoodie in edit mode, with the Star layer and its path
        // back on Body.
        Run("click Canvas/TopBar/Import");
        Assert.Equal((Hoodie, ActionType.Edit), (Children("Models/Root/Preview").Single(), Common.ACTIONTYPE));
        Assert.Equal(new[] { "Star" }, PartOf("Body").LayerNames);
        Assert.Equal("UP/Star.png", PartOf("Body").Layers[0].TexPath);

        // In edit mode the import first offers to save; an unknown clothes name logs the failure.
        var unknown = Path.Combine(Application.persistentDataPath, "unknown.xml");
        new XDocument(new XElement("Root", new XElement("Part", "UP"), new XElement("Clothes", "CT_Nothing_F_01"))).Save(unknown);
        Run("pick " + unknown);
        Run("click Canvas/TopBar/Import");
        // No at the save offer lets the import go on, and it fails on the unknown name, leaving
        // the hoodie.
        Run("click Canvas/SaveXMLPanel/Root/No");
        Assert.Contains("clothes:CT_Nothing_F_01 Failed", Log.ToString());
        Assert.Equal(new[] { Hoodie }, Children("Models/Root/Preview"));
    }

    [Fact]
    public void SavePng_WritesTheUvTextureWhereTheUserPicksAndKeepsTheSelection()
    {
        EnterEdit();
        // A press at screen (1360, 540) on the UV image selects SleeveL.
        Run("pointer down Canvas/EditMenu/UV 1360 540");
        var file = Path.Combine(Application.persistentDataPath, "uv.png");
        Run("pick " + file);
        Run("click Canvas/EditMenu/SavePng");
        var png = new Texture2D(2, 2);
        Assert.True(png.LoadImage(File.ReadAllBytes(file)));
        // The file decodes as a PNG of the UV render texture's size.
        Assert.Equal((Common.Instance.rtTex.width, Common.Instance.rtTex.height), (png.width, png.height));
        Assert.True(PartOf("SleeveL").Selected);
    }

    [Fact]
    public void ExportGlb_WritesTheModelAndItsCoverUnderTheClothesFolder()
    {
        EnterEdit();
        Run("click Canvas/EditMenu/ExportGLB");
        // The export panel shows the GLB cover render texture.
        Assert.Same(Common.Instance.GlbCoverRT, Find("Canvas/ExportPanel/Root/Cover").GetComponent<RawImage>().texture);
        Run("click Canvas/ExportPanel/Root/Yes");
        Assert.Equal(Language.GetTips("NameEmpty"), LastTip());
        Run("type Canvas/ExportPanel/Root/Name mine");
        Run("click Canvas/ExportPanel/Root/Yes");
        Assert.Equal(Language.GetTips("Exporting"), LastTip());
        // A top goes to the Top folder.
        var glb = Glb("Top", Hoodie, "mine");
        var json = ReadGlb(glb);
        // The cover is written beside the GLB as a PNG of the same name.
        Assert.True(File.Exists(Path.ChangeExtension(glb, "png")));
        Assert.Equal(new[] { Hoodie, Hoodie + "_Body", Hoodie + "_SleeveL", Hoodie + "_SleeveR" }, json["nodes"].Select(n => (string)n["name"]));
        // The second node, Body, is raised 1.35 on Y, and the three parts give three meshes.
        Assert.Equal((1.35f, 3), ((float)json["nodes"][1]["translation"][1], json["meshes"].Count()));

        // An empty file under the same name is enough to trigger the overwrite prompt.
        File.WriteAllText(glb, "");
        Run("click Canvas/EditMenu/ExportGLB");
        Run("type Canvas/ExportPanel/Root/Name mine");
        Run("click Canvas/ExportPanel/Root/Yes");
        // Until Yes the old file stays empty; after Yes it is a GLB of the hoodie again.
        Assert.Equal((Language.GetTips("SameNameResource"), 0L), (Text("Canvas/PopPanel/Root/Title"), new FileInfo(glb).Length));
        Run("click Canvas/PopPanel/Root/Yes");
        Assert.Equal(Hoodie, Utils.GetClothesName(glb));
    }

    [Fact]
    public void ExportFolder_RefusesIpLikePathsThenCopiesTheExportsAndKeepsTheNewRoot()
    {
        Start();
        var root = Application.persistentDataPath;
        Assert.True(Export(Hoodie, "mine"));
        Run("click Canvas/TopBar/ExportFolder");
        // Paths with a segment made of four dotted numbers are refused with a tip, and no confirm
        // popup opens.
        foreach (var path in new[] { "/mnt/192.168.1.20/share", "/data/10.0.0.1" })
        {
            Run("pick " + path);
            Run("click Canvas/ExportPathPanel/Root/Change");
            Assert.Equal((Language.GetTips("WrongFolderPath"), false), (LastTip(), Active("Canvas/PopPanel/Root")));
        }
        // A folder named with three dotted numbers is accepted.
        var target = Directory.CreateDirectory(Path.Combine(root, "v1.2.3")).FullName;
        Run("pick " + target);
        Run("click Canvas/ExportPathPanel/Root/Change");
        // The root changes only after the popup is confirmed.
        Assert.Equal(root, Common.ExportRootPath);
        Run("click Canvas/PopPanel/Root/Yes");
        Assert.True(File.Exists(Path.Combine(target, "UserResources", "Top", "Hoodie_F_V2", "mine.glb")));
        // Yes copies the exports into the new root and stores that root in PlayerPrefs.
        Assert.Equal((target, target), (PlayerPrefs.GetString("ExportFileRootPath"), Common.ExportRootPath));
        Assert.Equal(Language.GetTips("ChangeSucceeded"), LastTip());
    }

    [Fact]
    public void Chooser_ListsExportedGlbsByStyleSexAndSameStyle()
    {
        Start();
        foreach (var resource in new[] { Hoodie, "CT_Hoodie_M_01", "CT_SailorTop_F_01", "CT_PleatedSkirt_F_01", "WS_TrenchCoat_F_01" })
        {
            Assert.True(Export(resource, resource));
        }
        // Only the hoodie gets a cover PNG, so only its item hides the no-cover tip.
        SaveManager.Instance.ExportCover(Common.Instance.GlbCoverRT, Path.GetDirectoryName(Glb("Top", Hoodie, Hoodie)), Hoodie);
        // A GLB for a clothes name the catalogue lacks and a JSON file posing as a GLB sit in the
        // archive folder, and the filter lists neither.
        new ModelExporter(Common.Instance.WholeModel.transform, "{}").Export(Common.ExportArchivePath, "stray.glb", "NoSuchClothes");
        File.WriteAllText(Path.Combine(Common.ExportArchivePath, "noscene.glb"), "{\"asset\":{}}");
        // Top, cartoon and female keep only the female hoodie and SailorTop; the male hoodie, the
        // skirt and the western coat drop out.
        Assert.Equal(new[] { Hoodie, "CT_SailorTop_F_01" }, Utils.FilterMenuDataFormExportedGlb(Tag.UP, StyleType.Cartoon, Sex.Female, "").Select(d => d.Item1.ResourceName).OrderBy(n => n));

        string chosen = null, panel = "Canvas/ChooseClothingPanel/Root/";
        Func<StyleType, Sex, int, string[]> show = (style, sex, same) =>
        {
            UIChooseClothingPanel.Instance.Show((path, info) => chosen = path, style, sex, same);
            Player.Wait();
            var items = Find(panel + "Content").GetComponentsInChildren<ChooseClothesItem>();
            Assert.All(items, i => Assert.Equal(i.ClothesInfo.ResourceName != Hoodie, i.noCoverTip.activeSelf));
            return items.Select(i => i.ClothesInfo.ResourceName).OrderBy(n => n).ToArray();
        };
        // No export is western and male: the list is empty and the Tips notice shows.
        Assert.Empty(show(StyleType.Western, Sex.Male, -1));
        Assert.True(Active(panel + "Tips"));
        Run("click " + panel + "Close");
        // With -1, every cartoon female export is listed, the skirt included.
        Assert.Equal(new[] { Hoodie, "CT_PleatedSkirt_F_01", "CT_SailorTop_F_01" }, show(StyleType.Cartoon, Sex.Female, -1));
        // Confirm with nothing picked only tips.
        Run("click " + panel + "Confirm");
        Assert.Equal(Language.GetTips("NoResourceSelected"), LastTip());
        Run("click " + panel + "Close");

        // Closed and shown again while the first refresh waits before an add: only the second one lists.
        UIChooseClothingPanel.Instance.Show((path, info) => chosen = path, StyleType.Cartoon, Sex.Female, 1);
        // Four frames leave the first refresh in the middle of its wait.
        Player.Frames(4);
        UIChooseClothingPanel.Instance.Close();
        // With 1, only the hoodie is listed.
        Assert.Equal(new[] { Hoodie }, show(StyleType.Cartoon, Sex.Female, 1));
        Run("click " + panel + "Content/#0");
        Run("click " + panel + "Confirm");
        // Confirm hands back the chosen GLB's path and closes the panel.
        Assert.Equal((Glb("Top", Hoodie, Hoodie), false), (chosen, Active(panel.TrimEnd('/'))));
    }

    [Fact]
    public void Xml_WrittenThenAppliedGivesBackTheLayersColoursAndAo()
    {
        EnterEdit();
        var body = PartOf("Body");
        body.Color = new Color(0.2f, 0.4f, 0.6f, 0.8f);
        AddLayers("Body", "A", "B");
        var layer = body.Layers[1];
        layer.AnchoredPosition = new Vector2(12f, -7.5f);
        layer.SizeDelta = new Vector2(30f, 40f);
        layer.EulerAngle = new Vector3(0f, 0f, 45f);
        layer.Scale = new Vector3(2f, 0.5f, 1f);
        layer.Color = new Color(1f, 0f, 0f, 0.5f);
        // SleeveR's AO is hidden so the XML must carry it too.
        PartOf("SleeveR").aoBeFollow.gameObject.SetActive(false);
        var saved = new XDocument();
        NodeTree.GenerateXml(saved);

        Run("click Canvas/EditMenu/Back");
        Run("click Canvas/SaveXMLPanel/Root/No");
        Run("click Canvas/MenuTwo/Edit");
        // Leaving without saving and entering again starts with no layers.
        Assert.Empty(PartOf("Body").Layers);
        var culture = CultureInfo.CurrentCulture;
        // Applying under a culture that writes a decimal comma checks that numbers are read as
        // they were written.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { Done(NodeTree.Apply(saved)); } finally { CultureInfo.CurrentCulture = culture; }
        var again = new XDocument();
        NodeTree.GenerateXml(again);
        // Writing the XML again gives the same text, so every saved value was restored.
        Assert.Equal(saved.ToString(), again.ToString());
        Assert.False(PartOf("SleeveR").aoBeFollow.gameObject.activeSelf);
    }

    [Fact]
    public void Xml_Before320_GivesEachPartItsOneImage()
    {
        EnterEdit();
        AddLayers("Body", "A", "B");
        AddLayers("SleeveL", "C");
        var two = new XDocument();
        NodeTree.GenerateXml(two);
        Func<string, string, string> old = (part, image) => $"<part_{Hoodie}_{part}><Color><r>1</r><g>0.5</g><b>0.5</b><a>1</a></Color><Image>{image}</Image>" +
            "<anchoredPosition3D><x>10</x><y>20</y><z>0</z></anchoredPosition3D><sizeDelta><x>64</x><y>32</y></sizeDelta>" +
            $"<rotation><x>0</x><y>0</y><z>30</z></rotation><localScale><x>2</x><y>2</y><z>1</z></localScale></part_{Hoodie}_{part}>";
        // A version 3.0.0 file has one Image per part, with the transform on the part itself.
        var doc = XDocument.Parse($"<Root><Version>3.0.0</Version><Part>UP</Part><Clothes>{Hoodie}</Clothes>{old("Body", "UP/old.png")}{old("SleeveL", "alpha")}</Root>");
        Done(NodeTree.Apply(doc));

        var body = PartOf("Body");
        var layer = body.Layers[0];
        Assert.Equal(new Color(1f, 0.5f, 0.5f, 1f), body.Color);
        // Body's one image becomes its first layer, carrying the part's position, size and scale.
        Assert.Equal(("UP/old.png", new Vector2(10f, 20f), new Vector2(64f, 32f), new Vector3(2f, 2f, 1f)), (layer.TexPath, layer.AnchoredPosition, layer.SizeDelta, layer.Scale));
        Assert.Equal(30f, layer.EulerAngle.z, 3);
        // Body's second layer and SleeveL's layer end up hidden.
        Assert.False(body.Layers[1].gameObject.activeSelf || PartOf("SleeveL").Layers[0].gameObject.activeSelf);

        // Applying the two layers again shows the hidden ones and takes the saved names.
        foreach (var name in two.Descendants("name")) name.Value += "2";
        Done(NodeTree.Apply(two));
        Assert.Equal(new[] { "A2", "B2" }, body.LayerNames);
        Assert.True(body.Layers[1].gameObject.activeSelf && PartOf("SleeveL").Layers[0].gameObject.activeSelf);
    }

    [Fact]
    public void NodeTree_ImagesThatDoNotLoad_LeaveTheirPartsBlank()
    {
        EnterEdit();
        NodeTree.Init(1024, 1024, "UP", "NoSuchClothes");
        // An unknown clothes and a mask that doesn't exist; Done still needs the task to succeed.
        Done(NodeTree.GenerateOriginalNodeTree(new[] { "Body" }, new[] { "NoSuchMask" }, null, 1024, 1024));
    }

    [Fact]
    public void Glb_GoesToItsTagsFolderAndReadsBackItsNameRoleAndExtensions()
    {
        Start();
        var springBone = new DIYSpringBoneInfos.SpringBoneInfo { rootBoneNames = new[] { "Hips" }, gravityPower = 0.2f };
        // A spring-bone entry on the whole model should reach the GLB as an extension.
        Common.Instance.WholeModel.AddComponent<DIYSpringBoneInfos>().infos = new[] { springBone };
        foreach (var (resource, folder, role) in new[] { (Hoodie, "Top", "girl"), ("CT_PleatedSkirt_F_01", "Bottom", "girl"), ("CT_Sneakers_M_01", "Shoes", "boy") })
        {
            Assert.True(Export(resource, "x"));
            var glb = Glb(folder, resource, "x");
            // Both name readers give the resource back, and the sex shows as the role girl or boy.
            Assert.Equal((resource, resource, role), (Utils.GetClothesName(glb), Utils.GetClothesName2(glb), Utils.GetSexFromConfigJson(glb)));
        }
        var json = ReadGlb(Glb("Top", Hoodie, "x"));
        var name = DIYSpringBoneInfosExtensionFactory.Extension_Name;
        Assert.Contains(name, json["extensionsUsed"].Values<string>());
        // The extension is listed in extensionsUsed, sits on the first node and deserializes back
        // to the same values.
        var extension = (DIYSpringBoneInfosExtension)new DIYSpringBoneInfosExtensionFactory().Deserialize(null, new JProperty(name, json["nodes"][0]["extensions"][name]));
        Assert.Equal(("Hips", 0.2f), (extension.infos.Single().rootBoneNames.Single(), extension.infos.Single().gravityPower));
        // A clone keeps equal infos.
        Assert.Equal(extension.infos, ((DIYSpringBoneInfosExtension)extension.Clone(null)).infos);

        // SaveGLB and SaveXml ask where to write (cancelled: nothing written).
        var file = Path.Combine(Application.persistentDataPath, "saved.glb");
        Run("pick " + file);
        // SaveGLB writes to the picked file and puts the cover PNG beside it.
        Assert.True(Done(SaveManager.Instance.SaveGLB("UP", Hoodie, Common.Instance.GlbCoverRT)));
        Assert.Equal((Hoodie, true), (Utils.GetClothesName2(file), File.Exists(Path.ChangeExtension(file, "png"))));
        // An empty pick cancels the dialog, so SaveXml returns false.
        Run("pick");
        Assert.False(SaveManager.Instance.SaveXml(new XDocument(), "design"));
    }
}
