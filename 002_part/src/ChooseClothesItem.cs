/*
 * Fills one entry of the clothes chooser from a .glb path and its ClothesInfo, using a same-named
 * .png beside the file as the cover, and keeps a selection flag whose highlight rectangle follows
 * it.
 */
using System.IO;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChooseClothesItem : MonoBehaviour
{
    public RawImage cover;
    public GameObject noCoverTip;
    public GameObject selectRect;
    public Text fileName;
    public TextMeshProUGUI clothesName;
    public TextMeshProUGUI sex;
    public TextMeshProUGUI styleName;

    private bool selected = false;
    /// <summary>
    /// Setting it also shows or hides selectRect, so the highlight always matches the flag.
    /// </summary>
    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            selected = value;
            selectRect.SetActive(value);
        }
    }

    private string glbPath;
    public string GlbPath => glbPath;

    private ClothesInfo clothesInfo;
    public ClothesInfo ClothesInfo => clothesInfo;

    public async Task SetInfo(string glbPath,ClothesInfo clothesInfo)
    {
        this.glbPath = glbPath;
        this.clothesInfo = clothesInfo;

        Texture2D texture = null;
        // The cover path is the .glb path with its extension swapped, e.g. a/coat.glb gives
        // a/coat.png; when it does not load, the no-cover tip is shown and the alpha texture
        // stands in.
        bool result = LoaderManager.Instance.LoadTexture2DFromAbsolutePath(Path.ChangeExtension(glbPath, ".png"), out texture);
        noCoverTip.SetActive(!result);
        if (result)
        {
            cover.texture = texture;
        }
        else
        {
            cover.texture = Resources.Load<Texture2D>(Common.Instance.AlphaTex);
        }

        fileName.StringEllipsis(Path.GetFileNameWithoutExtension(glbPath), "...");

        clothesName.text = clothesInfo.CommonClothesName;
        sex.text = System.Enum.GetName(typeof(Sex), clothesInfo.Sex);
        styleName.text = clothesInfo.StyleType == StyleType.Cartoon ? Language.GetTips("ACG") : Language.GetTips("Realistic");
        Selected = false;
        await Task.Yield();
    }
}
