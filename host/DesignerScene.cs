// Stands in for Unity's part: the clothes designer's scene, as the editor saved it. Build() makes
// every object in code (UIManager and everything its fields reach, cameras, model roots, the UV
// editor, the pop panels), gives each component the references the scripts read, wires the listeners
// a scene wires (persistent: made while Scene.Building is true) and registers the prefabs.
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    /// <summary>
    /// Every builder here is static and is reached only through Build. Build makes the objects
    /// top-down, lets each helper return the component it configured, and assigns those components
    /// to UIManager's fields near the end, so every reference points at an object that already
    /// exists.
    /// </summary>
    public static class DesignerScene
    {
        /// <summary>
        /// SetIdentity copies this, ProductName and Version into Application. Build calls it before
        /// anything else, so code that reads Application's identity while the scene is being built
        /// already sees these values.
        /// </summary>
        public const string CompanyName = "UGC";
        public const string ProductName = "ClothesDesigner";
        /// <summary>The app version; it keys the style config in the data.</summary>
        public const string Version = "3.2.0";

        // Placeholder art of the scene.
        static Sprite white;
        /// <summary>
        /// White and dark are created at the start of Build and read by the helper builders for
        /// backgrounds and overlays. The helpers therefore depend on Build having run its first
        /// lines; tinted variants come from each image's color, not from new sprites.
        /// </summary>
        static Sprite dark;

        /// <summary>
        /// Public so the identity can be set without building the scene; Build calls it as its
        /// first step.
        /// </summary>
        public static void SetIdentity()
        {
            Application.companyName = CompanyName;
            Application.productName = ProductName;
            Application.version = Version;
        }

        /// <summary>
        /// Builds the designer scene and registers its prefabs; Scene.Load() then awakens it. Returns
        /// the UIManager.
        /// </summary>
        public static UIManager Build()
        {
            SetIdentity();
            // The earlier value is kept and restored at the end, so a caller that was already
            // building keeps its own flag. Everything created between here and that restore is
            // made with the flag true, which is what makes the listeners added below persistent.
            bool building = Scene.Building;
            Scene.Building = true;
            white = BlankSprite("White", 4, Color.white);
            dark = BlankSprite("Dark", 4, new Color(0.2f, 0.2f, 0.2f, 1f));

            // The catalog list drives three things below: the registered model prefabs, the main
            // camera's starting pose and the set of virtual cameras.
            var resources = ClothesCatalog.Read(Application.dataPath);
            // Prefabs are registered before any scene object is created, so OnePartGroup and each
            // resource's model names are already in Prefabs when the scene is awakened later.
            DesignerPrefabs.Register(resources);

            // The UIManager comes first, so its Awake puts the edit menu in preview mode before the
            // canvas is enabled.
            var uiManagerObject = Go("UIManager", null);
            var uiManager = uiManagerObject.AddComponent<UIManager>();

            var mainCamera = Go("Main Camera", null);
            var modelCamera = mainCamera.AddComponent<Camera>();
            modelCamera.clearFlags = CameraClearFlags.SolidColor;
            // FirstOrDefault yields null for an empty catalog. In that case the camera keeps its
            // default position and rotation instead of taking the first resource's pose.
            var first = resources.FirstOrDefault();
            if (first != null)
            {
                mainCamera.transform.position = first.Position;
                // The catalog's rotation is taken as Euler angles in degrees; for example, (10,
                // 180, 0) becomes a pitch of 10 followed by a half turn about Y.
                mainCamera.transform.rotation = Quaternion.Euler(first.Rotation);
            }
            // RayCheck sits on the main camera's object and receives that camera and the UIManager
            // as plain references.
            var rayCheck = mainCamera.AddComponent<RayCheck>();
            rayCheck.modelCamera = modelCamera;
            rayCheck.uiMain = uiManager;

            // Built right after the main camera: one inactive virtual camera per distinct name in
            // the catalog, with the first preview camera switched on.
            BuildVirtualCameras(resources);

            var screenshot = Go("ScreenshotCamera", null);
            var screenshotCamera = screenshot.AddComponent<Camera>();
            screenshotCamera.clearFlags = CameraClearFlags.SolidColor;
            // The clear colour has zero alpha, so wherever the screenshot camera draws no model
            // the picture stays fully transparent.
            screenshotCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
            // This same camera is also passed to the edit menu as its ScreenshotCamera inside
            // BuildEditMenu.
            screenshot.AddComponent<VirtualCameraForScreenshot>().camera = screenshotCamera;

            // The cover camera gets no pose or target here; it is only handed to the upload panel
            // through BuildPanels.
            var cover = Go("CoverCamera", null);
            var coverCamera = cover.AddComponent<Camera>();
            coverCamera.clearFlags = CameraClearFlags.SolidColor;

            // Models: the root ModelGenerater tweens, and the preview, part and export roots.
            var models = Go("Models", null);
            var modelGenerater = models.AddComponent<ModelGenerater>();
            // Root is the single parent of the preview, part and export roots, so moving Root
            // carries all three sets of models together.
            var modelRoot = Go("Root", models.transform);
            modelGenerater.root = modelRoot.transform;
            modelGenerater.previewRoot = Go("Preview", modelRoot.transform).transform;
            modelGenerater.partRoot = Go("Part", modelRoot.transform).transform;
            // The preview and part roots are also handed to the model view's Drag below, so
            // dragging acts on the same transforms ModelGenerater fills.
            modelGenerater.exportRoot = Go("Export", modelRoot.transform).transform;
            // The backdrop behind the models: the ray of RayCheck lands on it off the model.
            var plane = Go("PlaneBg", null);
            // The backdrop uses the same 3DModel layer that DesignerPrefabs.Model gives every
            // part, so a ray limited to that layer still hits something when it misses the
            // clothes.
            plane.layer = LayerMask.NameToLayer("3DModel");
            plane.transform.position = new Vector3(0f, 1.35f, -1f);
            // A box 20 by 20 wide but only 0.01 deep acts as a flat wall far wider than the row of
            // parts, which are spaced 0.35 apart.
            plane.AddComponent<BoxCollider>().size = new Vector3(20f, 20f, 0.01f);

            // The UV mapping node tree renders the parts' RT side into the model's texture.
            var uvMapping = Go("UVMapping", null);
            // The node tree receives its camera, canvas, roots and material as fields, one at a
            // time below and in BuildEditMenu. Nothing is called on it here, so the fields only
            // need to be set before the scene is awakened.
            var nodeTree = uvMapping.AddComponent<UVMappingLayerNodeTree>();
            var rtCameraObject = Go("RTCamera", uvMapping.transform);
            var rtCamera = rtCameraObject.AddComponent<Camera>();
            rtCamera.orthographic = true;
            rtCamera.clearFlags = CameraClearFlags.SolidColor;
            // A transparent clear leaves every texel that no part layer covers at alpha 0.
            rtCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
            // The mask is a single bit at the UI layer's index, so this camera draws only that
            // layer; with Unity's default UI layer 5 the mask is 1 << 5 = 32.
            rtCamera.cullingMask = 1 << LayerMask.NameToLayer("UI");
            // 1024 by 1024 matches the size OnePartGroup gives both halves of each part, so a
            // follower that copies its source's rect lands at the same spot in this canvas.
            var rtCanvasObject = Ui("RTCanvas", uvMapping.transform, 0f, 0f, 1024f, 1024f);
            var rtCanvas = rtCanvasObject.AddComponent<Canvas>();
            rtCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            rtCanvas.worldCamera = rtCamera;
            rtCanvasObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1024f, 1024f);
            var rtParts = Ui("Parts", rtCanvasObject.transform, 0f, 0f, 1024f, 1024f);
            nodeTree.rt_camera = rtCamera;
            nodeTree.rt_canvas = rtCanvas;
            // The RT halves of the part groups belong under this Parts object. The UI halves have
            // their own root, which BuildEditMenu sets on the same node tree.
            nodeTree.rtEditorRoot = rtParts.transform;
            nodeTree.innerLineM = new Material(Shader.Find("UI/Default")) { name = "InnerLine" };
            // ModelGenerater is handed the very camera object the node tree got, not a second
            // camera.
            modelGenerater.rt_camera = rtCamera;

            // The canvas: an overlay canvas over the whole screen (1920x1080).
            var canvasObject = Ui("Canvas", null, 0f, 0f, 1920f, 1080f);
            var canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            PlaceOverlay(canvas);
            // All anchored positions in the builders below, such as the top bar at (300, 500), are
            // in this 1920 by 1080 reference space, whose edges lie at ±960 and ±540.
            canvasObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920f, 1080f);
            // c is the main canvas's transform and the parent passed to nearly every builder
            // below.
            var c = canvasObject.transform;
            // Besides the RT canvas, the node tree also needs the on-screen canvas.
            nodeTree.ui_canvas = canvas;

            // The model view: the model camera's picture; dragging turns the models.
            var modelView = Ui("ModelView", c, 0f, 0f, 900f, 1000f);
            // The raw image starts with alpha 0, so nothing shows until its colour is changed
            // elsewhere.
            modelView.AddComponent<RawImage>().color = new Color(1f, 1f, 1f, 0f);
            var modelPreview = modelView.AddComponent<ModelPreview>();
            modelPreview.oriPos = Vector2.zero;
            // ModelPreview is given two anchored positions: the origin and a point 480 units to
            // the left.
            modelPreview.leftPos = new Vector2(-480f, 0f);
            // Drag's modelHe is the preview root and its modelColloder the part root, both created
            // with ModelGenerater above.
            var drag = modelView.AddComponent<Drag>();
            drag.modelHe = modelGenerater.previewRoot;
            drag.modelColloder = modelGenerater.partRoot;

            // Besides returning the menu, BuildEditMenu fills UIManager's btnSave, btnExportPng
            // and btnBackToPreview. That is why those three fields are absent from the block of
            // assignments at the end.
            var editMenu = BuildEditMenu(c, uiManager, modelGenerater, nodeTree, screenshotCamera);
            // The generator and the edit menu point at each other: the menu received
            // modelGenerater inside BuildEditMenu, and the generator gets the menu here.
            modelGenerater.clothesEditMenu = editMenu;

            // Style type toggles.
            var styleType = Ui("StyleType", c, -760f, 460f, 360f, 60f);
            // Both variables exist before the toggles because each listener names its own toggle.
            // A lambda reads the variable when it fires, and by then MakeToggle has returned and
            // the variable holds the toggle.
            Toggle cartoon = null;
            Toggle western = null;
            cartoon = MakeToggle(styleType.transform, "Cartoon", -90f, 0f, 170f, 56f, "Cartoon", _ => uiManager.OnStyleBtnClick(cartoon));
            western = MakeToggle(styleType.transform, "Western", 90f, 0f, 170f, 56f, "Western", _ => uiManager.OnStyleBtnClick(western));

            // Menu one: the garment areas.
            var menuOneObject = Ui("MenuOne", c, -880f, 0f, 120f, 400f);
            var menuOne = menuOneObject.AddComponent<ClothesMenuOne>();
            // Same late read as the style toggles: the lambda looks up menuOne.up only when
            // clicked, after this assignment has completed.
            menuOne.up = MakeToggle(menuOneObject.transform, "Up", 0f, 120f, 110f, 110f, "Top", _ => menuOne.OnToggleChanged(menuOne.up));
            menuOne.mid = MakeToggle(menuOneObject.transform, "Mid", 0f, 0f, 110f, 110f, "Bottom", _ => menuOne.OnToggleChanged(menuOne.mid));
            menuOne.down = MakeToggle(menuOneObject.transform, "Down", 0f, -120f, 110f, 110f, "Shoes", _ => menuOne.OnToggleChanged(menuOne.down));

            // Menu two: the styles of the chosen area, from an item template.
            var menuTwoObject = Ui("MenuTwo", c, -640f, 0f, 340f, 760f);
            var menuTwo = menuTwoObject.AddComponent<ClothesMenuTwo>();
            menuTwo.root = menuTwoObject;
            var grid = Ui("Grid", menuTwoObject.transform, 0f, 40f, 340f, 680f);
            menuTwo.layout = grid.AddComponent<GridLayoutGroup>();
            // The template is created as a child of the grid, whose GridLayoutGroup arranges that
            // grid's children.
            menuTwo.itemTemplate = BuildMenuTwoItemTemplate(grid.transform);
            menuOne.menuTwo = menuTwo;
            // The button is made with no listener. The two added next run in the order they were
            // added: UIManager.OnEdit first, then EnableBtnAfter on the button's own object.
            var edit = MakeButton(menuTwoObject.transform, "Edit", 0f, -350f, 300f, 60f, "Edit", null);
            var editAfter = edit.gameObject.AddComponent<EnableButtonAfter>();
            edit.onClick.AddListener(uiManager.OnEdit);
            edit.onClick.AddListener(editAfter.EnableBtnAfter);
            menuTwo.editBtn = edit;

            // The sex choice of a style with both cuts.
            var menuSexObject = Ui("MenuSex", c, -640f, 420f, 340f, 60f);
            var menuSex = menuSexObject.AddComponent<ClothesMenuSex>();
            menuSex.root = menuSexObject;
            menuSex.male = MakeToggle(menuSexObject.transform, "Male", -85f, 0f, 160f, 56f, "Male", _ => menuSex.OnSelectMale(menuSex.male));
            menuSex.female = MakeToggle(menuSexObject.transform, "Female", 85f, 0f, 160f, 56f, "Female", _ => menuSex.OnSelectFemale(menuSex.female));
            // A shared ToggleGroup makes switching one cut on switch the other off, so male and
            // female are never both on.
            var sexGroup = menuSexObject.AddComponent<ToggleGroup>();
            menuSex.male.group = sexGroup;
            menuSex.female.group = sexGroup;

            var menuVersion = BuildVersionMenu(c);

            // The name label starts empty and sits at y 470, 70 units below the top edge of the
            // 1080-high reference.
            var clothesName = Label(c, "", 600f, 50f, "ClothesName");
            ((RectTransform)clothesName.transform).anchoredPosition = new Vector2(0f, 470f);
            // The version text sits at (860, -520), near the bottom-right corner, and starts
            // empty.
            var version = Tmp(c, "Version", "", 860f, -520f, 200f, 30f);

            // Top bar.
            var topBar = Ui("TopBar", c, 300f, 500f, 900f, 70f);
            // These listeners call UIManager methods directly. Like every listener added in Build,
            // they are persistent.
            MakeButton(topBar.transform, "Import", -300f, 0f, 160f, 60f, "Import", uiManager.ImportMemory);
            MakeButton(topBar.transform, "Upload", -120f, 0f, 160f, 60f, "Upload", uiManager.UploadToShop);
            MakeButton(topBar.transform, "ExportFolder", 60f, 0f, 160f, 60f, "Export folder", uiManager.ChangeExportRootPath);

            var userInfo = BuildUserInfo(c, uiManager);

            // The window tool buttons: sprite-swap buttons (MyButton) on the title bar.
            var winTools = Ui("WinTools", c, 900f, 500f, 120f, 70f);
            // The quit button is the only window tool made, and it becomes the single element of
            // UIManager.winToolbtns below.
            var quit = BuildWinButton(winTools.transform, "Quit", 0f, uiManager.OnAppQuit);

            var devTools = Ui("DevTools", c, 860f, -300f, 200f, 400f);
            MakeButton(devTools.transform, "GetFiles", 0f, 150f, 190f, 50f, "Get files", uiManager.GetFilesAsync);
            MakeButton(devTools.transform, "DownloadS3", 0f, 90f, 190f, 50f, "Download", uiManager.DownLoadFileFromS3);
            MakeButton(devTools.transform, "FilterGLB", 0f, 30f, 190f, 50f, "Filter GLB", uiManager.FilterGLB);
            var alphaImageObject = Ui("AlphaImage", devTools.transform, 0f, -100f, 100f, 100f);
            var alphaImage = AddImage(alphaImageObject);
            // The lambda captures alphaImage, so every click passes that same image to LoadAlpha.
            MakeButton(devTools.transform, "LoadAlpha", 0f, -30f, 190f, 50f, "Load alpha", () => uiManager.LoadAlpha(alphaImage));

            // The pop panels are added after the rest of the canvas's UI. A later sibling draws
            // over earlier ones, so a shown panel appears on top.
            BuildPanels(c, coverCamera);

            var log = Go("LogSDK", null);
            // ActiveLogSDK lives on its own root object and has no references to set.
            log.AddComponent<ActiveLogSDK>();

            // Setting these fields runs no code. The components only start working when Scene.Load
            // awakens the scene after Build returns.
            uiManager.menuOne = menuOne;
            uiManager.menuTwo = menuTwo;
            uiManager.menuSex = menuSex;
            uiManager.menuVersion = menuVersion;
            uiManager.editMenu = editMenu;
            uiManager.modelGenerater = modelGenerater;
            uiManager.tog_cartoon = cartoon;
            uiManager.tog_western = western;
            uiManager.modelPreview = modelPreview;
            uiManager.version = version;
            uiManager.clothesName = clothesName;
            uiManager.winToolbtns = new List<GameObject> { quit };
            uiManager.userinfo = userInfo;

            // Restores the flag saved at the start, so listeners added after Build are no longer
            // marked persistent.
            Scene.Building = building;
            // Only the UIManager is returned; the other scene objects are roots or its
            // descendants.
            return uiManager;
        }

        /// <summary>One virtual camera for each camera name the catalog uses, placed where it says.</summary>
        static void BuildVirtualCameras(List<ClothesResource> resources)
        {
            // One VirtualCamera component on the root holds the two chosen camera objects in its
            // private fields, set below.
            var root = Go("VirtualCameras", null);
            var virtualCamera = root.AddComponent<VirtualCamera>();
            // names remembers which camera names were already created. A name used by several
            // resources, or used as both preview and edit name, gets a single object placed at the
            // pose of the first resource that names it.
            var names = new List<string>();
            foreach (var resource in resources)
            {
                // Example: resource A has preview "P" and edit "E", and resource B has "P" and
                // "E2". This loop makes P and E at A's pose and E2 at B's pose, then skips B's
                // second "P".
                foreach (var name in new[] { resource.VcPreview, resource.VcEdit })
                {
                    // A null or empty name means the resource names no camera for that role, so no
                    // object is made for it.
                    if (string.IsNullOrEmpty(name) || names.Contains(name))
                    {
                        continue;
                    }
                    names.Add(name);
                    var vc = Go(name, root.transform);
                    vc.transform.position = resource.Position;
                    vc.transform.rotation = Quaternion.Euler(resource.Rotation);
                    vc.AddComponent<CinemachineVirtualCamera>();
                    // Every camera starts inactive; only the preview camera chosen below is
                    // switched on.
                    vc.SetActive(false);
                }
            }
            // The first non-empty names in catalog order win. If the first resource's VcPreview is
            // empty and the second's is "P", preview is "P".
            var preview = resources.Select(r => r.VcPreview).FirstOrDefault(n => !string.IsNullOrEmpty(n));
            var editing = resources.Select(r => r.VcEdit).FirstOrDefault(n => !string.IsNullOrEmpty(n));
            // Set writes the private field by name. With no preview name in the catalog the field
            // gets null; otherwise Find returns the child made above, which is unique because each
            // name was created once.
            Set(virtualCamera, "m_VCNew", preview != null ? root.transform.Find(preview).gameObject : null);
            Set(virtualCamera, "m_VCEdit", editing != null ? root.transform.Find(editing).gameObject : null);
            if (preview != null)
            {
                // Only the preview camera is made active, so the edit camera and any others stay
                // off at start.
                root.transform.Find(preview).gameObject.SetActive(true);
            }
        }

        static GameObject BuildMenuTwoItemTemplate(Transform grid)
        {
            var item = Ui("Item", grid, 0f, 280f, 320f, 110f);
            AddImage(item, dark);
            var button = item.AddComponent<Button>();
            var menuItem = item.AddComponent<MenuTwoItem>();
            var icon = Ui("Icon", item.transform, -100f, 0f, 100f, 100f);
            menuItem.icon = AddImage(icon);
            menuItem.clothesName = Label(item.transform, "", 200f, 40f, "Name");
            ((RectTransform)menuItem.clothesName.transform).anchoredPosition = new Vector2(50f, 0f);
            var selected = Ui("Selected", item.transform, 0f, 0f, 320f, 110f);
            // A yellow overlay at 30% opacity marks the chosen item and starts hidden.
            AddImage(selected, white).color = new Color(0.98f, 1f, 0f, 0.3f);
            selected.SetActive(false);
            menuItem.selected = selected;
            // The listener targets this item's own OnClick. Unity remaps references inside an
            // instantiated object to the copy, so each copy of the template calls its own
            // MenuTwoItem.
            button.onClick.AddListener(menuItem.OnClick);
            return item;
        }

        static ClothesVersionMenu BuildVersionMenu(Transform c)
        {
            var menuObject = Ui("MenuVersion", c, 0f, -440f, 600f, 100f);
            var menu = menuObject.AddComponent<ClothesVersionMenu>();
            menu.root = menuObject;
            // -300 is half the list's 600 width with a minus sign, which is the list's left edge
            // in its own space.
            menu.leftX = -300f;
            var list = Ui("List", menuObject.transform, 0f, 0f, 600f, 100f);
            menu.layout = list;

            var item = Ui("Version", list.transform, 0f, 0f, 120f, 80f);
            // The item's own image is fully transparent; it only gives the button something to
            // hit.
            AddImage(item, white).color = new Color(1f, 1f, 1f, 0f);
            item.AddComponent<Button>();
            var versionItem = item.AddComponent<VersionMenuItem>();
            var bg = Ui("Bg", item.transform, 0f, 0f, 120f, 80f);
            versionItem.imageBg = AddImage(bg);
            var checkMark = Ui("Check", item.transform, 0f, 0f, 120f, 80f);
            versionItem.imageBgSelect = AddImage(checkMark);
            // The check image starts hidden.
            checkMark.SetActive(false);
            versionItem.checkMark = checkMark;
            versionItem.label = Tmp(item.transform, "Label", "", 0f, 0f, 120f, 80f);
            // The red point's centre at (50, 30) sits 10 units inside the top-right corner of the
            // 120 by 80 item, whose corner is at (60, 40).
            var redPoint = Ui("RedPoint", item.transform, 50f, 30f, 16f, 16f);
            AddImage(redPoint, white).color = Color.red;
            redPoint.SetActive(false);
            versionItem.redPoint = redPoint;
            // Square and round backgrounds come in a normal and a selected colour; the selected
            // yellow matches the other selection overlays in this scene.
            versionItem.bg = BlankSprite("VersionBg", 4, new Color(0.3f, 0.3f, 0.3f, 1f));
            versionItem.bgSelect = BlankSprite("VersionBgSelect", 4, new Color(0.98f, 1f, 0f, 1f));
            versionItem.roundBg = BlankSprite("VersionRoundBg", 4, new Color(0.3f, 0.3f, 0.3f, 1f));
            versionItem.roundBgSelect = BlankSprite("VersionRoundBgSelect", 4, new Color(0.98f, 1f, 0f, 1f));
            menu.itemTemplate = versionItem;
            return menu;
        }

        static UserInfo BuildUserInfo(Transform c, UIManager uiManager)
        {
            var userObject = Ui("User", c, 700f, 500f, 300f, 70f);
            var user = userObject.AddComponent<UserInfo>();
            var login = MakeButton(userObject.transform, "Login", 0f, 0f, 200f, 60f, "Login", uiManager.Login);
            user.loginBtnRoot = login.gameObject;
            // The status text is the login button's own child Text, found with inactive children
            // included.
            user.loginState = login.GetComponentInChildren<Text>(true);
            var head = Ui("HeadIcon", userObject.transform, 0f, 0f, 300f, 70f);
            var icon = Ui("Icon", head.transform, -110f, 0f, 60f, 60f);
            user.headIcon = icon.AddComponent<RawImage>();
            user.userName = Label(head.transform, "", 200f, 30f, "Name");
            ((RectTransform)user.userName.transform).anchoredPosition = new Vector2(40f, 15f);
            user.userID = Label(head.transform, "", 200f, 30f, "ID");
            ((RectTransform)user.userID.transform).anchoredPosition = new Vector2(40f, -15f);
            // The logout button is made with no caption.
            MakeButton(head.transform, "LogOut", 120f, 0f, 60f, 60f, null, user.LogOut);
            // Head and name start hidden and the login button shown, which is the logged-out look.
            head.SetActive(false);
            user.HeadIconRoot = head;
            var logOut = Ui("LogOutConfirm", userObject.transform, 0f, -120f, 300f, 160f);
            AddImage(logOut, dark);
            MakeButton(logOut.transform, "Confirm", -70f, -40f, 130f, 50f, "Logout", user.OnLogOut, true);
            // Cancel only hides the confirm box and calls no UserInfo method.
            MakeButton(logOut.transform, "Cancel", 70f, -40f, 130f, 50f, "Cancel", () => logOut.SetActive(false), true);
            logOut.SetActive(false);
            user.logOutRoot = logOut;
            return user;
        }

        static GameObject BuildWinButton(Transform parent, string name, float x, UnityEngine.Events.UnityAction onClick)
        {
            var go = Ui(name, parent, x, 0f, 60f, 60f);
            var image = AddImage(go, BlankSprite(name + "Normal", 4, Color.white));
            var button = go.AddComponent<MyButton>();
            button.target = image;
            // Hovering shows the yellow sprite, while disabled and selected reuse the normal
            // sprite, so hover is the only state that looks different.
            var state = new SpriteState
            {
                highlightedSprite = BlankSprite(name + "Highlighted", 4, Color.yellow),
                disabledSprite = image.sprite,
                selectedSprite = image.sprite,
            };
            button.m_SpriteState = state;
            // MyButton's click event is read by field name and cast to its event type before the
            // listener is added.
            var onClickEvent = (MyButton.ButtonClickedEvent)Get(button, "m_OnClick");
            onClickEvent.AddListener(onClick);
            return go;
        }

        static ClothesEditMenu BuildEditMenu(Transform c, UIManager uiManager, ModelGenerater modelGenerater, UVMappingLayerNodeTree nodeTree, Camera screenshotCamera)
        {
            // The edit menu covers the whole 1920 by 1080 canvas from the origin, so its children
            // use canvas coordinates directly.
            var menuObject = Ui("EditMenu", c, 0f, 0f, 1920f, 1080f);
            var menu = menuObject.AddComponent<ClothesEditMenu>();
            var m = menuObject.transform;
            menu.uiManager = uiManager;
            menu.modelGenerater = modelGenerater;
            menu.nodeTree = nodeTree;
            menu.ScreenshotCamera = screenshotCamera;

            // The edit-mode buttons, greyed out in preview mode.
            uiManager.btnSave = MakeButton(m, "Save", 100f, 500f, 140f, 60f, "Save", menu.SaveToXml);
            uiManager.btnExportPng = MakeButton(m, "SavePng", 250f, 500f, 140f, 60f, "PNG", menu.SavePng);
            MakeButton(m, "ExportGLB", 400f, 500f, 140f, 60f, "Export", menu.ExportGLB);
            MakeButton(m, "ReImport", 550f, 500f, 140f, 60f, "Re-import", menu.ReImportPng);
            uiManager.btnBackToPreview = MakeButton(m, "Back", -100f, 500f, 140f, 60f, "Back", uiManager.BackToPreview);

            // The tools: toggles, the title bar with the tool's reset button, the pickers.
            var tools = Ui("Tools", m, -820f, 0f, 260f, 800f);
            menu.functionButtonsRoot = tools;
            var t = tools.transform;
            // The toggles are made with no listener and wired just below. Each listener passes its
            // own toggle read from the menu's field, so the fields must be set before any toggle
            // fires.
            menu.tog_move = MakeToggle(t, "Move", 0f, 300f, 240f, 60f, "Move", null, true);
            menu.tog_rotate = MakeToggle(t, "Rotate", 0f, 230f, 240f, 60f, "Rotate", null, true);
            menu.tog_scale = MakeToggle(t, "Scale", 0f, 160f, 240f, 60f, "Scale", null, true);
            menu.tog_color = MakeToggle(t, "Color", 0f, 90f, 240f, 60f, "Color", null, true);
            menu.tog_alpha = MakeToggle(t, "Alpha", 0f, 20f, 240f, 60f, "Opacity", null, true);
            menu.tog_move.onValueChanged.AddListener(_ => menu.OnMove(menu.tog_move));
            menu.tog_rotate.onValueChanged.AddListener(_ => menu.OnRotate(menu.tog_rotate));
            menu.tog_scale.onValueChanged.AddListener(_ => menu.OnScale(menu.tog_scale));
            menu.tog_color.onValueChanged.AddListener(_ => menu.OnColor(menu.tog_color));
            menu.tog_alpha.onValueChanged.AddListener(_ => menu.OnAlpha(menu.tog_alpha));
            var titleBar = Ui("TitleBar", t, 0f, 380f, 260f, 60f);
            menu.functionTitleBar = (RectTransform)titleBar.transform;
            menu.functionTitleBarName = Label(titleBar.transform, "", 180f, 60f, "Name");
            // The reset button is made with no listener here.
            menu.functionResetBtn = MakeButton(titleBar.transform, "Reset", 100f, 0f, 60f, 60f, "Reset", null, true);

            // Each picker gets the toggle of its tool. Every picker sits at x 330 and at the same
            // height as its toggle: colour at 90, rotate at 230, scale at 160 and alpha at 20.
            menu.colorPicker = BuildColorPicker(t, menu.tog_color);
            menu.rotatePicker = BuildRotatePicker(t, menu.tog_rotate);
            menu.scalePicker = BuildScalePicker(t, menu.tog_scale);
            menu.alphaPicker = BuildAlphaPicker(t, menu.tog_alpha);

            // The UV editor: the parts' UI side goes under Parts; a pointer down on it is passed to
            // every part.
            var uv = Ui("UV", m, 400f, 0f, 1024f, 1024f);
            AddImage(uv, dark);
            // PointClick sits on the UV backdrop, below the Parts root that holds the part groups'
            // UI halves.
            uv.AddComponent<PointClick>();
            menu.uvTextureRoot = uv;
            var parts = Ui("Parts", uv.transform, 0f, 0f, 1024f, 1024f);
            // The menu and the node tree share this same Parts transform as their UI editor root.
            menu.uiEditorRoot = parts.transform;
            nodeTree.uiEditorRoot = parts.transform;
            // The assist is built after the pickers because it needs the rotate picker. It is made
            // under Parts, so its handles live in the layers' space.
            menu.scaleAndRotateAssist = BuildAssist(parts.transform, menu.rotatePicker);

            // The layers of the selected part.
            var layers = Ui("Layers", m, -500f, 0f, 360f, 800f);
            menu.layerRoot = layers;
            var l = layers.transform;
            var layerTitle = Ui("TitleBar", l, 0f, 370f, 360f, 60f);
            menu.layerTitleBar = (RectTransform)layerTitle.transform;
            KeyLabel(layerTitle.transform, "Layer", 200f, 60f);
            // Reset-part calls the menu directly; the layer reset button further down is made with
            // no listener.
            menu.resetPartBtn = MakeButton(layerTitle.transform, "ResetPart", 140f, 0f, 70f, 50f, "Reset", menu.ResetPart, true);
            // The layer list and its row template come from BuildLayerList below.
            menu.layerList = BuildLayerList(l);
            menu.addLayerBtn = MakeButton(l, "Add", -120f, -370f, 110f, 50f, "AddLayer", menu.OnAddLayer, true);
            menu.deleteLayerBtn = MakeButton(l, "Delete", 0f, -370f, 110f, 50f, "Delete", menu.DeleteLayer, true);
            menu.resetLayerBtn = MakeButton(l, "Reset", 120f, -370f, 110f, 50f, "Reset", null, true);
            return menu;
        }

        static ColorPicker BuildColorPicker(Transform parent, Toggle toggle)
        {
            var pickerObject = Ui("ColorPicker", parent, 330f, 90f, 320f, 320f);
            AddImage(pickerObject, dark);
            var picker = pickerObject.AddComponent<ColorPicker>();
            picker.root = pickerObject;
            picker.toggle = toggle;
            var ring = Ui("Ring", pickerObject.transform, 0f, 0f, 300f, 300f);
            // The hue ring starts as a blank 256 by 256 texture with zero alpha.
            ring.AddComponent<RawImage>().texture = BlankTexture("HueRing", 256, 256, new Color(0f, 0f, 0f, 0f));
            picker.hueRing = ring.AddComponent<HueRing>();
            var square = Ui("Square", pickerObject.transform, 0f, 0f, 256f, 256f);
            AddImage(square, white);
            var marker = Ui("Marker", square.transform, 0f, 0f, 16f, 16f);
            var markerRect = (RectTransform)marker.transform;
            markerRect.anchorMin = Vector2.zero;
            markerRect.anchorMax = Vector2.zero;
            // With both anchors at the square's bottom-left corner, (255, 255) puts the marker on
            // the last pixel at the top-right of the 256-unit square.
            markerRect.anchoredPosition = new Vector2(255f, 255f);
            AddImage(marker, white);
            picker.colorCircle = marker.AddComponent<ColorCircle>();
            // The picker's object starts hidden; the other pickers stay active here.
            pickerObject.SetActive(false);
            return picker;
        }

        static RotatePicker BuildRotatePicker(Transform parent, Toggle toggle)
        {
            var pickerObject = Ui("RotatePicker", parent, 330f, 230f, 240f, 70f);
            AddImage(pickerObject, dark);
            var picker = pickerObject.AddComponent<RotatePicker>();
            picker.root = pickerObject;
            picker.toggle = toggle;
            picker.zInput = TmpInput(pickerObject.transform, "Z", 0f, 0f, 200f, 50f);
            return picker;
        }

        static ScalePicker BuildScalePicker(Transform parent, Toggle toggle)
        {
            var pickerObject = Ui("ScalePicker", parent, 330f, 160f, 320f, 70f);
            AddImage(pickerObject, dark);
            var picker = pickerObject.AddComponent<ScalePicker>();
            picker.root = pickerObject;
            picker.toggle = toggle;
            // X at -100, Y at 20 and the lock toggle at 120 sit side by side in the 320-wide bar.
            picker.xInput = TmpInput(pickerObject.transform, "X", -100f, 0f, 100f, 50f);
            picker.yInput = TmpInput(pickerObject.transform, "Y", 20f, 0f, 100f, 50f);
            picker.lockRatio = MakeToggle(pickerObject.transform, "Lock", 120f, 0f, 50f, 50f, null, null);
            return picker;
        }

        static AlphaPicker BuildAlphaPicker(Transform parent, Toggle toggle)
        {
            var pickerObject = Ui("AlphaPicker", parent, 330f, 20f, 240f, 70f);
            AddImage(pickerObject, dark);
            var picker = pickerObject.AddComponent<AlphaPicker>();
            picker.root = pickerObject;
            picker.toggle = toggle;
            picker.valueInput = TmpInput(pickerObject.transform, "Value", 0f, 0f, 200f, 50f);
            return picker;
        }

        /// <summary>
        /// The frame with rotate and scale handles around the current layer, in the layers' space (under
        /// the parts' root), and the calculator that follows the layer's rect for the handles' maths.
        /// </summary>
        /// <summary>Anchors a handle at a corner of the frame, so that it follows the frame's size.</summary>
        static GameObject Corner(GameObject handle, Vector2 corner)
        {
            var rect = (RectTransform)handle.transform;
            var anchored = rect.anchoredPosition;
            // Maps a corner from the -1..1 range to the 0..1 anchor range. For example, (-1, 1)
            // becomes (0, 1), the top-left, and (1, -1) becomes (1, 0), the bottom-right.
            rect.anchorMin = rect.anchorMax = (corner + Vector2.one) / 2;
            // The offset read before the anchors moved is written back, so it now counts from the
            // chosen corner instead of from the centre.
            rect.anchoredPosition = anchored;
            return handle;
        }

        static ScaleAndRotateAssist BuildAssist(Transform parts, RotatePicker rotatePicker)
        {
            // The calculator is a plain Follow that copies only a rect. The assist does its handle
            // maths through it.
            var calculator = Ui("Calculator", parts, 0f, 0f, 100f, 100f);
            var follow = calculator.AddComponent<Follow>();
            follow.followType = FollowType.Rect;
            var assistObject = Ui("Assist", parts, 0f, 0f, 120f, 120f);
            var assist = assistObject.AddComponent<ScaleAndRotateAssist>();
            assist.caculater = follow;
            assist.rotatePicker = rotatePicker;
            // The corners run clockwise from the top-left, so index i means the same corner for
            // both the rotate and the scale handles.
            var corners = new[] { new Vector2(-1f, 1f), new Vector2(1f, 1f), new Vector2(1f, -1f), new Vector2(-1f, -1f) };
            for (int i = 0; i < corners.Length; i++)
            {
                // Each rotate handle is pushed 10 units outward from its corner; for i = 0 it sits
                // at (-10, 10) from the top-left.
                var rotater = Corner(Ui("Rotate" + i, assistObject.transform, corners[i].x * 10f, corners[i].y * 10f, 24f, 24f), corners[i]);
                // A transparent 24-unit hit area carries a visible 32-unit cursor child, which the
                // Rotater receives.
                AddImage(rotater, white).color = new Color(1f, 1f, 1f, 0f);
                var cursor = Ui("Cursor", rotater.transform, 0f, 0f, 32f, 32f);
                AddImage(cursor, white);
                rotater.AddComponent<Rotater>().virtualCursur = cursor;
            }
            for (int i = 0; i < corners.Length; i++)
            {
                // Scale handles sit exactly on their corners. They are created after the rotaters,
                // so they are later siblings and draw over them.
                var scaler = Corner(Ui("Scale" + i, assistObject.transform, 0f, 0f, 16f, 16f), corners[i]);
                AddImage(scaler, white);
                // The direction is the corner vector itself; for example, the bottom-right scaler
                // gets (1, -1).
                scaler.AddComponent<Scaler>().direction = corners[i];
            }
            return assist;
        }

        static LayerList BuildLayerList(Transform layers)
        {
            var listObject = Ui("List", layers, 0f, 0f, 340f, 660f);
            var list = listObject.AddComponent<LayerList>();
            var normal = Ui("NormalRect", layers, 0f, 0f, 340f, 660f);
            var color = Ui("ColorRect", layers, 0f, -160f, 340f, 340f);
            // The list receives two reference rects: a full 660-high one and a 340-high one moved
            // down by 160.
            list.normalRectTransform = (RectTransform)normal.transform;
            list.colorRectTransform = (RectTransform)color.transform;

            // The template row, the part's background; copies are the layers' rows.
            var row = Ui("Row", listObject.transform, 0f, 290f, 330f, 70f);
            AddImage(row, dark);
            var button = row.AddComponent<Button>();
            // Only the selected state gets a sprite, the yellow used for selections elsewhere.
            button.spriteState = new SpriteState { selectedSprite = BlankSprite("LayerSelected", 4, new Color(0.98f, 1f, 0f, 1f)) };
            var item = row.AddComponent<LayerItem>();
            var preview = Ui("Preview", row.transform, -130f, 0f, 60f, 60f);
            item.preview = AddImage(preview);
            item.layerName = MakeInput(row.transform, "Name", 0f, 0f, 180f, 50f);
            // Bind makes a persistent call to a static method with the row as argument. In a
            // copied row it refers to that copy's own LayerItem.
            item.up = MakeButton(row.transform, "Up", 120f, 15f, 50f, 30f, "Up", Bind<LayerItem>(item, LayerUp)).gameObject;
            item.down = MakeButton(row.transform, "Down", 120f, -15f, 50f, 30f, "Down", Bind<LayerItem>(item, LayerDown)).gameObject;
            var lockFlag = Ui("Lock", row.transform, 120f, 0f, 40f, 40f);
            AddImage(lockFlag, white);
            item.lockFlag = lockFlag;
            button.onClick.AddListener(Bind<LayerItem>(item, LayerSelected));
            item.layerName.onEndEdit.AddListener(Bind<LayerItem, string>(item, LayerNameChanged));
            list.template = item;
            return list;
        }

        // The rows' persistent calls: the row's list with the row as argument.
        static void LayerSelected(LayerItem item) => item.gameObject.GetComponentInParent<LayerList>(true).OnLayerSelected(item);
        /// <summary>
        /// GetComponentInParent with true also searches inactive objects, so a row finds its list
        /// even while the list is hidden. Each copy resolves the list it sits under, not the
        /// template's.
        /// </summary>
        static void LayerUp(LayerItem item) => item.gameObject.GetComponentInParent<LayerList>(true).OnLayerUp(item);
        static void LayerDown(LayerItem item) => item.gameObject.GetComponentInParent<LayerList>(true).OnLayerDown(item);
        static void LayerNameChanged(LayerItem item, string name) => item.gameObject.GetComponentInParent<LayerList>(true).OnLayerNameChanged(item);
        /// <summary>
        /// Same upward lookup for a clothing row, which finds its UIChooseClothingPanel even when
        /// that panel is inactive.
        /// </summary>
        static void ChooseSelected(ChooseClothesItem item) => item.gameObject.GetComponentInParent<UIChooseClothingPanel>(true).SelectItem(item);

        /// <summary>A pop panel: the component's object stays active (its Awake sets Instance); its
        /// root child is what Show and Close toggle.</summary>
        static (T panel, Transform root) Panel<T>(Transform c, string name, float w, float h) where T : UIPopBase<T>
        {
            // The panel's object stays active and only its Root child is hidden, so the
            // component's Awake still runs when the scene awakens.
            var panelObject = Ui(name, c, 0f, 0f, w, h);
            var panel = panelObject.AddComponent<T>();
            var root = Ui("Root", panelObject.transform, 0f, 0f, w, h);
            AddImage(root, dark);
            root.SetActive(false);
            panel.root = root;
            return (panel, root.transform);
        }

        static void BuildPanels(Transform c, Camera coverCamera)
        {
            // Confirm, No and Cancel sit at x -180, 0 and 180 in the 600-wide box, the same layout
            // the save panel uses.
            var (pop, popRoot) = Panel<UIPopPanel>(c, "PopPanel", 600f, 360f);
            pop.title = Label(popRoot, "", 560f, 50f, "Title");
            ((RectTransform)pop.title.transform).anchoredPosition = new Vector2(0f, 120f);
            pop.tips = Label(popRoot, "", 560f, 120f, "Tips");
            pop.Yes = MakeButton(popRoot, "Yes", -180f, -130f, 160f, 60f, "Confirm", pop.OnComfirm, true);
            pop.No = MakeButton(popRoot, "No", 0f, -130f, 160f, 60f, "No", pop.OnNo);
            pop.Cancel = MakeButton(popRoot, "Cancel", 180f, -130f, 160f, 60f, "Cancel", pop.OnCancel, true);

            var (save, saveRoot) = Panel<UISaveXMLPanel>(c, "SaveXMLPanel", 600f, 360f);
            save.tips = Label(saveRoot, "", 560f, 50f, "Tips");
            ((RectTransform)save.tips.transform).anchoredPosition = new Vector2(0f, 120f);
            save.NamingXML = TmpInput(saveRoot, "Name", 0f, 20f, 500f, 60f);
            save.Yes = MakeButton(saveRoot, "Yes", -180f, -130f, 160f, 60f, "Save", save.OnComfirm, true);
            save.No = MakeButton(saveRoot, "No", 0f, -130f, 160f, 60f, "No", save.OnNo);
            save.Cancel = MakeButton(saveRoot, "Cancel", 180f, -130f, 160f, 60f, "Cancel", save.OnCancel, true);

            var (export, exportRoot) = Panel<UIExportPopPanel>(c, "ExportPanel", 700f, 700f);
            var exportCover = Ui("Cover", exportRoot, 0f, 100f, 512f, 400f);
            // The export cover is a raw image above the name field.
            export.cover = exportCover.AddComponent<RawImage>();
            export.NamingGlbAndCover = TmpInput(exportRoot, "Name", 0f, -170f, 500f, 60f);
            export.Yes = MakeButton(exportRoot, "Yes", -120f, -280f, 200f, 60f, "Export", export.OnComfirm, true);
            export.Cancel = MakeButton(exportRoot, "Cancel", 120f, -280f, 200f, 60f, "Cancel", export.OnCancel, true);

            var (login, loginRoot) = Panel<UILoginPopPanel>(c, "LoginPanel", 600f, 400f);
            login.tips = Label(loginRoot, "", 560f, 50f, "Tips");
            ((RectTransform)login.tips.transform).anchoredPosition = new Vector2(0f, -60f);
            login.inputKey = MakeInput(loginRoot, "Key", 0f, 60f, 500f, 60f);
            var loginYes = MakeButton(loginRoot, "Yes", -120f, -150f, 200f, 60f, "Login", login.OnComfirm, true);
            // The login button's caption Text is kept so the panel can change it.
            login.btnText = loginYes.GetComponentInChildren<Text>(true);
            // A loading image inside the login button starts hidden with an Animation to drive it.
            var loading = Ui("Loading", loginYes.transform, 0f, 0f, 50f, 50f);
            AddImage(loading, white);
            login.ani = loading.AddComponent<Animation>();
            loading.SetActive(false);
            MakeButton(loginRoot, "Cancel", 120f, -150f, 200f, 60f, "Cancel", login.OnCancel, true);
            MakeButton(loginRoot, "Link", 0f, 150f, 300f, 40f, "Get a key", login.StartUrl);

            var (uploadPop, uploadPopRoot) = Panel<UIUploadPopPanel>(c, "UploadPopPanel", 600f, 360f);
            // This tip is the only panel text that is set here rather than at run time.
            uploadPop.tips = Label(uploadPopRoot, "Please log in to upload to the shop", 560f, 120f, "Tips");
            uploadPop.Yes = MakeButton(uploadPopRoot, "Yes", -120f, -130f, 200f, 60f, "Login", uploadPop.OnComfirm, true);
            uploadPop.Cancel = MakeButton(uploadPopRoot, "Cancel", 120f, -130f, 200f, 60f, "Cancel", uploadPop.OnCancel, true);
            MakeButton(uploadPopRoot, "Link", 0f, 130f, 300f, 40f, "Shop", uploadPop.OpenLink);

            // The upload panel has its own builder because of its cover pair and slots.
            BuildUploadPanel(c, coverCamera);

            var (rate, rateRoot) = Panel<UIUploadRatePanel>(c, "UploadRatePanel", 500f, 200f);
            rate.tips = Label(rateRoot, "", 460f, 60f, "Tips");
            ((RectTransform)rate.tips.transform).anchoredPosition = new Vector2(0f, 40f);
            // The rate label starts at "0%".
            rate.rate = Label(rateRoot, "0%", 460f, 60f, "Rate");
            ((RectTransform)rate.rate.transform).anchoredPosition = new Vector2(0f, -40f);

            BuildChooseClothingPanel(c);

            var (path, pathRoot) = Panel<UIChangeExportPathPanel>(c, "ExportPathPanel", 800f, 300f);
            path.currentPathInput = MakeInput(pathRoot, "Path", 0f, 40f, 700f, 60f);
            // The path's text as shown, which the panel scrolls back to the start.
            path.currentPath = Label(path.currentPathInput.transform, "", 700f, 60f, "Text");
            // Change calls ChangePath and Close calls Close, both on the path panel.
            MakeButton(pathRoot, "Change", -120f, -100f, 200f, 60f, "ExportFolder", path.ChangePath, true);
            MakeButton(pathRoot, "Close", 120f, -100f, 200f, 60f, "Cancel", path.Close, true);

            var (readMe, readMeRoot) = Panel<UIPopReadMePanel>(c, "ReadMePanel", 800f, 600f);
            // The read-me text label is not stored on the panel.
            Label(readMeRoot, "", 760f, 480f, "Text");
            MakeButton(readMeRoot, "Close", 0f, -250f, 200f, 60f, "Confirm", readMe.Close, true);

            var (tips, tipsRoot) = Panel<UITips>(c, "Tips", 600f, 80f);
            tips.tips = Tmp(tipsRoot, "Text", "", 0f, 0f, 580f, 70f);
            // The rise of a tip: up by endY over its duration, then the panel closes.
            tips.moveToUpAnimation = tipsRoot.gameObject.AddComponent<Animation>();
            // AnimationEvents sits on the same object as the Animation, which is where the clip's
            // event is sent, so CloseUITips is found.
            tipsRoot.gameObject.AddComponent<AnimationEvents>();
            var rise = new AnimationClip();
            // Duration and endY are read from the UITips component just added, so its field values
            // shape the rise. With duration 1 and endY 100, y climbs from 0 to 100 over one
            // second.
            rise.SetCurve("", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(tips.duration, tips.endY)));
            // The event fires at the same time as the last key, so the tip closes exactly when the
            // rise ends.
            rise.AddEvent(new AnimationEvent { time = tips.duration, functionName = nameof(AnimationEvents.CloseUITips) });
            tips.moveToUpAnimation.clip = rise;
        }

        static void BuildUploadPanel(Transform c, Camera coverCamera)
        {
            var (upload, root) = Panel<UIUploadPanel>(c, "UploadPanel", 1200f, 800f);
            upload.coverCamera = coverCamera;
            var coverObject = Ui("Cover", root, -350f, 150f, 400f, 400f);
            upload.cover = coverObject.AddComponent<RawImage>();
            // The cover and its frame are paired both ways, as Pair does in DesignerPrefabs, but
            // the frame copies raw-image content instead of rect, image and colour.
            var coverBe = coverObject.AddComponent<BeFollow>();
            var frame = Ui("CoverFrame", root, -350f, 150f, 400f, 400f);
            frame.AddComponent<RawImage>();
            var frameFollow = frame.AddComponent<Follow>();
            frameFollow.followType = FollowType.Raw;
            frameFollow.beFollow = coverBe;
            coverBe.follow = frameFollow;
            // The panel's BeFollow list holds only the cover.
            upload.beFollow = new List<BeFollow> { coverBe };
            upload.coverTips = Label(root, "", 380f, 40f, "CoverTips").gameObject;
            ((RectTransform)upload.coverTips.transform).anchoredPosition = new Vector2(-350f, -80f);
            // The three flags share y -130 at x -500, -350 and -200, and all start hidden.
            upload.flagACG = BuildFlag(root, "FlagACG", "ACG", -500f);
            upload.flagRealistic = BuildFlag(root, "FlagRealistic", "Realistic", -350f);
            upload.flagBoth = BuildFlag(root, "FlagBoth", "Both", -200f);
            upload.coverPathError = Label(root, "", 380f, 40f, "CoverPathError").gameObject;
            ((RectTransform)upload.coverPathError.transform).anchoredPosition = new Vector2(-350f, -180f);
            upload.coverPathError.SetActive(false);
            upload.avatarName = TmpInput(root, "Name", 200f, 300f, 500f, 60f);
            upload.uploadBtn = MakeButton(root, "Upload", 100f, -330f, 200f, 60f, "Upload", null, true);
            var uploadAfter = upload.uploadBtn.gameObject.AddComponent<EnableButtonAfter>();
            // Upload runs first and then EnableBtnAfter, in the order the two were added.
            upload.uploadBtn.onClick.AddListener(upload.Upload);
            upload.uploadBtn.onClick.AddListener(uploadAfter.EnableBtnAfter);
            var loading = Ui("Loading", upload.uploadBtn.transform, 0f, 0f, 50f, 50f);
            AddImage(loading, white);
            upload.loadingAni = loading.AddComponent<Animation>();
            loading.SetActive(false);
            upload.resetBtn = MakeButton(root, "Reset", 320f, -330f, 200f, 60f, "Reset", upload.Clear, true);
            MakeButton(root, "ReadMe", 520f, 350f, 120f, 50f, "?", upload.ShowReadMe);
            MakeButton(root, "Link", -100f, -330f, 200f, 60f, "Shop", upload.OpenURL);
            MakeButton(root, "Close", 560f, 370f, 60f, 50f, "X", upload.Close);

            var items = Ui("Items", root, 250f, 20f, 800f, 400f);
            // x = (i - 1) * 260 places the slots at -260, 0 and 260; at 240 wide each, that leaves
            // 20-unit gaps.
            for (int i = 0; i < 3; i++)
            {
                // Each slot takes one style and sex, as the scene sets them: cartoon female, cartoon male,
                // western female.
                var slot = BuildUploadItem(items.transform, "Item" + i, (i - 1) * 260f, upload);
                // i = 0 and 1 are cartoon and i = 2 western; only i = 1 is male. This gives
                // cartoon female, cartoon male and western female.
                slot.styleType = i < 2 ? StyleType.Cartoon : StyleType.Western;
                slot.sex = i == 1 ? Sex.Male : Sex.Female;
                // Slots are appended to the panel's own items list, so that list must already
                // exist when the component is added.
                upload.items.Add(slot);
            }
        }

        static GameObject BuildFlag(Transform root, string name, string text, float x)
        {
            var flag = Ui(name, root, x, -130f, 140f, 40f);
            AddImage(flag, white);
            Label(flag.transform, text, 140f, 40f);
            // Flags start hidden; the label is a child, so hiding the flag hides its text too.
            flag.SetActive(false);
            return flag;
        }

        static UIUploadItem BuildUploadItem(Transform parent, string name, float x, UIUploadPanel panel)
        {
            var itemObject = Ui(name, parent, x, 0f, 240f, 380f);
            AddImage(itemObject, dark);
            var item = itemObject.AddComponent<UIUploadItem>();
            var coverObject = Ui("Cover", itemObject.transform, 0f, 60f, 220f, 220f);
            item.cover = coverObject.AddComponent<RawImage>();
            item.noCover = Label(itemObject.transform, "No cover", 220f, 40f, "NoCover").gameObject;
            item.noCover.SetActive(false);
            // The lambdas capture this slot's item and the panel, so each slot's buttons pass
            // their own slot.
            item.selectGlbBtn = MakeButton(itemObject.transform, "Select", 0f, -120f, 200f, 60f, "+", () => panel.SelectGlb(item));
            var info = Ui("Info", itemObject.transform, 0f, -120f, 240f, 120f);
            item.glbName = Label(info.transform, "", 220f, 40f, "Name");
            item.setAsCover = MakeButton(info.transform, "SetCover", -60f, -40f, 110f, 40f, "Cover", () => panel.SetAsGlbCover(item));
            MakeButton(info.transform, "Delete", 60f, -40f, 110f, 40f, "Delete", () => panel.DeleteGlb(item), true);
            // The info group overlaps the select button's position and starts hidden.
            info.SetActive(false);
            item.glbIInfo = info;
            return item;
        }

        static void BuildChooseClothingPanel(Transform c)
        {
            var (choose, root) = Panel<UIChooseClothingPanel>(c, "ChooseClothingPanel", 1000f, 800f);
            var content = Ui("Content", root, 0f, 40f, 940f, 620f);
            choose.content = content.transform;
            var itemObject = Ui("Item", content.transform, 0f, 250f, 900f, 110f);
            AddImage(itemObject, dark);
            var button = itemObject.AddComponent<Button>();
            var item = itemObject.AddComponent<ChooseClothesItem>();
            var cover = Ui("Cover", itemObject.transform, -390f, 0f, 100f, 100f);
            item.cover = cover.AddComponent<RawImage>();
            item.noCoverTip = Label(itemObject.transform, "No cover", 100f, 40f, "NoCover").gameObject;
            ((RectTransform)item.noCoverTip.transform).anchoredPosition = new Vector2(-390f, 0f);
            var select = Ui("Select", itemObject.transform, 0f, 0f, 900f, 110f);
            AddImage(select, white).color = new Color(0.98f, 1f, 0f, 0.3f);
            select.SetActive(false);
            item.selectRect = select;
            item.fileName = Label(itemObject.transform, "", 260f, 40f, "FileName");
            ((RectTransform)item.fileName.transform).anchoredPosition = new Vector2(-180f, 0f);
            item.clothesName = Tmp(itemObject.transform, "ClothesName", "", 80f, 0f, 220f, 40f);
            item.sex = Tmp(itemObject.transform, "Sex", "", 240f, 0f, 100f, 40f);
            item.styleName = Tmp(itemObject.transform, "Style", "", 370f, 0f, 140f, 40f);
            // As with the layer rows, this persistent call carries the item, so each copy of the
            // template selects itself.
            button.onClick.AddListener(Bind<ChooseClothesItem>(item, ChooseSelected));
            // The template row is hidden; rows for found files are copies of it.
            itemObject.SetActive(false);
            choose.templete = item;
            // The no-resource message starts hidden.
            var tips = Label(root, "No resource found", 600f, 60f, "Tips").gameObject;
            tips.SetActive(false);
            choose.tips = tips;
            MakeButton(root, "Confirm", -120f, -340f, 200f, 60f, "Confirm", choose.OnConfirm, true);
            MakeButton(root, "Close", 120f, -340f, 200f, 60f, "Cancel", choose.Close, true);
        }
    }
}
