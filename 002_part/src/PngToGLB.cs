/*
 * On start, turns each PNG under Art/Clothes into an exported GLB model and a cover image. It
 * registers the glTF extension factories and loads the clothing records. For each texture it
 * instantiates the matching prefab under root, applies the texture and exports it with the
 * record's info.json. It then renders from the record's camera pose and destroys the model,
 * waiting 50 ms after the render and 50 ms after the destroy.
 */
using DIYAvatar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using CKUnityGLTF;
using GLTF.Schema;
public class PngToGLB : MonoBehaviour
{
    public Camera screenshotCamera;
    public Camera mainCamera;
    public Transform root;
    async void Start()
    {
       await Png2GLB();

    }
    /// <summary>
    /// 遍历设置所有子对象图层
    /// </summary>
    /// <param name="trans"></param>
    /// <param name="targetLayer"></param>
    private void ChangeLayer(Transform trans, string targetLayer)
    {
        // A missing layer ends the call without changing any object.
        if (LayerMask.NameToLayer(targetLayer) == -1)
        {
            Debug.Log("Layer Not Exist,Please add LayerName Manually");
            return;
        }
        trans.gameObject.layer = LayerMask.NameToLayer(targetLayer);
        foreach (Transform child in trans) ChangeLayer(child, targetLayer);
    }
    private List<ClothesInfo> mds = new List<ClothesInfo>();
    async Task Png2GLB()
    {

        ConfigJsonExtensionFactory cjef = new ConfigJsonExtensionFactory();
        MToonMaterialExtensionFactory mmef = new MToonMaterialExtensionFactory();
        MeshFilterAndMeshColliderExtensionFactory mfmcef = new MeshFilterAndMeshColliderExtensionFactory();
        DIYSpringBoneInfosExtensionFactory disef = new DIYSpringBoneInfosExtensionFactory();
        GLTFProperty.RegisterExtension(mmef);
        GLTFProperty.RegisterExtension(cjef);
        GLTFProperty.RegisterExtension(mfmcef);
        GLTFProperty.RegisterExtension(disef);

        string assetPath = Path.Combine(Application.dataPath, "Art/Clothes/");

        string[] firstDir;
        //1、获得绝对路径
        firstDir = Directory.GetDirectories(assetPath);
        // Records are fetched only when at least one folder exists; otherwise the loop below does
        // nothing.
        if (firstDir.Length > 0)
        {
            mds = await LoaderManager.Instance.CollectionClothesesInfo();
        }
        for (int i = 0; i < firstDir.Length; i++)
        {
            string s = firstDir[i];
            // Only top-level files whose extension is exactly .png, case-sensitive, are picked.
            var pngS = Directory.GetFiles(s).ToList().FindAll(f => Path.GetExtension(f) == ".png").ToArray();
            List<UnityEngine.Object> texs = new List<UnityEngine.Object>();
            foreach (var png in pngS)
            {
                // Each PNG as a texture named after its file, without the extension.
                Texture2D tex = FileLoader.Instance.LoadTexture2D(png);
                tex.name = Path.GetFileNameWithoutExtension(png);
                texs.Add(tex);
            }

            for (int j = 0; j < texs.Count; j++)
            {
                var _name = texs[j].name;
                Debug.Log(_name);
                // The first record whose ResourcePath contains the texture name is used, so a name
                // that is part of another record's path can match that record.
                var clothesInfo = mds.Find(md => md.ResourcePath.Contains(_name));
                GameObject go;
                if (clothesInfo.Springbone)
                {
                    // Removing Resources/ from a combined path such as Resources/Clothes/Hat/hat1
                    // leaves Clothes/Hat/hat1. Spring bone items then add _B to load that variant,
                    // and the first loaded object is instantiated.
                    var m = Resources.LoadAll<GameObject>(Path.Combine(clothesInfo.ResourcePath, _name).Replace(@"Resources/", "") + "_B");
                    go = MonoBehaviour.Instantiate(m[0]);
                }
                else
                {
                    var m = Resources.LoadAll<GameObject>(Path.Combine(clothesInfo.ResourcePath, _name).Replace(@"Resources/", ""));
                    go = MonoBehaviour.Instantiate(m[0]);
                }

                go.transform.parent = this.root;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.Euler(Vector3.zero);
                go.transform.localScale = Vector3.one;
                // Instantiate appends (Clone), and removing it keeps the exported name equal to
                // the prefab's.
                go.name = go.name.Replace("(Clone)", "");

                ChangeLayer(go.transform, "3DModel");

                // Only the first renderer gets the texture, and it is set on the shared material.
                go.transform.GetComponentsInChildren<Renderer>()[0].sharedMaterial.SetTexture("_MainTex", texs[j] as Texture);

                string configJson = File.ReadAllText(Path.Combine(Application.dataPath, clothesInfo.ResourcePath, "info.json"));

                // With dataPath /P/Assets and folder /P/Assets/Art/Clothes/Hat, the text after
                // Clothes is /Hat, giving /P/Assets/Hat. Splitting that at Assets gives /P/ and
                // /Hat, so the result is /P/../../Clothes/Hat.
                string outPath = Application.dataPath + s.Split("Clothes")[1];
                var path = outPath.Split("Assets");
                path[0] = path[0] + "../..";
                outPath = path[0] + "/Clothes" + path[1];

                if (!Directory.Exists(outPath))
                {
                    Directory.CreateDirectory(outPath);
                }
                Debug.Log($"outpath:{outPath}, name:{texs[j].name}");
                var export = new CKUnityGLTF.ModelExporter(go.transform, configJson);

                export.SaveGLB(outPath, texs[j].name);

                screenshotCamera.transform.position = clothesInfo.Position;
                screenshotCamera.transform.rotation = Quaternion.Euler(clothesInfo.Rotation);

                mainCamera.transform.position = clothesInfo.Position;
                mainCamera.transform.rotation = Quaternion.Euler(clothesInfo.Rotation);

                screenshotCamera.Render();
                await Task.Delay(50);
                string imgPath = Path.Combine(outPath, Path.ChangeExtension(texs[j].name, "png"));
                //截图并保存
                SaveManager.Instance.SaveCover(screenshotCamera.targetTexture, "clothesName", imgPath);

                // The instance is removed before the next texture, so root holds one model at a
                // time.
                MonoBehaviour.DestroyImmediate(go, true);
                await Task.Delay(50);
            }

        }
        Debug.Log("Complete!");
    }
}
