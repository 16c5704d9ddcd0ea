/*
 * Holds one upload slot. An empty slot shows its select button; a filled slot shows the file name,
 * a cover preview and a set-as-cover button. A slot counts as filled when its ClothesInfo is set.
 * The upload panel relies on that, together with HasCover and UseAsAvatarCover, to pick and check
 * the avatar cover. Reset returns the slot to empty.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class UIUploadItem : MonoBehaviour
{
    public Button selectGlbBtn;
    public RawImage cover;
    public GameObject noCover;

    public GameObject glbIInfo;
    public Text glbName;
    public Button setAsCover;
    public StyleType styleType;
    public Sex sex;
    bool hasCover;
    string _glbPath;
    ClothesInfo clothesInfo;
    bool useAsAvatarCover;

    public bool HasCover { get => hasCover; }
    
    public string GLBPath { get => _glbPath; set => _glbPath = value; }
    public ClothesInfo ClothesInfo { get => clothesInfo; }
    public int SameStyle
    {
        get
        {
            if(clothesInfo!=null)
            {
                return clothesInfo.SameStyle;
            }
            else
            {
                // -1 marks an empty slot.
                return -1;
            }
        }
    }

    public bool UseAsAvatarCover
    {
        get => useAsAvatarCover;
        set
        {
            useAsAvatarCover = value;
            // The slot that already supplies the cover cannot be chosen as cover again.
            setAsCover.interactable = !value;
        }
    }

    public void SetGlbInfo(string glbPath, ClothesInfo info)
    {
        this._glbPath = glbPath;
        clothesInfo = info;
        selectGlbBtn.gameObject.SetActive(false);
        glbIInfo.SetActive(true);
        glbName.StringEllipsis(Path.GetFileNameWithoutExtension(glbPath), "...");
        // The cover is the PNG beside the GLB with the same base name, so models/shirt.glb looks
        // for models/shirt.png.
        string imagePath = Path.ChangeExtension(glbPath, ".png");
        hasCover = File.Exists(imagePath);
        noCover.gameObject.SetActive(!hasCover);
        Texture2D tex;
        // If the load fails, the previous texture stays in place, while HasCover still reflects
        // whether the PNG file exists.
        if (LoaderManager.Instance.LoadTexture2DFromAbsolutePath(imagePath, out tex))
        {
            cover.texture = tex;
        }
    }

    public void GlbInvalid()
    {
        glbName.color = Color.red;
    }

    public void GlbValid()
    {
        glbName.color = Color.white;
    }

    public void Reset()
    {
        this._glbPath = "";
        clothesInfo = null;
        hasCover = false;
        selectGlbBtn.gameObject.SetActive(true);
        glbIInfo.SetActive(false);
        glbName.color = Color.white;
        noCover.gameObject.SetActive(false);
        UseAsAvatarCover = false;
        // The texture named by Common.Instance.AlphaTex restores the empty preview.
        cover.texture = Resources.Load<Texture2D>(Common.Instance.AlphaTex);
    }
}
