/*
 * Writes user output to disk: PNG snapshots of render textures, XML documents, and GLB exports of
 * Common.Instance.WholeModel. Methods that open a StandaloneFileBrowser save dialog return false
 * when it is cancelled. Both GLB paths do the same steps in order: load spring bone JSON from
 * Addressables, build a ModelExporter on the whole model, register the glTF extension factories,
 * then export. SaveGLB first writes a cover PNG next to the chosen file. ExportGLB writes into a
 * folder under Common.ExportRootPath chosen by the clothes tag.
 */
using System.Xml.Linq;
using UnityEngine;
using System.IO;
using System.Threading.Tasks;
using LogSDK;
using SFB;
using System;
using UnityEngine.AddressableAssets;
using CKUnityGLTF;
using GLTF.Schema;

public class SaveManager
{
    static SaveManager instance = new SaveManager();
    public static SaveManager Instance
    {
        get
        {
            return SaveManager.instance;
        }
    }

    /// <summary>
    /// 保存为 Texture 格式
    /// </summary>
    /// <param name="clothes"></param>
    /// <param name="camera"></param>
    /// <returns></returns>
    public bool SaveRTTextureToPng(string clothes, Camera camera)
    {
        var extensions = new[] { new ExtensionFilter("Image", "png", "PNG") };
        string path = StandaloneFileBrowser.SaveFilePanel("Save A File", "", clothes, extensions);
        if (!string.IsNullOrEmpty(path))
        {
            // Rendering explicitly fills the camera's targetTexture with the current view before
            // it is read back, and it needs that target texture to be set.
            camera.Render();
            RenderTexture rendertexture = camera.targetTexture;
            // ReadPixels copies from RenderTexture.active, so the render texture must be made
            // active first.
            RenderTexture.active = rendertexture;
            Texture2D tex2 = new Texture2D(rendertexture.width, rendertexture.height);
            tex2.ReadPixels(new Rect(0, 0, rendertexture.width, rendertexture.height), 0, 0);
            tex2.Apply();
            byte[] bytes = tex2.EncodeToPNG();
            // The temporary texture is destroyed once its PNG bytes have been encoded, since only
            // the bytes are written.
            UnityEngine.Object.Destroy(tex2);
            // Path.Combine with a single argument returns the path unchanged.
            File.WriteAllBytes(Path.Combine(path), bytes);
            return true;
        }
        return false;

    }
    /// <summary>
    /// 手动选择文件夹 生成一个存储文件的对话框
    /// </summary>
    /// <param name="xDoc"></param>
    /// <param name="clothes"></param>
    /// <returns></returns>
    public bool SaveXml(XDocument xDoc, string clothes)
    {
        var extensions = new[] { new ExtensionFilter("XML", "xml") };
        string path = StandaloneFileBrowser.SaveFilePanel("Save A File", "", clothes, extensions);
        if (!string.IsNullOrEmpty(path))
        {
            // XDocument.Save replaces any existing file at the chosen path, and its exceptions are
            // not caught here.
            xDoc.Save(path);
            return true;
        }
        return false;
    }
    /// <summary>
    /// 保存 XDocument 为本地 XML 文件
    /// </summary>
    /// <param name="xDoc"></param>
    /// <param name="nameWithoutSuffix"></param>
    /// <returns></returns>
    public bool SaveXmlWithName(XDocument xDoc, string nameWithoutSuffix)
    {
        try
        {
            // An empty or null name returns false without writing anything. IO errors are logged
            // and also return false.
            if (!string.IsNullOrEmpty(nameWithoutSuffix))
            {
                var directory = Common.ExportArchivePath;
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // For example, "look1" is saved as ExportArchivePath/look1.xml, after creating the
                // folder if needed.
                xDoc.Save(Path.Combine(directory, nameWithoutSuffix + ".xml"));
                return true;
            }
        }
        catch (Exception ex)
        {
            Log.log("SaveXmlWithName Found Exception,Message:" + ex.Message + " " + Environment.NewLine + " StackTrace:" + ex.StackTrace, false, Common.Instance.extMsg);
        }
        return false;
    }

    /// <summary>
    /// 保存为 Texture 格式
    /// </summary>
    /// <param name="rt"></param>
    /// <param name="clothes"></param>
    /// <param name="_path"></param>
    /// <returns></returns>
    public bool SaveCover(RenderTexture rt, string clothes, string _path)
    {
        try
        {
            RenderTexture.active = rt;
            Texture2D tex2 = new Texture2D(rt.width, rt.height);
            tex2.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            tex2.Apply();
            byte[] bytes = tex2.EncodeToPNG();
            UnityEngine.Object.Destroy(tex2);
            // The cover is written next to the model file, named by swapping its extension for .png,
            // e.g. out/a.glb becomes out/a.png.
            File.WriteAllBytes(Path.ChangeExtension(_path, ".png"), bytes);
            return true;

        }
        catch (Exception ex)
        {
            // Failures are logged and reported as false rather than thrown.
            Log.warning(ex.Message + "\r\n" + ex.StackTrace, false, Common.Instance.extMsg);
        }
        return false;
    }
    /// <summary>
    /// 手动保存到本地 默认使用 glb 格式
    /// </summary>
    /// <param name="part">可能的值为头发,胡须,上衣,下衣,腰饰,鞋</param>
    /// <param name="clothes">具体的模型名字 如: Txu_nan_01_he</param>
    /// <param name="rt"></param>
    /// <returns></returns>
    public async Task<bool> SaveGLB(string part, string clothes, RenderTexture rt)
    {
        try
        {
            var extensions = new[] { new ExtensionFilter("GLB", "glb") };
            string path = StandaloneFileBrowser.SaveFilePanel("Save A File", "", clothes, extensions);
            if (!string.IsNullOrEmpty(path))
            {
                //save first
                SaveCover(rt, clothes, path);

                // The chosen path is split into a file name and a directory, because the exporter
                // takes them separately.
                var modelName = Path.GetFileName(path);
                var dire = UnityGLTF.URIHelper.GetDirectoryName(path);

                // The spring bone info is looked up under the model name as an Addressables key.
                var handleTxt = Addressables.LoadAssetAsync<TextAsset>(clothes);
                await handleTxt.Task;
                string springBoneInfoJsonAsString = handleTxt.Result.text;
                Addressables.Release(handleTxt);

                // The exporter is given the spring bone JSON loaded under the model name.
                ModelExporter exporter = new ModelExporter(Common.Instance.WholeModel.transform, springBoneInfoJsonAsString);

                //Register MToon Extension to Gltf
                GLTFProperty.RegisterExtension(new MToonMaterialExtensionFactory());
                GLTFProperty.RegisterExtension(new MToonClothingMaterialExtensionFactory());
                GLTFProperty.RegisterExtension(new StandardRoughnessMaterialExtensionFactory());
                GLTFProperty.RegisterExtension(new ConfigJsonExtensionFactory());
                GLTFProperty.RegisterExtension(new MeshFilterAndMeshColliderExtensionFactory());
                GLTFProperty.RegisterExtension(new DIYSpringBoneInfosExtensionFactory());

                // Export runs only after all six extension factories above have been registered.
                // The factories are registered again on every call.
                exporter.Export(dire, modelName, clothes);

                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            // Any failure, including a missing Addressables entry, is logged and returns false.
            Log.warning(ex.Message + "\r\n" + ex.StackTrace, false, Common.Instance.extMsg);
            return false;
        }
    }

    public bool ExportCover(RenderTexture rt, string directory, string _nameWithoutExt)
    {
        try
        {
            RenderTexture.active = rt;
            Texture2D tex2 = new Texture2D(rt.width, rt.height);
            tex2.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            tex2.Apply();
            byte[] bytes = tex2.EncodeToPNG();
            UnityEngine.Object.Destroy(tex2);
            // The target folder is created on demand. An existing PNG with the same name is
            // overwritten.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllBytes(Path.Combine(directory, _nameWithoutExt + ".png"), bytes);
            return true;
        }
        catch (Exception ex)
        {
            Log.warning(ex.Message + "\r\n" + ex.StackTrace, false, Common.Instance.extMsg);
            return false;
        }
    }


    /// <summary>
    /// 导出模型 导出 glb 格式模型
    /// </summary>
    /// <returns></returns>
    public async Task<bool> ExportGLB(ClothesInfo clothesInfo, string fileNameWhitoutSuffix, RenderTexture rt)
    {

        try
        {
            // Tags other than UP, DOWN and MID leave this empty. Path.Combine then drops the empty
            // segment, so the model lands one level higher.
            string fenLei = "";
            switch (clothesInfo.Tag)
            {
                case Tag.UP:
                    {
                        // The mapping is UP to Common.Top, DOWN to Common.Shoe and MID to
                        // Common.Bottoms.
                        fenLei = Common.Top;
                        break;
                    }
                case Tag.DOWN:
                    {
                        fenLei = Common.Shoe;
                        break;
                    }
                case Tag.MID:
                    {
                        fenLei = Common.Bottoms;
                        break;
                    }
            }
            // For example, a MID item gives
            // ExportRootPath/ExportFileRootPathSufFix/Bottoms/DirectoryForGLB.
            string directoryPath = Path.Combine(Common.ExportRootPath, Common.ExportFileRootPathSufFix, fenLei, clothesInfo.DirectoryForGLB);

            // The spring bone config is keyed by the item's ResourceName. SaveGLB instead uses the
            // clothes name as its key.
            var handle_config = Addressables.LoadAssetAsync<TextAsset>(clothesInfo.ResourceName);
            var springBoneInfoJsonAsString = (await handle_config.Task).text;
            Addressables.Release(handle_config);

            ModelExporter exporter = new ModelExporter(Common.Instance.WholeModel.transform, springBoneInfoJsonAsString);

            //Register MToon Extension to Gltf
            GLTFProperty.RegisterExtension(new MToonMaterialExtensionFactory());
            GLTFProperty.RegisterExtension(new MToonClothingMaterialExtensionFactory());
            GLTFProperty.RegisterExtension(new StandardRoughnessMaterialExtensionFactory());
            GLTFProperty.RegisterExtension(new ConfigJsonExtensionFactory());
            GLTFProperty.RegisterExtension(new MeshFilterAndMeshColliderExtensionFactory());
            GLTFProperty.RegisterExtension(new DIYSpringBoneInfosExtensionFactory());

            // The caller passes the name without an extension, and ".glb" is appended here.
            exporter.Export(directoryPath, fileNameWhitoutSuffix + ".glb", clothesInfo.ResourceName);

            return true;
        }
        catch (Exception ex)
        {
            Log.warning(ex.Message + "\r\n" + ex.StackTrace, false, Common.Instance.extMsg);
            return false;
        }

    }
}
