/*
 * Enters edit mode on the first hoodie and works its UV panel. The tests select parts on the UV
 * image or the 3D model, add, rename, reorder and delete PNG layers, and use the move, rotate,
 * scale, colour and alpha tools and their resets. Screen points come from At for overlay UI and
 * OnModel for model parts, and each user step goes through Run, so its frames finish before the
 * asserts. The later tests call Part, FindCenter, Follow, ScaleAndRotateAssist and ColorPicker
 * directly on small objects built with SceneKit's Ui and AddImage.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Designer;
using static Host.SceneKit;

/// <summary>Edit mode's jobs as a user runs them through the host's commands, then the rules they rest on.</summary>
public class EditModeTests
{
    /// <summary>
    /// Assist is the container of the frame's handles in the UV panel; Model is the name prefix of
    /// the hoodie's part meshes, completed by a part name such as SleeveR.
    /// </summary>
    const string UV = "Canvas/EditMenu/UV", Assist = UV + "/Parts/Assist/", Tools = "Canvas/EditMenu/Tools/";
    const string Layers = "Canvas/EditMenu/Layers/", Model = "Models/Root/Part/CT_Hoodie_F_02_A/CT_Hoodie_F_02_";
    // Heights above the UV image's centre over the Body and SleeveL masks (16 screen pixels a texture pixel).
    const float Body = 300f, SleeveL = 0f;

    /// <summary>A 16x16 opaque PNG to pick in the file dialog.</summary>
    static readonly string Png = Path.Combine(Path.GetTempPath(), "designer-tests-layer.png");

    /// <summary>
    /// The static constructor runs before the class is first used, so the PNG exists before any
    /// test picks it.
    /// </summary>
    static EditModeTests() => File.WriteAllBytes(Png, BlankTexture("Layer", 16, 16, Color.red).EncodeToPNG());

    /// <summary>
    /// UV part objects are named part_CT_Hoodie_F_02_ followed by the part name.
    /// </summary>
    static string PartPath(string name) => UV + "/Parts/part_CT_Hoodie_F_02_" + name;

    static Part Part(string name) => Get<Part>(PartPath(name));

    /// <summary>Selects the part at a height of the UV image and adds the PNG as its layer.</summary>
    static Layer AddLayer(float dy)
    {
        // The press selects the part under that point, pick sets the file the next dialog returns,
        // and Add reads that file.
        Run($"pointer down {UV} {At(UV, 0f, dy)}");
        Run($"pick \"{Png}\"");
        Run("click " + Layers + "Add");
        // Single throws unless exactly one part is selected, so a press that missed the mask fails
        // here.
        return Find(UV).GetComponentsInChildren<Part>().Single(p => p.Selected).CurrentLayer;
    }

    /// <summary>Presses, drags by (dx, dy) and releases the pointer on an object's pivot.</summary>
    static void Drag(string path, float dx, float dy)
    {
        // Both points are read before the press, so the pointer travels exactly (dx, dy) even when
        // the object moves during the drag.
        string from = At(path), to = At(path, dx, dy);
        Run($"pointer down {path} {from}");
        Run($"pointer drag {path} {to}");
        Run($"pointer up {path} {to}");
    }

    /// <summary>
    /// Compares all four components by vector length within 0.01; a Vector2 or a Color argument
    /// converts implicitly to Vector4.
    /// </summary>
    static void Near(Vector4 expected, Vector4 actual) => Assert.True((expected - actual).magnitude < 0.01f, $"expected {expected}, got {actual}");

    [Fact]
    public void EnterEdit_FirstClickTakesTheCatalogUpdate_ThenEdits_BackAsksToSave()
    {
        Start();
        // Zeroing the pause lets the second click act at once.
        Get<EnableButtonAfter>("Canvas/MenuTwo/Edit").duration = 0;
        Run("click Canvas/MenuTwo/Edit");
        // The first click only adds a third version, V3, and leaves the mode at Preview; the red
        // point moves to the new row.
        Assert.Equal(("V3", ActionType.Preview), (Text("Canvas/MenuVersion/List/#2/Label"), Common.ACTIONTYPE));
        Assert.True(Active("Canvas/MenuVersion/List/#2/RedPoint") && !Active("Canvas/MenuVersion/List/#1/RedPoint"));
        Run("click Canvas/MenuTwo/Edit");
        Assert.Equal(ActionType.Edit, Common.ACTIONTYPE);
        // The first two children of Parts are skipped, and Substring(20) drops the 20-character
        // prefix part_CT_Hoodie_F_02_ from the rest.
        Assert.Equal(new[] { "Body", "SleeveL", "SleeveR" }, Children(UV + "/Parts").Skip(2).Select(n => n.Substring(20)));
        Assert.True(Active("Canvas/EditMenu/Tools") && Interactable("Canvas/EditMenu/Save") && !Active("Canvas/MenuTwo"));

        Run("click Canvas/EditMenu/Back");
        // No leaves without saving: preview is back and the tools and part masks are hidden.
        Run("click Canvas/SaveXMLPanel/Root/No");
        Assert.Equal(ActionType.Preview, Common.ACTIONTYPE);
        Assert.True(Active("Canvas/MenuTwo") && !Active("Canvas/EditMenu/Tools") && !Active(PartPath("Body")));
        // The catalogue update is already taken, so this single click enters edit mode again.
        Run("click Canvas/MenuTwo/Edit");
        Run("click Canvas/EditMenu/Back");
        // Cancel closes the save prompt.
        Run("click Canvas/SaveXMLPanel/Root/Cancel");
        Assert.Equal(ActionType.Preview, Common.ACTIONTYPE);
        Assert.False(Active("Canvas/SaveXMLPanel/Root"));

        // The update keeps the selection's garment area: shoes stay DOWN (their folder and XML part).
        Start();
        Run("toggle Canvas/MenuOne/Down on");
        Get<EnableButtonAfter>("Canvas/MenuTwo/Edit").duration = 0;
        Run("click Canvas/MenuTwo/Edit");
        Run("click Canvas/MenuTwo/Edit");
        // Both the edit menu and the node tree take DOWN as their garment area.
        Assert.Equal(("DOWN", "DOWN", ActionType.Edit), (Get<ClothesEditMenu>("Canvas/EditMenu").part, Get<UVMappingLayerNodeTree>("UVMapping").part, Common.ACTIONTYPE));
    }

    [Fact]
    public void SelectPart_OnTheUvImage_AndByAClickOnTheModel()
    {
        EnterEdit();
        // A press on the Body mask selects Body and shows its inner line and the list's background
        // row; with no layer yet, Add is usable and Delete is not.
        Run($"pointer down {UV} {At(UV, 0f, Body)}");
        Assert.True(Part("Body").Selected && Active(PartPath("Body") + "/InnerLine") && Active(Layers + "List/#0"));
        Assert.True(Interactable(Layers + "Add") && !Interactable(Layers + "Delete"));
        // A mouse down and up on the screen point of the SleeveR mesh moves the selection to
        // SleeveR and hides Body's inner line.
        Run($"mouse {OnModel(Model + "SleeveR")} down");
        Run($"mouse {OnModel(Model + "SleeveR")} up");
        Assert.True(Part("SleeveR").Selected && !Active(PartPath("Body") + "/InnerLine"));
    }

    [Fact]
    public void Hover_OverTheModelBlinksThePartsMask_UntilTheMouseLeaves()
    {
        EnterEdit();
        var mask = Get<Graphic>(PartPath("SleeveL") + "/Mask");
        // Hovering the SleeveL mesh tints its mask away from white; ten frames later the tint has
        // changed again, and moving to (5, 5) off the model restores white.
        Run("mouse " + OnModel(Model + "SleeveL"));
        var blink = mask.color;
        Run("frames 10");
        Assert.True(blink != Color.white && mask.color != blink);
        Run("mouse 5 5");
        Assert.Equal(Color.white, mask.color);
    }

    [Fact]
    public void AddLayer_CopiesThePickedPngByMd5_AndCentresItOnThePartsMask()
    {
        EnterEdit();
        var layer = AddLayer(Body);
        // The copy goes under UP/<resource> in persistentDataPath, named by the lowercase hex MD5
        // of the file's bytes, and the layer keeps that relative path.
        var copy = Path.Combine("UP", "CT_Hoodie_F_02", Convert.ToHexString(MD5.HashData(File.ReadAllBytes(Png))).ToLowerInvariant() + ".png");
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, copy)));
        Assert.Equal(copy, layer.TexPath);
        // The 16x16 PNG keeps its pixel size and sits at Body's mask centre, (-0.5, 21) in the
        // part's space.
        Assert.Equal((new Vector2(-0.5f, 21f), new Vector2(16f, 16f)), (layer.AnchoredPosition, layer.SizeDelta));
        // Row #0 is the background, so the first layer is row #1, named by the localized Layer tip
        // plus a count.
        Assert.Equal(Language.GetTips("Layer") + "1", Text(Layers + "List/#1/Name"));
        Assert.True(Interactable(Layers + "Delete"));
        // An empty pick stands for a cancelled dialog; Add then adds nothing and Body keeps its
        // one layer.
        Run("pick");
        Run("click " + Layers + "Add");
        Assert.Single(Part("Body").Layers);
    }

    [Fact]
    public void LayerRows_SelectRenameMoveDelete_AndTheBackgroundRow()
    {
        EnterEdit();
        var (first, second) = (AddLayer(Body), AddLayer(Body));
        var part = Part("Body");
        // Row #1 is the first layer added, so rows follow the part's layer order after the
        // background row.
        Run("click " + Layers + "List/#1");
        Assert.Same(first, part.CurrentLayer);
        Run("type " + Layers + "List/#1/Name Logo");
        Run("submit " + Layers + "List/#1/Name");
        // Down on row #1 swaps that layer with the next: the list becomes [second, first], and the
        // current layer follows first to row #2.
        Run("click " + Layers + "List/#1/Down");
        Assert.Equal(new[] { second, first }, part.Layers);
        Assert.Equal(new[] { Language.GetTips("Layer") + "2", "Logo" }, part.LayerNames);
        Assert.Equal((first, "Logo"), (part.CurrentLayer, Text(Layers + "List/#2/Name")));
        // Delete removes the current layer, deactivates its object and hides the last row.
        Run("click " + Layers + "Delete");
        Assert.Equal(new[] { second }, part.Layers);
        Assert.False(first.gameObject.activeSelf || Active(Layers + "List/#2"));

        Run("click " + Layers + "List/#0");
        // The background row sets LayerIndex to -1 and turns Delete off.
        Assert.False(part.LayerIndex != -1 || Interactable(Layers + "Delete"));
        // With the background current, Move refuses with a tip and its toggle turns back off.
        Run($"toggle {Tools}Move on");
        Assert.Equal("Select a layer other than background to use this tool", Tip());
        Assert.False(IsOn(Tools + "Move"));
        // After the list selects the background itself, picking a row again unselects it.
        Run("click " + Layers + "List/#1");
        // SelectLayer(-1) chooses the background from code.
        Get<LayerList>(Layers + "List").SelectLayer(-1);
        Run("click " + Layers + "List/#1");
        // The row sprites show the outcome: Dark on the background row, LayerSelected on row #1.
        Assert.Equal(("Dark", "LayerSelected"), (Get<Image>(Layers + "List/#0").overrideSprite.name, Get<Image>(Layers + "List/#1").overrideSprite.name));
    }

    [Fact]
    public void ReImport_AddsThePngAsANewCentredLayerOnEveryPart_ShownSelectedInTheList()
    {
        EnterEdit();
        var stripe = AddLayer(Body);
        Run($"pick \"{Png}\"");
        // ReImport adds the picked PNG to each of the three parts at position zero and its own
        // pixel size, and hides each part's AO object.
        Run("click Canvas/EditMenu/ReImport");
        foreach (var name in new[] { "Body", "SleeveL", "SleeveR" })
        {
            var layer = Part(name).Layers.Last();
            Assert.Equal((Vector2.zero, new Vector2(16f, 16f)), (layer.AnchoredPosition, layer.SizeDelta));
            Assert.False(Active(PartPath(name) + "/AO"));
        }
        // The selected part's list shows the new layer as the selected row; Delete removes that row.
        Func<string, bool> shownSelected = row => Get<Image>(Layers + "List/" + row).overrideSprite.name == "LayerSelected";
        // Body already has one layer, so the new layer is row #2.
        Assert.True(Active(Layers + "List/#2") && shownSelected("#2") && !shownSelected("#1"));
        Run("click " + Layers + "Delete");
        Assert.Equal(new[] { stripe }, Part("Body").Layers);
        Assert.False(Active(Layers + "List/#2"));
    }

    [Fact]
    public void Reset_TheCurrentLayer_ThenEveryLayerOfThePart()
    {
        EnterEdit();
        var (first, second) = (AddLayer(SleeveL), AddLayer(SleeveL));
        foreach (var row in new[] { "#2", "#1" })
        {
            // Rows #2 and then #1 each get a 30-degree Z rotation, so the first layer, on row #1,
            // is current at the end.
            Run($"click {Layers}List/{row}");
            Run($"toggle {Tools}Rotate on");
            Run($"type {Tools}RotatePicker/Z 30");
        }
        // Reset covers only the current layer: first returns to 0 while second keeps 30.
        Run("click " + Layers + "Reset");
        Assert.Equal((0f, 30f), (first.EulerAngle.z, second.EulerAngle.z));
        // ResetPart resets every layer of the part.
        Run("click " + Layers + "TitleBar/ResetPart");
        Assert.Equal(0f, second.EulerAngle.z);
        // The node tree's Reset leaves SleeveL unchanged.
        Get<UVMappingLayerNodeTree>("UVMapping").Reset();
        Assert.False(Part("SleeveL").Changed);
    }

    [Fact]
    public void Move_DragsTheLayer_UnderTheMoveCursor()
    {
        EnterEdit();
        var layer = AddLayer(SleeveL);
        // The added layer is the Layer(Clone) object under SleeveL's mask.
        var path = PartPath("SleeveL") + "/Mask/Layer(Clone)";
        Run($"toggle {Tools}Move on");
        // With Move on, entering the layer sets the cursor texture named MoveCursor.
        Run($"pointer enter {path} {At(path)}");
        Assert.Equal("MoveCursor", Cursor.StandInTexture.name);
        Drag(path, 160f, 80f);
        // At 16 screen pixels to a texture pixel, the (160, 80) drag moves the layer by (10, 5)
        // from its original position.
        Near(layer.OriAnchoredPosition + new Vector2(10f, 5f), layer.AnchoredPosition);
        // Leaving the layer clears the cursor.
        Run($"pointer exit {path} 0 0");
        Assert.Null(Cursor.StandInTexture);
        // The tool's Reset puts the layer back at OriAnchoredPosition.
        Run($"click {Tools}TitleBar/Reset");
        Assert.Equal(layer.OriAnchoredPosition, layer.AnchoredPosition);
    }

    [Fact]
    public void Rotate_ByThePicker_AndByAHandleDrag()
    {
        EnterEdit();
        var layer = AddLayer(SleeveL);
        Run($"toggle {Tools}Rotate on");
        // Rotate shows the rotate handles and hides the scale handles.
        Assert.True(Active(Assist + "Rotate0") && !Active(Assist + "Scale0"));
        // The frame is the layer and 10 UV pixels around; the rotate handles are 10 pixels out from its corners.
        Near(layer.transform.position + new Vector3(-448f, 448f), Find(Assist + "Rotate0").transform.position);
        Run($"type {Tools}RotatePicker/Z 30");
        Assert.Equal(30f, layer.EulerAngle.z);
        // The top-left handle goes a quarter turn counter-clockwise around the layer's centre.
        var v = Find(Assist + "Rotate0").transform.position - layer.transform.position;
        // The drag moves the handle from v to (-v.y, v.x), which is v turned 90 degrees
        // counter-clockwise, so 30 becomes 120 on the layer and in the picker.
        Drag(Assist + "Rotate0", -v.y - v.x, v.x - v.y);
        Assert.Equal((120f, "120"), ((float)Math.Round(layer.EulerAngle.z, 2), Text(Tools + "RotatePicker/Z")));
        Run($"click {Tools}TitleBar/Reset");
        Assert.Equal(Vector3.zero, layer.EulerAngle);
    }

    [Fact]
    public void Scale_ByTheInputs_AByHandleDrag_AndTheRatioLocked()
    {
        EnterEdit();
        var layer = AddLayer(SleeveL);
        var position = layer.AnchoredPosition;
        Run($"toggle {Tools}Scale on");
        // Typing 2 in X sets only the X scale.
        Run($"type {Tools}ScalePicker/X 2");
        Assert.Equal(new Vector3(2f, 1f, 1f), layer.Scale);
        // The top-right handle dragged twice by 2 x 1 UV pixels: the bottom-left corner stays.
        Drag(Assist + "Scale1", 32f, 16f);
        Drag(Assist + "Scale1", 32f, 16f);
        // The two drags total 4 x 2 UV pixels; with X scaled by 2 the unscaled size grows by 2
        // each way, to 18 x 18, and with the bottom-left corner fixed the position moves by half
        // the total, (2, 1).
        Near(new Vector2(18f, 18f), layer.SizeDelta);
        Near(position + new Vector2(2f, 1f), layer.AnchoredPosition);
        Run($"toggle {Tools}ScalePicker/Lock on");
        // With the ratio locked, Y 1.5 pulls X along at the 2:1 ratio to 3, and the X field shows
        // it.
        Run($"type {Tools}ScalePicker/Y 1.5");
        Assert.Equal((new Vector3(3f, 1.5f, 1f), "3"), (layer.Scale, Text(Tools + "ScalePicker/X")));
        Run($"click {Tools}TitleBar/Reset");
        Assert.Equal((Vector3.one, new Vector2(16f, 16f)), (layer.Scale, layer.SizeDelta));
    }

    [Fact]
    public void Colour_FromTheRingAndTheMarker_OnTheLayer_ThenOnThePartBase()
    {
        EnterEdit();
        var layer = AddLayer(SleeveL);
        const string marker = Tools + "ColorPicker/Square/Marker";
        Run($"toggle {Tools}Color on");
        // A press 130 screen pixels left of the ring's centre lies at 180 degrees of hue, and the
        // marker drag then leaves pure cyan on the layer.
        Run($"pointer down {Tools}ColorPicker/Ring {At(Tools + "ColorPicker/Ring", -130f, 0f)}");
        Drag(marker, 300f, 0f);
        Near(new Color(0f, 1f, 1f, 1f), layer.Color);

        // With the background row current, the marker colours the part's base and its mask instead
        // of a layer, red here.
        Run("click " + Layers + "List/#0");
        Drag(marker, 300f, 0f);
        Assert.Equal((Color.red, Color.red), (Part("SleeveL").Color, Get<Graphic>(PartPath("SleeveL") + "/Mask").color));
        // The tool's Reset gives the base back its white.
        Run($"click {Tools}TitleBar/Reset");
        Assert.Equal(Color.white, Part("SleeveL").Color);
    }

    [Fact]
    public void Alpha_TypedPercent_ClampedAt100()
    {
        EnterEdit();
        var layer = AddLayer(SleeveL);
        Run($"toggle {Tools}Alpha on");
        // The value is a percent: 40 becomes alpha 0.4.
        Run($"type {Tools}AlphaPicker/Value 40");
        Assert.Equal(0.4f, layer.Color.a, 3);
        // 150 clamps to 100, and the field is rewritten to 100.
        Run($"type {Tools}AlphaPicker/Value 150");
        Assert.Equal(("100", 1f), (Text(Tools + "AlphaPicker/Value"), layer.Color.a));
        Run($"type {Tools}AlphaPicker/Value 40");
        // Reset brings alpha back to 1 and the field to 100.
        Run($"click {Tools}TitleBar/Reset");
        Assert.Equal(("100", 1f), (Text(Tools + "AlphaPicker/Value"), layer.Color.a));
    }

    [Fact]
    public void Tools_WithNoPartSelected_TipToSelectAPartFirst_UntilItCloses()
    {
        EnterEdit();
        // With no part selected, the Scale toggle refuses: it shows the tip, turns itself off and
        // shows no handles.
        Run($"toggle {Tools}Scale on");
        Assert.Equal(Language.GetTips("SelectPartFirst"), Tip());
        Assert.False(IsOn(Tools + "Scale") || Active(UV + "/Parts/Assist"));
        // The tip closes after its animation (3 s of frames is plenty); parts can be selected again.
        Run("frames 180");
        Run($"pointer down {UV} {At(UV, 0f, Body)}");
        Assert.True(!Active("Canvas/Tips/Root") && Part("Body").Selected);
    }

    // ---- The rules the jobs rest on ----

    [Fact]
    public void PartLayerIndex_KeepsTheCurrentLayer_ThroughUpDownAndDelete()
    {
        EnterEdit();
        var part = Part("Body");
        for (int i = 0; i < 3; i++)
        {
            // Layers a, b and c are added straight on the part; one frame runs before their order
            // is checked.
            part.AddLayer(new Texture2D(4, 4), "x");
        }
        Run("frames 1");
        var (a, b, c) = (part.Layers[0], part.Layers[1], part.Layers[2]);
        // LayerUp(i) moves layer i one place toward the front and LayerDown(i) one place back:
        // [a,b,c] becomes [b,a,c] and then [a,b,c] again, with c still current.
        part.LayerUp(1);
        part.LayerDown(0);
        Assert.Same(c, part.CurrentLayer);
        // Moving the current layer itself: [a,c,b], and the index follows c to 1.
        part.LayerUp(2);
        Assert.Equal((1, c), (part.LayerIndex, part.CurrentLayer));
        // [c,a,b], and the index follows c to 0.
        part.LayerDown(0);
        Assert.Equal((0, c), (part.LayerIndex, part.CurrentLayer));
        part.LayerIndex = 1;
        // Deleting a at index 1 leaves [c,b]; the index stays 1 and now names b.
        part.DeleteLayer();
        Assert.Equal((1, b), (part.LayerIndex, part.CurrentLayer));
        // After a delete too, the layers draw in the list's order.
        part.LayerUp(1);
        Assert.True(b.transform.GetSiblingIndex() < c.transform.GetSiblingIndex());
        part.LayerIndex = 1;
        part.DeleteLayer();
        // Two deletes empty the part: LayerIndex becomes -1 and CanEdit false.
        part.DeleteLayer();
        Assert.Equal((-1, false), (part.LayerIndex, part.CanEdit));
    }

    [Fact]
    public void LayerRows_OnlyTheEndsLoseUpOrDown_AlsoAfterADelete()
    {
        EnterEdit();
        AddLayer(Body);
        AddLayer(Body);
        AddLayer(Body);
        // Three layers, then Delete removes the current one, which is the last added, leaving rows
        // #1 and #2.
        Run("click " + Layers + "Delete");
        // With two rows, the first has no Up and the last no Down, while the two facing buttons
        // stay usable.
        void Ends() => Assert.Equal(new[] { false, true, true, false }, new[] { "#1/Up", "#1/Down", "#2/Up", "#2/Down" }.Select(r => Interactable(Layers + "List/" + r)));
        Ends();
        Run("click " + Layers + "List/#2/Up");
        Ends();
        Run("click " + Layers + "List/#1/Down");
        Ends();
    }

    [Fact]
    public void FindCenter_IsTheAlphaWeightedCentroid_FromTheTexturesCentre()
    {
        var texture = new Texture2D(8, 4);
        texture.SetPixel(1, 1, Color.white);
        texture.SetPixel(6, 2, Color.white);
        texture.SetPixel(7, 0, new Color(1f, 1f, 1f, 0.2f));
        var mask = Ui("Mask", null, 0f, 0f, 8f, 4f);
        AddImage(mask, Sprite.Create(texture, new Rect(0f, 0f, 8f, 4f), Vector2.one / 2));
        var centre = mask.AddComponent<FindCenter>().CenterPosition();
        // The alphas 1, 1 and 0.2 sum to 2.2; x sums 1 + 6 + 7×0.2 = 8.4 and y sums 1 + 2 + 0 = 3;
        // half the 8 x 4 size is then taken off, so the result is measured from the texture's
        // centre.
        Near(new Vector2(8.4f / 2.2f - 4f, 3f / 2.2f - 2f), centre);
    }

    [Fact]
    public void FindCenter1_TakesTheWidestOpaqueSample_InPixelsFromTheCentre_OfAWideTexture()
    {
        var texture = new Texture2D(16, 8);
        texture.SetPixel(0, 0, Color.white);
        for (int x = 8; x <= 12; x++) for (int y = 2; y <= 6; y++) texture.SetPixel(x, y, Color.white);
        var find = Ui("Mask", null, 0f, 0f, 16f, 8f).AddComponent<FindCenter>();
        find.gameObject.AddComponent<RawImage>().texture = texture;
        (find.flag, find.step) = (Ui("Flag", null, 0f, 0f, 1f, 1f).transform, 8);
        // The 5 x 5 block spans x 8 to 12 and y 2 to 6, with centre (10, 4); less the centre (8,
        // 4) that gives (2, 0), and the lone pixel at (0, 0) does not pull it.
        Assert.Equal(new Vector2(2f, 0f), find.CenterPosition1());
        // The flag is moved to the same point.
        Assert.Equal(new Vector2(2f, 0f), ((RectTransform)find.flag).anchoredPosition);
    }

    [Fact]
    public void Follow_CopiesOnlyTheAspectsOfItsFlags()
    {
        var target = Ui("Target", null, 30f, 40f, 50f, 60f);
        AddImage(target, BlankSprite("S", 4, Color.white)).color = Color.red;
        var follower = Ui("Follower", null, 0f, 0f, 10f, 10f);
        var image = AddImage(follower);
        var follow = follower.AddComponent<Follow>();
        follow.beFollow = target.AddComponent<BeFollow>();
        follow.followType = FollowType.Rect | FollowType.Color;
        // The target is made inactive to show that Rect and Color still copy position, size and
        // colour from it, while the sprite and the active state are left alone.
        target.SetActive(false);
        follow.FollowTarget();
        var rect = (RectTransform)follower.transform;
        Assert.Equal((new Vector2(30f, 40f), new Vector2(50f, 60f), Color.red), (rect.anchoredPosition, rect.sizeDelta, image.color));
        Assert.True(image.sprite == null && follower.activeSelf);
        follow.followType = FollowType.Image | FollowType.Active;
        image.color = Color.blue;
        // With Image and Active set, the sprite and the target's inactive state are copied, and
        // the colour set on the follower stays.
        follow.FollowTarget();
        Assert.True(image.sprite != null && !follower.activeSelf && image.color == Color.blue);
    }

    [Fact]
    public void Assist_FrameIsTheScaledLayerPlusExtend_AndBack_LockRatioKeepsThePosition()
    {
        // Start makes Common.Instance, whose LockRatio is used below.
        Start();
        var layerObject = Ui("Layer", null, 5f, 6f, 100f, 50f);
        AddImage(layerObject);
        layerObject.AddComponent<BeFollow>();
        var layer = layerObject.AddComponent<Layer>();
        layer.Scale = new Vector3(2f, 1f, 1f);
        layer.EulerAngle = new Vector3(0f, 0f, 30f);
        var frame = Ui("Assist", null, 0f, 0f, 1f, 1f);
        var assist = frame.AddComponent<ScaleAndRotateAssist>();
        assist.caculater = Ui("Calculator", null, 0f, 0f, 1f, 1f).AddComponent<Follow>();
        assist.caculater.followType = FollowType.Rect;
        assist.SetRectTransformByLayer(layer);
        var rect = (RectTransform)frame.transform;
        // The frame is the scaled size plus 10 on each side: 100×2 + 20 = 220 and 50×1 + 20 = 70;
        // the position and the 30-degree turn are copied.
        Assert.Equal((new Vector2(220f, 70f), new Vector2(5f, 6f)), (rect.sizeDelta, rect.anchoredPosition));
        Assert.Equal(30f, rect.localRotation.eulerAngles.z, 3);
        assist.SetRectTransform(new Vector2(7f, 8f), new Vector2(260f, 90f));
        // Setting the frame back divides out the scale: (260 − 20) / 2 = 120 and 90 − 20 = 70, and
        // the layer takes the new position.
        Assert.Equal((new Vector2(120f, 70f), new Vector2(7f, 8f)), (layer.SizeDelta, layer.AnchoredPosition));
        Common.Instance.LockRatio = true;
        assist.SetRectTransform(new Vector2(1f, 1f), new Vector2(220f, 70f));
        // With LockRatio on, the 220 x 70 frame gives back 100 x 50, and the layer stays at (7, 8)
        // instead of moving to (1, 1).
        Assert.Equal((new Vector2(100f, 50f), new Vector2(7f, 8f)), (layer.SizeDelta, layer.AnchoredPosition));
    }

    [Fact]
    public void ColorPicker_HueFromTheRingsAngle_SaturationAndValueFromTheMarker()
    {
        Start();
        // The picker and its parent are activated by hand, and one frame runs so the picker can
        // set itself up.
        Find(Tools + "ColorPicker").transform.parent.gameObject.SetActive(true);
        Find(Tools + "ColorPicker").SetActive(true);
        Run("frames 1");
        var picker = Get<ColorPicker>(Tools + "ColorPicker");
        Color picked = default;
        picker.OnValueChanged = c => picked = c;
        picker.SetColor(Color.red);
        var centre = (Vector2)picker.hueRing.transform.position;
        // A press 50 pixels from the centre is off the ring, and the callback does not fire.
        picker.OnPointerDown(new PointerEventData { position = centre + new Vector2(0f, 50f) });
        Assert.Equal(default, picked);
        picker.OnPointerDown(new PointerEventData { position = centre + new Vector2(0f, -140f) });
        // 140 pixels straight down is 270 degrees, hue 0.75, which at full saturation and value is
        // (0.5, 0, 1).
        Assert.Equal(new Color(0.5f, 0f, 1f), picked);
        picker.colorCircle.OnDrag(new PointerEventData { position = centre + new Vector2(127f, -0.5f) });
        // With the hue kept, this marker position halves the value, giving (0.25, 0, 0.5).
        Near(new Color(0.25f, 0f, 0.5f), picked);
        // A ring with neither a texture nor a sprite paints nothing.
        AddImage(Ui("Ring", null, 0f, 0f, 10f, 10f)).gameObject.AddComponent<HueRing>();
        Run("frames 1");
        // An exception would be written to the console, and Start redirects the console into Log.
        Assert.DoesNotContain("NullReferenceException", Log.ToString());
    }
}
