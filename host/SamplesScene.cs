// Stands in for Unity's part: the designer project's tool and sample scenes, in one: AssetBundleViewer
// on the shipped config bundle, AddressablesDemo, the file-open samples, the virtual cameras and
// PngToGLB, each with the objects and persistent calls its scene gives it.
using System;
using System.IO;
using System.Linq;
using Cinemachine;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Host.SceneKit;
using VC = VirtualCamera.VirtualCameraType;

namespace Host
{
    public static class SamplesScene
    {
        public static void Build()
        {
            DesignerScene.SetIdentity();
            Scene.Building = true;
            var canvasObject = Ui("Canvas", null, 0f, 0f, 1920f, 1080f);
            PlaceOverlay(canvasObject.AddComponent<Canvas>());
            var c = canvasObject.transform;
            int row = 0;
            Transform Row(string name) => Ui(name, c, 0f, 480f - 120f * row++, 1800f, 100f).transform;
            void Buttons(Transform parent, params (string, UnityEngine.Events.UnityAction)[] calls)
            {
                for (int i = 0; i < calls.Length; i++)
                {
                    MakeButton(parent, calls[i].Item1, -600f + 200f * i, 0f, 180f, 60f, calls[i].Item1, calls[i].Item2);
                }
            }

            // AssetBundleViewer: the shipped catalog's config bundle, by path and by file:// URL (the
            // Url field takes another, e.g. on 127.0.0.1).
            var viewerRow = Row("Viewer");
            var viewer = viewerRow.gameObject.AddComponent<AssetBundleViewer>();
            var catalog = JObject.Parse(File.ReadAllText(Path.Combine(Application.dataPath, "aa", "catalog.json")));
            viewer.filePath = Path.Combine(Application.dataPath, (string)catalog["Bundles"].First(b => (string)b["BundleName"] == "config")["InternalId"]);
            viewer.url = new Uri(viewer.filePath).AbsoluteUri;
            MakeInput(viewerRow, "Url", 500f, 0f, 600f, 60f).onEndEdit.AddListener(url => viewer.url = url);
            Buttons(viewerRow, ("LocalText", viewer.GetLocalBundleTextAsset), ("FromWeb", viewer.GetBundleAssetsFormWeb),
                ("CheckCache", () => viewer.CheckCache("3.2.0", typeof(TextAsset))));

            // AddressablesDemo: four objects the config of the remote catalog turns on or off.
            var demoRow = Row("Demo");
            var demo = demoRow.gameObject.AddComponent<AddressablesDemo>();
            demo.text = Label(demoRow, "", 400f, 60f, "Text");
            demo.gameObjects = Enumerable.Range(0, 4).Select(i => Ui("Item" + i, demoRow, 250f + 60f * i, 0f, 50f, 50f)).ToList();
            demo.gameObjects.ForEach(go => go.SetActive(false));
            Buttons(demoRow, ("CheckUpdate", demo.CheckUpdate), ("Show2", () => demo.Show("2")), ("TestCache", demo.TestCache));

            // The file-open samples: each button opens the file dialog (the host's pick) and shows what
            // was picked in its output.
            var files = Row("Files");
            var image = MakeButton(files, "OpenImage", -600f, 0f, 180f, 60f, "Image", null).gameObject.AddComponent<CanvasSampleOpenFileImage>();
            image.output = Ui("Output", image.transform, 0f, -60f, 100f, 100f).AddComponent<RawImage>();
            MakeButton(files, "OpenText", -200f, 0f, 180f, 60f, "Text", null).gameObject.AddComponent<CanvasSampleOpenFileText>().output = Label(files, "", 300f, 60f, "Text");
            MakeButton(files, "OpenTexts", 200f, 0f, 180f, 60f, "Texts", null).gameObject.AddComponent<CanvasSampleOpenFileTextMultiple>().output = Label(files, "", 300f, 60f, "Texts");

            // Virtual cameras: the New and Edit pair and one more by name; a target to look at and follow.
            var cameras = Go("VirtualCameras", null);
            var vc = cameras.AddComponent<VirtualCamera>();
            foreach (var name in new[] { "VcNew", "VcEdit", "VcSide" })
            {
                Go(name, cameras.transform).AddComponent<CinemachineVirtualCamera>().gameObject.SetActive(false);
            }
            Set(vc, "m_VCNew", cameras.transform.Find("VcNew").gameObject);
            Set(vc, "m_VCEdit", cameras.transform.Find("VcEdit").gameObject);
            var target = Go("Target", null).transform;
            Buttons(Row("Cameras"), ("Side", () => vc.ShowVirtualCamera("VcSide", true)), ("PushNew", () => vc.StackShow(VC.New)),
                ("PushEdit", () => vc.StackShow(VC.Edit)), ("HideNew", () => vc.StackHide(VC.New)), ("HideEdit", () => vc.StackHide(VC.Edit)),
                ("Target", () =>
                {
                    vc.SetVirtualCameraLookAtTarget(VC.New, target);
                    vc.SetVirtualCameraFollowTarget(VC.New, target);
                    Debug.Log("VcNew looks at " + vc.GetVirtualCameraLookAtTarget(VC.New).name + ", follows " + vc.GetVirtualCameraFollowTarget(VC.New).name);
                }));

            // PngToGLB walks Assets/Art/Clothes at start. It loads each clothes model from Resources as
            // <res>/<res> (<res>/<res>_B for spring-bone clothes): the designer's prefabs under those keys.
            var resources = ClothesCatalog.Read(Application.dataPath);
            DesignerPrefabs.Register(resources);
            foreach (var resource in resources)
            {
                foreach (var name in new[] { resource.Name, resource.Name + "_B" })
                {
                    if (Prefabs.TryGet(name, out var prefab))
                    {
                        Prefabs.Register(resource.Name + "/" + name, prefab);
                    }
                }
            }
            var tool = Go("PngToGLB", null).AddComponent<PngToGLB>();
            tool.mainCamera = Go("Main Camera", null).AddComponent<Camera>();
            tool.screenshotCamera = Go("ScreenshotCamera", null).AddComponent<Camera>();
            tool.screenshotCamera.targetTexture = new RenderTexture(512, 512, 24);
            tool.root = Go("Models", null).transform;
        }
    }
}
